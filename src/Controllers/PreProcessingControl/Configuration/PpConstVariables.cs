/*
 * Shared preprocessing constants: the default assistant id, the default configs directory and file
 * names, the streamer DLL name, and a -1 channel count.
 */
using System;

namespace MiteRia.Controllers.PreProcessingControl.Configuration
{
    public class PpConstVariables
    {
        public static readonly Guid DefaultAssistantId = Guid.Empty;

        public const string PpDefaultConfigsDirName = "Cfg";

        public const string PpDefaultConfigsFileName = "DefaultConfigs.xml";

        public const string IntelSSTPreprocStreamerDllName = "IntelSSTPreprocStreamer.dll";

        public const int ChannelsCountIndependent = -1;
    }
}
