/*
 * Looks up a preprocessing configuration by assistant and channel count, and lists the libraries
 * it refers to.
 */
using System.Collections.Generic;
using MiteRia.MultiPa;

namespace MiteRia.Controllers.PreProcessingControl.Configuration
{
    public interface IPpConfigurationsControl
    {
        PpConfiguration GetConfiguration(PersonalAssistant _configType, int _channelsCount);
        List<string> GetDlls();
    }
}
