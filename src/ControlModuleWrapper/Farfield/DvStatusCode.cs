/*
 * Status codes for verification; the values start at 4, so the default value 0 matches no named
 * member.
 */
namespace MiteRia.ControlModuleWrapper.Farfield
{
    public enum DvStatusCode
    {
        StatusOperationFailed = 4,
        NeedMoreData = 5,
        FalseWake = 6,
        TrueWake = 7
    }
}
