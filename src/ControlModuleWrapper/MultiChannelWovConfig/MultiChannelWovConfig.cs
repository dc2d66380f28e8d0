/*
 * Wraps one native multichannel configuration instance from ControlModule.dll and keeps managed
 * copies of the values pushed into it. Most setters record a value in a property and then forward
 * it through MultiChannelWovConfigMethods on Handle, so Handle must exist before any setter runs.
 * Both value-taking constructors therefore create it first. The constructor taking a safe handle
 * only adopts an existing native instance and leaves the managed properties at their defaults with
 * an empty detection list. The private getters query the native instance directly and never
 * consult the managed properties.
 */
using System;
using System.Collections.Generic;
using System.Text;
using MiteRia.DataTypes;

using MiteRia.Misc;

namespace MiteRia.ControlModuleWrapper.MultiChannelWovConfig
{
    /// <summary>
    /// Multichannel WOV config definition
    /// </summary>
    public class MultiChannelWovConfig : IMultiChannelWovConfig
    {
        /// <summary>
        /// Acoustic model data
        /// </summary>
        private ManagedMemoryRegion m_acousticModelData;

        /// <summary>
        /// UBM data
        /// </summary>
        private ManagedMemoryRegion m_ubmData;

        /// <summary>
        /// Multichannel WoV config handle class
        /// </summary>
        public MultiChannelWovConfigSafeHandle Handle { get; private set; }

        /// <summary>
        /// WoV detection configuration list
        /// </summary>
        public List<IWovDetectionConfig> WovDetectionConfigList { get; private set; }

        /// <summary>
        /// Acoustic model path
        /// </summary>
        public string AcousticModelPath { get; private set; }

        /// <summary>
        /// UBM path
        /// </summary>
        public string UniversalBackgroundModelPath { get; private set; }
        /// <summary>
        /// Configured channels count
        /// </summary>
        public byte ChannelsCount { get; private set; }

        /// <summary>
        /// Configured beams count
        /// </summary>
        public byte BeamsCount { get; private set; }
        /// <summary>
        /// Log level
        /// </summary>
        public UInt16 LogLevel { get; private set; }

        /// <summary>
        /// Log component mask
        /// </summary>
        public UInt16 LogComponentMask { get; private set; }

        /// <summary>
        /// VAD state
        /// </summary>
        public bool VadState { get; private set; }

        /// <summary>
        /// Configuration type 
        /// </summary>
        public MultiChannelWovConfigurationType Type { get; set; }

        /// <summary>
        /// Default constructor
        /// </summary>
        public MultiChannelWovConfig()
        {
            // Creates an empty native instance; no model, count or detection config is sent
            // afterwards.
            Handle = ControlModuleException.CatchDllException(() =>
            {
                return MultiChannelWovConfigMethods.CreateInstance();
            });

            WovDetectionConfigList = new List<IWovDetectionConfig>();
        }

        /// <summary>
        /// Constructor from arguments
        /// </summary>
        /// <param name="_acousticModelPath">Acoustic model path</param>
        /// <param name="_universalBackgroundModelPath">UBM path</param>
        /// <param name="_beamsCount">Beams count</param>
        /// <param name="_channelsCount">Channels count</param>
        /// <param name="_logLevel">Log level</param>
        /// <param name="_logComponentMask">Log component mask</param>
        /// <param name="_WovDetectionConfigList">Detection config list</param>
        /// <param name="_vadState">VAD state</param>
        public MultiChannelWovConfig(string _acousticModelPath, string _universalBackgroundModelPath, byte _beamsCount,
            byte _channelsCount, UInt16 _logLevel, UInt16 _logComponentMask, List<IWovDetectionConfig> _WovDetectionConfigList, bool _vadState = false)
        {
            // Handle is created before the setters below because each one passes it to the native
            // library.
            Handle = ControlModuleException.CatchDllException(() =>
            {
                return MultiChannelWovConfigMethods.CreateInstance();
            });

            // The list must exist before SetDetectionConfig runs, since that method appends to it.
            WovDetectionConfigList = new List<IWovDetectionConfig>();

            // Both model files are read from disk during construction, not on first use.
            SetAcousticModel(_acousticModelPath);
            SetUbm(_universalBackgroundModelPath);
            SetBeamsCount(_beamsCount);

            // Channel count is only stored on the managed side; this constructor sends no native
            // call carrying it.
            ChannelsCount = _channelsCount;

            SetLogLevel(_logLevel);
            SetLogComponentMask(_logComponentMask);

            // Each detection config is appended to WovDetectionConfigList and attached to the
            // native instance in list order.
            _WovDetectionConfigList.ForEach(config =>
            {
                SetDetectionConfig(config);
            });

            // VadState is only stored here; SetVadState is the member that forwards it to the
            // native instance.
            VadState = _vadState;
        }

