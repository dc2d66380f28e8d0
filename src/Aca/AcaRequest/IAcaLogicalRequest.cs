/*
 * An application's request layered over a physical request. AssignPhysicalRequest binds the two,
 * SetEventWaitHandle supplies the handle behind SetEvent, and detection details are stored and
 * read back through the Set/Get pair.
 */
using System.Threading;

namespace MiteRia.Aca.AcaRequest
{
    public interface IAcaLogicalRequest : IAcaRequest
    {
        IAcaPhysicalRequest PhysicalRequest { get; }
        void AssignPhysicalRequest(IAcaPhysicalRequest _physicalRequest);
        void SetEvent();
        void SetEventWaitHandle(EventWaitHandle _waitHandle);
        void SetDetectionDataDetails(IAcaDetectionDetails _detectionDataDetails);
        IAcaDetectionDetails GetDetectionDataDetails();
    }
}
