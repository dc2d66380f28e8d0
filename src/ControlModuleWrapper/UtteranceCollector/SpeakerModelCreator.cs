/*
 * Owns one native speaker model creator built from a config handle, and forwards utterance data
 * and training requests to it. The constructor receives the native instance pointer, and also a
 * logger pointer written through a ref argument. Both pointers are stored and handed back together
 * on Dispose. Each call goes through ControlModuleException.CatchDllException, which returns the
 * native status code.
 */
using System;
using MiteRia.DataTypes;

namespace MiteRia.ControlModuleWrapper.UtteranceCollector
{
    public class SpeakerModelCreator : ISpeakerModelCreator, IDisposable
    {
        private IntPtr m_loggerPtr;
        private IntPtr m_speakerModelCreatorPtr;

        public SpeakerModelCreator(ISpeakerModelCreatorConfig _speakerConfig)
        {
            m_speakerModelCreatorPtr = ControlModuleException.CatchDllException(() =>
            {
                return SpeakerModelCreatorMethods.CreateInstance(_speakerConfig.Handle, ref m_loggerPtr);
            });
        }

        public void Dispose()
        {
            ControlModuleException.CatchDllException(() =>
            {
                SpeakerModelCreatorMethods.Dispose(m_speakerModelCreatorPtr, m_loggerPtr);
            });
        }

        public MultiChannelWovStatusCode AddUtteranceData(ManagedMemoryRegion _utteranceData)
        {
            return ControlModuleException.CatchDllException(() => 
                SpeakerModelCreatorMethods.AddUtteranceData(m_speakerModelCreatorPtr, _utteranceData.Memory));
        }

        public MultiChannelWovStatusCode TrainModel(ManagedMemoryRegion _output)
        {
            return ControlModuleException.CatchDllException(() =>
                SpeakerModelCreatorMethods.TrainModel(m_speakerModelCreatorPtr, ref _output.Memory));
        }
    }
}
