/*
 * Declares creation of a Calrino_DV_Init_Config, given through an out parameter with a bool
 * success flag.
 */
namespace MiteRia.DetectionVerification
{
    public interface IDvdInitConfigFactory
    {
        bool CreateDvdInitConfig(out DvdTypes.Calrino_DV_Init_Config _initConfig);
    }
}
