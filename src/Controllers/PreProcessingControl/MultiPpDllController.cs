/*
 * Hands out one pre-processing client per assistant and reads each assistant's pre-processing
 * configuration file as raw bytes. A client is built lazily from the loader's wrapper for the
 * assistant's Id, then cached for later calls. LoadPpDlls must run before GetPpDllClient or
 * GetPpConfiguration, because both depend on lookups the loader sets up there. Dispose releases
 * the loader and every cached client.
 */
using System.Collections.Generic;
using System.IO;
using MiteRia.Logger;
using MiteRia.MultiPa;

namespace MiteRia.Controllers.PreProcessingControl
{
    public class MultiPpDllController : IMultiPpDllController
    {
        /// <summary>
        /// Cache keyed by assistant object, so a second request for the same assistant returns the
        /// same client instead of building another one.
        /// </summary>
        private readonly Dictionary<PersonalAssistant, IPpDllClient> m_ppDllClients;
        private readonly IPpDllLoader m_ppDllConfigLoader;
        private bool m_disposed;

        public MultiPpDllController( IPpDllLoader _ppDllConfigLoader = null )
        {
            m_ppDllClients = new Dictionary<PersonalAssistant, IPpDllClient>();
            // A loader may be injected; passing null falls back to a new PpDllLoader.
            m_ppDllConfigLoader = _ppDllConfigLoader ?? new PpDllLoader();
            m_disposed = false;
        }

        public virtual void Dispose( bool _disposing )
        {
            // Guards repeated Dispose calls so the loader and clients are disposed at most once.
            if( !m_disposed )
            {
                if( _disposing )
                {
                    m_ppDllConfigLoader.Dispose();

                    foreach( var client in m_ppDllClients.Values )
                    {
                        client.Dispose();
                    }
                }
                m_disposed = true;
            }
        }

        public void Dispose()
        {
            Dispose( true );
        }

        public void LoadPpDlls()
        {
            m_ppDllConfigLoader.LoadPpDlls();
        }

        public IPpDllClient GetPpDllClient( PersonalAssistant _assistant )
        {
            if( m_ppDllClients.ContainsKey( _assistant ) )
            {
                return m_ppDllClients[ _assistant ];
            }

            // An Id with no dedicated library gets the loader's default wrapper, the one
            // registered under Guid.Empty.
            var ppClientWrapper = m_ppDllConfigLoader.GetPpClientWrapper( _assistant.Id );
            var ppDllClient = new PpDllClient( _assistant.Acronym, ppClientWrapper );
            m_ppDllClients.Add( _assistant, ppDllClient );

            return ppDllClient;
        }

        public byte[] GetPpConfiguration( PersonalAssistant _assistant, int _channelsCount )
        {
            string ppConfigFilePath = m_ppDllConfigLoader.GetPpConfigBlob( _assistant.Id, _channelsCount );

            // A null or empty path yields a zero-length array instead of an exception, so callers
            // must treat an empty result as "no configuration".
            if( string.IsNullOrEmpty( ppConfigFilePath ) )
            {
                AudioServiceLogger.Instance.LogInfoMessage( "Pp dll configuration file not specified.", ServiceLogComponentsMask.AudioService );
                return new byte[0];
            }

            AudioServiceLogger.Instance.LogInfoMessage( "Pp configuration for " + _assistant.Acronym + ": " + ppConfigFilePath + ".", ServiceLogComponentsMask.Preprocessing );
            // Reads the whole file synchronously; a missing or unreadable file throws from here to
            // the caller.
            return File.ReadAllBytes( ppConfigFilePath );
        }
    }
}
