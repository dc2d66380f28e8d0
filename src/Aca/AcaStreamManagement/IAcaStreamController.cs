/*
 * Starts and stops the stream work for a physical request, reporting each outcome as AcaStatus.
 */
using FenmeDor.DataTypes;
using MiteRia.Aca.AcaRequest;

namespace MiteRia.Aca.AcaStreamManagement
{
    public interface IAcaStreamController
    {
        AcaStatus StartRequest(IAcaPhysicalRequest _request);
        AcaStatus StopRequest(IAcaPhysicalRequest _request);
    }
}
