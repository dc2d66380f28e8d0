/*
 * Collects, for every mode in AcaModes.KnownModesList, the module GUIDs an endpoint reports for
 * that mode, and stores them in a caller-supplied dictionary keyed by mode. AcaDetectorGetCaps
 * walks the modes and calls GetSupportedModulesOnMode for each one. That method fetches a raw
 * buffer through the injected IAcaKsProperty, checks its KsMultipleItem header against the buffer
 * size, then reads the GUIDs that follow the header. The first mode that fails stops the walk, but
 * modes read before it stay in the dictionary.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using FenmeDor.DataTypes;
using MiteRia.Aca.DataTypes;
using MiteRia.Aca.KsProperty;
using MiteRia.Core.EndpointManagement;
using MiteRia.DataTypes;
using MiteRia.Logger;

namespace MiteRia.Aca.CapabilityReader
{
    public class CapabilityReader : ICapabilityReader
    {
        private IAcaKsProperty m_ksProperties;

        public CapabilityReader(IAcaKsProperty _ksProperty)
        {
            m_ksProperties = _ksProperty;
        }

        /// <summary>
        /// _supportedModules must be non-null. Dictionary.Add throws if a known mode is already a
        /// key, so the dictionary should start without those keys. If there are no known modes, the
        /// method returns success and leaves the dictionary unchanged.
        /// </summary>
        public AcaStatus AcaDetectorGetCaps(IKsEndpointProxy _endpointProxy, ref Dictionary<Guid, List<Guid>> _supportedModules)
        {
            AcaStatus status = AcaStatus.AcaStatusSuccess;

            // Go through all known Modes
            foreach (Guid mode in AcaModes.KnownModesList)
            {
                List<Guid> modulesList = null;

                status = GetSupportedModulesOnMode(_endpointProxy, mode, out modulesList);
                if (AcaStatus.AcaStatusSuccess == status)
                {
                    _supportedModules.Add(mode, modulesList);
                }
                else
                {
                    AudioServiceLogger.Instance.LogErrorMessage(String.Format("Failed to get supported modules on mode: {0}. Status: 0x{1:X}.", mode, status), ServiceLogComponentsMask.AudioService);
                    // Later modes are not queried, and the status of the failing mode is returned.
                    break;
                }
            }

            return status;
        }

        private AcaStatus GetSupportedModulesOnMode(IKsEndpointProxy _endpointProxy, Guid _mode, out List<Guid> _supportedModules)
        {
            // The out list is assigned even on failure, but callers only use it when the status is
            // success.
            _supportedModules = new List<Guid>();
            AcaStatus status = AcaStatus.AcaStatusSuccess;

            ManagedMemoryRegion buffer;
            status = m_ksProperties.GetAcaModeCapabilities(_endpointProxy, _mode, out buffer);

            if (AcaStatus.AcaStatusSuccess == status)
            {
                KsMultipleItem ksMultipleItem = new KsMultipleItem();
                Marshal.PtrToStructure(buffer.Memory.Data, ksMultipleItem);

                // The header's Size must equal the whole buffer size, header included.
                if (ksMultipleItem.Size != buffer.Memory.Size)
                {
                    AudioServiceLogger.Instance.LogErrorMessage(String.Format("Buffer is corrupted. Expected size: {0}, actual: {1},", buffer.Memory.Size, ksMultipleItem.Size), ServiceLogComponentsMask.AudioService);
                    status = AcaStatus.AcaStatusError;
                }
                else
                {
                    // Verify the difference between the size of the buffer reported by system and the one reported by the buffer
                    // matches the number of GUIDs the system expects to exist.
                    long expectedGuidCount = ((long)buffer.Memory.Size - Marshal.SizeOf(typeof(KsMultipleItem))) / Marshal.SizeOf(typeof(Guid));
                    if (ksMultipleItem.Count != expectedGuidCount)
                    {
                        AudioServiceLogger.Instance.LogErrorMessage(String.Format("Buffer is corrupted. Expected guids count for given size: {0}, actual: {1}",
                            expectedGuidCount, ksMultipleItem.Count), ServiceLogComponentsMask.AudioService);
                        status = AcaStatus.AcaStatusError;
                    }
                    else
                    {
                        // Skips the header using the same size that the count check subtracted, so
                        // the first GUID is read from just after it.
                        IntPtr ptr = IntPtr.Add(buffer.Memory.Data, Marshal.SizeOf(ksMultipleItem));
                        for (uint idx = 0; idx < ksMultipleItem.Count; idx++)
                        {
                            Guid guid = (Guid)Marshal.PtrToStructure(ptr, typeof(Guid));
                            _supportedModules.Add(guid);

                            // Steps 16 bytes to the next GUID. The Count check above keeps the
                            // reads inside the buffer.
                            ptr = IntPtr.Add(ptr, Marshal.SizeOf(guid));
                        }
                    }
                }
            }

            return status;
        }
    }
}
