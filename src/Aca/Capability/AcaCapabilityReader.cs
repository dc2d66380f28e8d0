/*
 * Builds a map from each known mode to the module ids the driver reports for that mode.
 * AcaDetectorGetCaps walks AcaModes.KnownModesList in order. For each mode,
 * GetSupportedModulesOnMode asks the injected IAcaKsProperty for the raw capability buffer, checks
 * the header size against the buffer length and reads the module records that follow. The first
 * failing mode stops the walk and its status is returned, and the modes read before it stay in the
 * dictionary.
 */
using FenmeDor.DataTypes;
using MiteRia.Aca.KsProperty;
using MiteRia.Core.EndpointManagement;
using MiteRia.DataTypes;
using MiteRia.Logger;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace MiteRia.Aca.Capability
{
    /// <summary>
    /// Capability Reader class. Gets the modules supported by the driver on each known mode.
    /// </summary>
    public class AcaCapabilityReader : IAcaCapabilityReader
    {
        /// <summary>
        /// Ks property.
        /// </summary>
        private IAcaKsProperty m_ksProperties;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="_ksProperty">IAcaKsProperty instance.</param>
        public AcaCapabilityReader(IAcaKsProperty _ksProperty)
        {
            m_ksProperties = _ksProperty;
        }

        /// <summary>
        /// Fills the dictionary of modules supported by the driver on each known mode.
        /// </summary>
        /// <returns>Status of reading.</returns>
        public AcaStatus AcaDetectorGetCaps(IKsEndpointProxy _endpointProxy, ref Dictionary<Guid, List<Guid>> _supportedModules)
        {
            var result = AcaStatus.AcaStatusSuccess;

            // Dictionary.Add throws on a repeated key, so the caller's dictionary must not already
            // hold any known mode; a fresh dictionary per call fits this.
            foreach (Guid mode in AcaModes.KnownModesList)
            {
                result = GetSupportedModulesOnMode(_endpointProxy, mode, out List<Guid> modules);
                if (result == AcaStatus.AcaStatusSuccess)
                {
                    _supportedModules.Add(mode, modules);
                }
                else
                {
                    AudioServiceLogger.Instance.LogErrorMessage(string.Format("Failed to get supported modules on mode: {0}. Status: 0x{1:X}.", mode, result), ServiceLogComponentsMask.AudioService);
                    // Stopping here leaves the modes read so far in the dictionary, so a failing
                    // status can come back with a partly filled map.
                    break;
                }
             }

            return result;
        }

        /// <summary>
        /// Gets supported modules on specific mode.
        /// </summary>
        /// <param name="_endpointProxy">Endpoint.</param>
        /// <param name="_mode">Mode.</param>
        /// <param name="_supportedModules">Supported module out list.</param>
        /// <returns>Status of reading.</returns>
        private AcaStatus GetSupportedModulesOnMode(IKsEndpointProxy _endpointProxy, Guid _mode, out List<Guid> _supportedModules)
        {
            _supportedModules = new List<Guid>();

            var result = m_ksProperties.GetAcaModeCapabilities(_endpointProxy, _mode, out ManagedMemoryRegion propertyData);
            if(result == AcaStatus.AcaStatusSuccess)
            {
                KsMultipleItem multipleItemHeader = new KsMultipleItem();
                Marshal.PtrToStructure(propertyData.Memory.Data, multipleItemHeader);
                // The header's Size field must equal the whole returned buffer length. A mismatch
                // rejects the mode and leaves its module list empty.
                if (multipleItemHeader.Size != propertyData.Memory.Size)
                {
                    AudioServiceLogger.Instance.LogErrorMessage($"Buffer is corrupted. Expected size: {propertyData.Memory.Size}, actual: {multipleItemHeader.Size},", ServiceLogComponentsMask.AudioService);
                    result = AcaStatus.AcaStatusError;
                }
                else
                {
                    // Module records are packed right after the header, so record j sits at the
                    // header size plus j times the IapModule size. For example, with a 16-byte
                    // header and 24-byte records, the third record starts at byte 64.
                    var modulePtr = IntPtr.Add(propertyData.Memory.Data, Marshal.SizeOf(multipleItemHeader));
                    for (uint j = 0; j < multipleItemHeader.Count; j++)
                    {
                        IapModule module = (IapModule)Marshal.PtrToStructure(modulePtr, typeof(IapModule));
                        AudioServiceLogger.Instance.LogInfoMessage($"Found support for: {module}", ServiceLogComponentsMask.AudioService);
                        _supportedModules.Add(module.Id);
                        modulePtr = IntPtr.Add(modulePtr, Marshal.SizeOf(typeof(IapModule)));
                    }
                }
            }

            return result;
        }
    }
}
