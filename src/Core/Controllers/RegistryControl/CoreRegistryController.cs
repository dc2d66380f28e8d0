using MiteRia.Controllers.RegistryControllers;
using MiteRia.Logger;
using System;

namespace MiteRia.Core.Controllers.RegistryControl
{
    public class CoreRegistryController : ICoreRegistryController
    {
        public IRegistryReader StateRegistryReader { get; }
        public IRegistryReader IoctlRegistryReader { get; }
        public IRegistryReader DvdRegistryReader { get; }
        public IKeyRegistryEnumerator IoctlRegistryKeyEnumerator { get; }

        /// <summary>
        /// Constructor for CoreRegistryController.
        /// </summary>
        public CoreRegistryController(IRegistryReader _registryReader,
                                      IRegistryReader _ioctlRegReader,
                                      IRegistryReader _dvdRegReader,
                                      IKeyRegistryEnumerator _ioctlRegistryKeyEnumerator)
        {
            StateRegistryReader = _registryReader;
            IoctlRegistryReader = _ioctlRegReader;
            DvdRegistryReader = _dvdRegReader;
            IoctlRegistryKeyEnumerator = _ioctlRegistryKeyEnumerator;

            // The override is read through StateRegistryReader, so it must be resolved after all
            // readers are assigned; when set, every later Ioctl read goes to the state key
            // instead.
            if (GetUseStateRegistryKeyInsteadOfIoctl())
            {
                AudioServiceLogger.Instance.LogVerboseMessage("Overriding IoctlRegistryReader to use StateRegistryReader.");
                IoctlRegistryReader = _registryReader;
            }
        }

        /// <summary>
        /// Returns current service base directory.
        /// </summary>
        public string GetServiceBaseDir()
        {
            // Falls back to the process working directory when the value is absent, so the result
            // depends on how the service was started.
            return IoctlRegistryReader.GetRegistryKeyPathValue("ServiceBaseDir", Environment.CurrentDirectory);
        }

        /// <summary>
        /// Returns if user enabled logging to file.
        /// </summary>
        public bool GetLoggingToFileEnabled()
        {
            return StateRegistryReader.GetRegistryKeyValue<bool>("logToFile", false);
        }

        /// <summary>
        /// Returns enabled service log components mask.
        /// </summary>
        public ServiceLogComponentsMask GetServiceLogComponentsMask()
        {
            // Set mask to All Mask by default.
            var retMask = ServiceLogComponentsMask.All;
            // The default is passed as the enum's name string because the registry value is read
            // as text and parsed below.
            string maskKey = retMask.ToString();
            maskKey = StateRegistryReader.GetRegistryKeyValue<string>("serviceLogComponentsMask", maskKey);

            // Try to use value specified by user. If parsing value os failed, set default (All Mask).
            if (!Enum.TryParse<ServiceLogComponentsMask>(maskKey, out retMask) ||
                !ServiceLogComponentsMask.All.HasFlag(retMask))
            {
                AudioServiceLogger.Instance.LogWarningMessage($"Wrong serviceLogComponentsMask registry key value: {maskKey}. Setting serviceLogComponentsMask to All.");
                return ServiceLogComponentsMask.All;
            }

            return retMask;
        }

        /// <summary>
        /// Returns service logging level.
        /// </summary>
        public int GetServiceLogLevel()
        {
            // -1 means the key is absent; interpreting it is left to the logger settings factory.
            return StateRegistryReader.GetRegistryKeyValue<int>("serviceLog", -1);
        }

        /// <summary>
        /// Verifies if SST detectors are supported
        /// </summary>
        public bool GetSstDetectorsSupport()
        {
            // Defaults to true, so detectors count as supported unless the key explicitly disables
            // them.
            return StateRegistryReader.GetRegistryKeyValue<bool>("supportSstDetectors", true);
        }


        /// <summary>
        /// This is not part of the ICoreRegistryController interface, since it shouldn't be exposed to external clients.
        /// </summary>
        private bool GetUseStateRegistryKeyInsteadOfIoctl()
        {
            // Must only use StateRegistryReader, since IoctlRegistryReader may not be final yet
            // when this runs in the constructor.
            return StateRegistryReader.GetRegistryKeyValue<bool>("UseStateRegistryKeyInsteadOfIoctl", false);
        }
    }
}
