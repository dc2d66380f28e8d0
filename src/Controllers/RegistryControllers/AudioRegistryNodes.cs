namespace MiteRia.Controllers.RegistryControllers
{
    /// <summary>
    /// Stateless holder of nodes.
    /// When Adding new nodes to this struct please set all Boolean values to
    /// "False" to stay compatible with Vista or TRS3 datastore which doesn't define all parameters.
    /// </summary>
    public static class AudioRegistryNodes
    {
        #region AudioService general

        /// <summary>
        /// These strings are registry value names that are matched against stored data, so renaming
        /// one breaks existing settings.
        /// </summary>
        public const string IgnoreStartupConditionsName = "ignoreStartupConditions";

        public const string StartupDelay = "startupDelay";

        public const string ProcessMemoryMultiplierName = "processMemoryMultiplier";
        #endregion
        #region General Logging
        /// <summary>
        /// Logging values are read by the names listed here.
        /// </summary>
        public const string LoggingToFileEnabledName = "logToFile";
        public const string ServiceLogValueName = "serviceLog";
        public const string ServiceLogComponentsMaskName = "serviceLogComponentsMask";
        public const string SupportSstDetectors = "supportSstDetectors";

        public const string UseRpcName = "useRpc";

        public const string UseStateRegistryKeyInsteadOfIoctlName = "UseStateRegistryKeyInsteadOfIoctl";
        public const string EnableDebugAssertsName = "EnableDebugAsserts";

        #endregion
        /// <summary>
        /// This is a file name, not a registry value name.
        /// </summary>
        public const string InitialStartupCmdScriptFilename = "IntelInitialStartup.bat";
        public const string InitialStartupCmdValueName = "initialStartupCmd";
        public const string ServiceBaseDirName = "ServiceBaseDir";
    }
}