        /// <summary>
        /// Constructor from an existing native handle
        /// </summary>
        /// <param name="_handle">Native configuration handle</param>
        public MultiChannelWovConfig(MultiChannelWovConfigSafeHandle _handle)
        {
            // Adopts a handle produced elsewhere, such as by
            // MultiChannelWovConfigSerializer.Deserialize. Paths stay null, counts stay 0 and the
            // list stays empty, so ToString reports zero phrase models for such an instance.
            Handle = _handle;
            WovDetectionConfigList = new List<IWovDetectionConfig>();
        }


        /// <summary>
        /// Returns the configuration as a formated string
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            // Reports only the managed list. With three detection configs, five header lines are
            // followed by sections "--- 0 ---", "--- 1 ---" and "--- 2 ---", each followed by that
            // config's own text.
            sb.AppendLine(String.Format("WOV UMDF Number of phrase models: {0}", WovDetectionConfigList.Count));
            sb.AppendLine("WOV UMDF KPD Acoustic model path: " + AcousticModelPath);
            sb.AppendLine("WOV UMDF SV Ubm model path: " + UniversalBackgroundModelPath);
            sb.AppendLine(String.Format("WOV UMDF Channels count: {0}", ChannelsCount));
            sb.AppendLine(String.Format("WOV UMDF Beams count: {0}", BeamsCount));

            int index = 0;
            foreach (IWovDetectionConfig WovConfig in WovDetectionConfigList)
            {
                sb.AppendLine(String.Format("--- {0} ---", index++));
                sb.Append(WovConfig.ToString());
            }

            return sb.ToString();
        }

        /// <summary>
        /// Appends specified configuration to the list, and sends it to the unmanaged library
        /// </summary>
        public void SetDetectionConfig(IWovDetectionConfig _config)
        {
            // The managed list is updated before the native call, and only the config's Handle
            // crosses to the native side.
            WovDetectionConfigList.Add(_config);

            ControlModuleException.CatchDllException(() =>
            {
                MultiChannelWovConfigMethods.SetDetectionConfig(Handle, _config.Handle);
            });
        }

        /// <summary>
        /// Stores the path, reads the whole file into a ManagedMemoryRegion and passes that
        /// region's MemoryRegion to the native instance.
        /// </summary>
        public void SetAcousticModel(string _acousticModelPath)
        {
            AcousticModelPath = _acousticModelPath;

            // Held in a field rather than a local, so the region stays referenced by this object
            // after the native call returns. Calling again replaces the previous region.
            m_acousticModelData = new ManagedMemoryRegion(DataReader.ReadDataFromFile(AcousticModelPath, true));

            ControlModuleException.CatchDllException(() =>
            {
                MultiChannelWovConfigMethods.SetAcousticModel(Handle, m_acousticModelData.Memory);
            });
        }

        /// <summary>
        /// Follows the same pattern as SetAcousticModel, except that the UBM path may be left out.
        /// </summary>
        public void SetUbm(string _ubmPath)
        {
            UniversalBackgroundModelPath = _ubmPath;

            // A null or empty path sends a region with a zero pointer and size 0, and no file is
            // read.
            m_ubmData = string.IsNullOrEmpty(UniversalBackgroundModelPath) ? new ManagedMemoryRegion(new MemoryRegion { Data = IntPtr.Zero, Size = 0 }) :
                                                                             new ManagedMemoryRegion(DataReader.ReadDataFromFile(UniversalBackgroundModelPath, true));

            ControlModuleException.CatchDllException(() =>
            {
                MultiChannelWovConfigMethods.SetUbm(Handle, m_ubmData.Memory);
            });
        }

        /// <summary>
        /// Only updates the managed property; nothing is sent to the native instance.
        /// </summary>
        public void SetChannelsCount(byte _channelsCount)
        {
            ChannelsCount = _channelsCount;
        }

        public void SetBeamsCount(byte _beamsCount)
        {
            BeamsCount = _beamsCount;

            ControlModuleException.CatchDllException(() =>
            {
                MultiChannelWovConfigMethods.SetChannelsCount(Handle, _beamsCount);
            });
        }

