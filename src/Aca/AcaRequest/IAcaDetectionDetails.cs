/*
 * Read-only result of one detection: the detection data plus its start and end PC values.
 */
using FenmeDor.DataTypes;

namespace MiteRia.Aca.AcaRequest
{
    public interface IAcaDetectionDetails
    {
        AcaDetection AcaDetectionData { get; }
        ulong DetectionStartPc { get; }
        ulong DetectionEndPc { get; }
    }
}
