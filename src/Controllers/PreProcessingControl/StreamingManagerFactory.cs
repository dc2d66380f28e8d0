/*
 * Creates a streaming manager for one assistant. The preprocessing client is taken from the
 * control object, and a new raw client is built. Each client opens its named shared memory, and
 * both are handed to the manager along with the assistant's acronym.
 */
using System;
using MiteRia.MultiPa;

namespace MiteRia.Controllers.PreProcessingControl
{
    public class StreamingManagerFactory : IStreamingManagerFactory
    {
        #region Private members

        private IControl m_control;

        #endregion

        public StreamingManagerFactory(IControl _control)
        {
            m_control = _control;
        }

        #region IStreamingManagerFactory implementation

        /// <summary>
        /// The clean-up client may be null here, and Create then throws ArgumentNullException
        /// before the raw buffer is opened.
        /// </summary>
        public IStreamingManager Create(PersonalAssistant _assistant, string _ppSharedMemoryName, string _rawSharedMemoryName)
        {
            IPpDllClient ppClient = m_control.GetPpDllClient(_assistant);
            if(ppClient != null)
            {
                ppClient.InitializeBuffer(_ppSharedMemoryName);
            }
            else
            {
                throw new ArgumentNullException("ppClient");
            }
            
            // A new RawClient is built on every call, named by the assistant's acronym, with null
            // as its second constructor argument.
            RawClient rawClient = new RawClient(_assistant.Acronym, null);
            rawClient.InitializeBuffer(_rawSharedMemoryName);

            return new StreamingManager(_assistant.Acronym, ppClient, rawClient);
        }

        #endregion

    }
}
