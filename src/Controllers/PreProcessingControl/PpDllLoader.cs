/*
 * Maps pre-processing library configurations to client wrappers and resolves, for an assistant
 * GUID, both the wrapper and the configuration file path for a channel count. LoadPpDlls reads the
 * library path from the registry and registers it as the single default entry under Guid.Empty,
 * with an empty per-channel path map. Every lookup falls back to that default entry when no
 * configuration has the requested GUID. A configuration path is taken from the entry's per-channel
 * map first, then from the registry, and finally from the default configurations control.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MiteRia.ControlModuleWrapper;
using MiteRia.DataTypes.Preprocessing;
using MiteRia.Logger;

namespace MiteRia.Controllers.PreProcessingControl
{
    public class PpDllLoader : IPpDllLoader
    {
        private IDefaultConfigurationsControl m_defaultConfigsControl;
        /// <summary>
        /// Null until LoadPpDlls runs; lookups before that throw, which is why Dispose checks for
        /// null.
        /// </summary>
        private Dictionary<PpClientConfiguration, IPpDllClientWrapper> m_ppDllClientsWrappers;
        private bool m_disposed;

        public PpDllLoader()
        {
            m_defaultConfigsControl = new DefaultConfigurationsControl();
            m_disposed = false;
        }

        protected virtual void Dispose( bool _disposing )
        {
            if( !m_disposed )
            {
                if( _disposing )
                {
                    if( m_ppDllClientsWrappers != null )
                    {
                        foreach( var wrapper in m_ppDllClientsWrappers.Values )
                        {
                            wrapper.Dispose();
                        }
                    }

                    m_defaultConfigsControl = null;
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
            m_ppDllClientsWrappers = new Dictionary<PpClientConfiguration, IPpDllClientWrapper>();

            var registryController = Control.Instance.GetRegistryController();

            bool registryKeyFound = false;
            // The ref flag reports whether the registry key exists; this method does not use it.
            var dllPath = registryController.GetPpDllName( ref registryKeyFound );
            AudioServiceLogger.Instance.LogInfoMessage( "Loading pp dll: " + dllPath, ServiceLogComponentsMask.AudioService );

            // Guid.Empty marks this as the default entry that GetConfig falls back to for any
            // unknown GUID.
            var dllConfig = new PpClientConfiguration()
            {
                DllPath = dllPath,
                Guid = Guid.Empty,
                ConfigurationFilePath = new Dictionary<int, string>()
            };

            var ppClientWrapper = new PpDllClientWrapper( dllPath );
            m_ppDllClientsWrappers.Add( dllConfig, ppClientWrapper );
        }

        public IPpDllClientWrapper GetPpClientWrapper( Guid _guid )
        {
            // The configuration object returned by GetConfig is itself the dictionary key, so the
            // indexer finds the wrapper registered with it.
            return m_ppDllClientsWrappers[GetConfig( _guid )];
        }

        public string GetPpConfigBlob( Guid _guid, int _channelsCount )
        {
            var config = GetConfig( _guid );
            var configPath = string.Empty;

            // Entries created by LoadPpDlls start with an empty per-channel map, so for them the
            // path always comes from GetConfigPath.
            if( config.ConfigurationFilePath.ContainsKey( _channelsCount ) )
            {
                configPath = config.ConfigurationFilePath[_channelsCount];
            }
            else
            {
                configPath = GetConfigPath( _channelsCount );
            }
            return configPath;
        }

        private PpClientConfiguration GetConfig( Guid _guid )
        {
            // If no entry has this GUID, the Guid.Empty entry is used; First throws when even that
            // entry is absent.
            if( !m_ppDllClientsWrappers.Keys.Any( config => config.Guid.Equals( _guid ) ) )
            {
                AudioServiceLogger.Instance.LogInfoMessage( string.Format( "No specific pp dll accociated with guid: {0}. Default dll will be used.", _guid ), ServiceLogComponentsMask.Preprocessing );
                return m_ppDllClientsWrappers.Keys.First( config => config.Guid.Equals( Guid.Empty ) );
            }

            return m_ppDllClientsWrappers.Keys.First( config => config.Guid.Equals( _guid ) );
        }

        private string GetConfigPath( int _channelsCount )
        {
            var registryController = Control.Instance.GetRegistryController();
            bool registryKeyFound = false;
            var dllPath = registryController.GetPpDllName( ref registryKeyFound );
            var dllConfig = new PpClientConfiguration() { DllPath = dllPath };

            var configPath = string.Empty;
            var configVersion = string.Empty;
            var configOption = string.Empty;
            // The registry supplies a configuration path, version and option; only the path is
            // used below.
            registryController.GetPpDllConfigurationOptions( ref configPath, ref configVersion, ref configOption );

            //no specified configuration file
            if( registryKeyFound && string.IsNullOrEmpty( configPath ) )
            {
                AudioServiceLogger.Instance.LogInfoMessage( string.Format( "Searching for default configuration for {0} channels.", _channelsCount ), ServiceLogComponentsMask.AudioService );
                // Looks up a pre-processing, third-stage entry matching the channel count, for
                // example 4 for a four-channel stream.
                configPath = m_defaultConfigsControl.GetConfiguration( ConfigType.PreProcessing, StageType.ThirdStage, _channelsCount );
            }
            
            return configPath;
        }
    }
}
