/*
 * Takes one diarization module result each time it is called back.
 */
namespace MiteRia.Diarization
{
    public interface IDiarizationCallbackProcessor
    {
        void HandleCallback(DiarizationTypes.DiarizationModuleResult _diarizationResult);
    }
}
