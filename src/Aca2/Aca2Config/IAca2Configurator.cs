using System;
using System.Collections.Generic;

namespace MiteRia.Aca2.Aca2Config
{
    /// <summary>
    /// General interface for ACA2 configuration.
    /// </summary>
    public interface IAca2Configurator
    {
        /// <summary>
        /// Configures ACA to detect scenes and events from the given lists.
        /// </summary>
        /// <param name="_acaSceneList">List of scenes to be detected.</param>
        /// <param name="_acaEventList">List of events to be detected.</param>
        void ConfigureAca(List<Guid> _acaSceneList, List<Guid> _acaEventList);
    }
}
