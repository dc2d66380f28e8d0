/*
 * Finds on which audio processing modes an endpoint offers the noise level detector module. For
 * each known mode it reads the mode's capability buffer through the KS property wrapper and checks
 * its KsMultipleItem header. It then walks the IapModule entries after the header and keeps only
 * those whose id equals the NLD module id. Results go into the caller's dictionary keyed by mode,
 * and the loop stops at the first mode whose query fails.
 */
using MiteRia.Core.EndpointManagement;
using MiteRia.DataTypes;
using static MiteRia.DataTypes.KsProperty.KsCalrinoAudioProcessing;
using MiteRia.Logger;
using MiteRia.NoiseLevelDetector.KsProperty;
using System;
using System.Collections.Generic;

namespace MiteRia.NoiseLevelDetector.Capability
{
    public class NLDCapabilityReader : INLDCapabilityReader
    {
        MiteRia.NoiseLevelDetector.KsProperty.INLDKsProperty m_ksProperties;

        public NLDCapabilityReader(MiteRia.NoiseLevelDetector.KsProperty.INLDKsProperty _ksProperty)
        {
            m_ksProperties = _ksProperty;
        }

        public CALRINO_NLDAPI_STATUS NLDDetectorGetCaps(IKsEndpointProxy _endpointProxy, ref Dictionary<Guid, List<Guid>> _supportedModules)
        {
            var status = CALRINO_NLDAPI_STATUS.CALRINO_NLDAPI_STATUS_SUCCESS;

            // Modes handled before a failure stay in _supportedModules, so on failure the
            // dictionary may be partly filled. A mode with no NLD entry is still added, with an
            // empty list.
            foreach (var mode in NLDModes.KnownModesList)
            {
                List<Guid> supportedModules;
                status = GetSupportedModulesOnMode(_endpointProxy, mode, out supportedModules);
                if (status != CALRINO_NLDAPI_STATUS.CALRINO_NLDAPI_STATUS_SUCCESS)
                {
                    AudioServiceLogger.Instance.LogErrorMessage($"Failed to get supported modules on mode: {mode}. Status: 0x{status:X}.", ServiceLogComponentsMask.NLD);
                    break;
                }
                // Dictionary.Add throws if the caller's dictionary already holds this mode, so it
                // must be passed in without these keys.
                _supportedModules.Add(mode, supportedModules);
            }

            return status;
        }

        CALRINO_NLDAPI_STATUS GetSupportedModulesOnMode(MiteRia.Core.EndpointManagement.IKsEndpointProxy _endpointProxy, Guid _mode, out List<Guid> _supportedModules)
        {
            _supportedModules = new List<Guid>();
            CALRINO_NLDAPI_STATUS status;
            ManagedMemoryRegion modeCapabilitiesData;

            status = m_ksProperties.GetNLDModeCapabilities(_endpointProxy, _mode, out modeCapabilitiesData);
            if (status == CALRINO_NLDAPI_STATUS.CALRINO_NLDAPI_STATUS_SUCCESS)
            {
                KsMultipleItem multipleItem = new KsMultipleItem();
                var ksMultipleItemSize = System.Runtime.InteropServices.Marshal.SizeOf(multipleItem);
                // This overload fills an existing object in place, which works only when that
                // object is a formatted reference type.
                System.Runtime.InteropServices.Marshal.PtrToStructure(modeCapabilitiesData.Memory.Data, multipleItem);

                // The header's Size must equal the whole buffer length, header included; a
                // mismatch is treated as corruption and no entries are read.
                if (multipleItem.Size != modeCapabilitiesData.Memory.Size)
                {
                    AudioServiceLogger.Instance.LogErrorMessage($"Buffer is corrupted. Expected size: {modeCapabilitiesData.Memory.Size}, actual: {multipleItem.Size},", ServiceLogComponentsMask.NLD);
                    status = CALRINO_NLDAPI_STATUS.CALRINO_NLDAPI_STATUS_GENERIC_FAILURE;
                }
                else
                {
                    // Entries start right after the header and lie back to back; for example, with
                    // Count 2 they are read at the header size and at the header size plus one
                    // IapModule size.
                    IntPtr itemPtr = IntPtr.Add(modeCapabilitiesData.Memory.Data, ksMultipleItemSize);

                    var modulesInfoSize = System.Runtime.InteropServices.Marshal.SizeOf(typeof(IapModule));

                    for (uint itemIndex = 0; itemIndex < multipleItem.Count; ++itemIndex)
                    {
                        var moduleInfo = (IapModule)System.Runtime.InteropServices.Marshal.PtrToStructure(itemPtr, typeof(IapModule));
                        if (moduleInfo.Id == NLDModes.NLDModuleId)
                        {
                            AudioServiceLogger.Instance.LogInfoMessage($"Found support for: {moduleInfo}", ServiceLogComponentsMask.NLD);
                            _supportedModules.Add(moduleInfo.Id);
                        }

                        itemPtr = IntPtr.Add(itemPtr, modulesInfoSize);
                    }
                }
            }

            return status;
        }
    }
}
