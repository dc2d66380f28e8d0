/*
 * One preprocessing configuration: its format version, the raw configuration blob, and the AEC and
 * ASR gains as floats.
 */
using MiteRia.DataTypes.Preprocessing;

namespace MiteRia.Controllers.PreProcessingControl.Configuration
{
    public interface IPreprocessingConfiguration
    {
        IntelSstPpConfigFormat GetFormatVersion();
        byte[] GetConfigurationBlob();
        float GetAecGain();
        float GetAsrGain();
    }
}