        /// <summary>
        /// The managed property and the native value are set from the same argument; GetLogLevel
        /// reads the native one back.
        /// </summary>
        public void SetLogLevel(ushort _logLevel)
        {
            LogLevel = _logLevel;

            ControlModuleException.CatchDllException(() =>
            {
                MultiChannelWovConfigMethods.SetLogLevel(Handle, _logLevel);
            });
        }

        public void SetLogComponentMask(ushort _logComponentMask)
        {
            LogComponentMask = _logComponentMask;

            ControlModuleException.CatchDllException(() =>
            {
                MultiChannelWovConfigMethods.SetLogComponentMask(Handle, _logComponentMask);
            });
        }

        /// <summary>
        /// The only member that forwards the VAD state to the native instance.
        /// </summary>
        public void SetVadState(bool _vadState)
        {
            VadState = _vadState;

            ControlModuleException.CatchDllException(() =>
            {
                MultiChannelWovConfigMethods.SetVadState(Handle, _vadState);
            });
        }


        /// <summary>
        /// Queries the native instance, not the ChannelsCount property.
        /// </summary>
        private byte GetChannelsCount()
        {
            return ControlModuleException.CatchDllException(() =>
            {
                return MultiChannelWovConfigMethods.GetChannelsCount(Handle);
            });
        }

        private ushort GetLogLevel()
        {
            return ControlModuleException.CatchDllException(() =>
            {
                return MultiChannelWovConfigMethods.GetLogLevel(Handle);
            });
        }

        private ushort GetLogComponentMask()
        {
            return ControlModuleException.CatchDllException(() =>
            {
                return MultiChannelWovConfigMethods.GetLogComponentMask(Handle);
            });
        }

        /// <summary>
        /// Returns the bool from the native EnableVad entry point and changes no managed state.
        /// </summary>
        private bool EnableVad()
        {
            return ControlModuleException.CatchDllException(() =>
            {
                return MultiChannelWovConfigMethods.EnableVad(Handle);
            });
        }

        private byte[] GetAcousticModel()
        {
            // Initialized because the out argument is assigned inside the lambda, which the
            // compiler does not count as definite assignment for the read after it. GetDataArray
            // then turns the filled region into bytes.
            MemoryRegion acousticModel = new MemoryRegion();
            ControlModuleException.CatchDllException(() =>
            {
                MultiChannelWovConfigMethods.GetAcousticModel(Handle, out acousticModel);
            });

            return new ManagedMemoryRegion(acousticModel).GetDataArray();
        }

        private byte[] GetUbm()
        {
            MemoryRegion ubm = new MemoryRegion();
            ControlModuleException.CatchDllException(() =>
            {
                MultiChannelWovConfigMethods.GetUbm(Handle, out ubm);
            });

            return new ManagedMemoryRegion(ubm).GetDataArray();
        }

        private byte GetDetectionConfigCount()
        {
            return ControlModuleException.CatchDllException(() =>
            {
                return MultiChannelWovConfigMethods.GetDetectionConfigCount(Handle);
            });
        }

        /// <summary>
        /// Returns OPERATION_FAILED unless the native call reports a status. _wovConfig is set only
        /// when that status is OK and the returned handle is valid.
        /// </summary>
        private MultiChannelWovStatusCode GetDetectionConfig(byte _detectionConfigId, out IWovDetectionConfig _wovConfig)
        {
            MultiChannelWovStatusCode result = MultiChannelWovStatusCode.MULTICHANNELWOV_STATUS_OPERATION_FAILED;
            _wovConfig = null;

            try
            {
                // Starts as null for the same definite-assignment reason as in GetAcousticModel.
                WovDetectionConfigSafeHandle detectionHandle = null;
                result = ControlModuleException.CatchDllException(() =>
                {
                    return MultiChannelWovConfigMethods.GetDetectionConfig(Handle, _detectionConfigId, out detectionHandle);
                });

                if (result == MultiChannelWovStatusCode.MULTICHANNELWOV_STATUS_OK && detectionHandle.IsInvalid == false)
                {
                    // Built through the handle constructor, so its managed properties are empty
                    // and only its native data carries the settings.
                    _wovConfig = new WovDetectionConfig(detectionHandle);
                }
            }
            catch (Exception ex)
            {
                // After an exception, result keeps its last value, which is still OPERATION_FAILED
                // if the native call never returned.
                ControlModuleException.DefaultExceptionHandler(ex);
            }

            return result;
        }
    }
}
