/*
 * Reads three NLD timing settings through the core controller's ioctl registry reader, fetching
 * each as a 32-bit value with a fixed default and narrowing two of them to 16 bits.
 */
using MiteRia.Controllers.RegistryControllers;
using MiteRia.Core.Controllers.RegistryControl;
using MiteRia.Logger;
using System;

namespace MiteRia.NoiseLevelDetector.Registry
{
    public class NLDFeatureRegistryController : INLDFeatureRegistryController
    {
        #region Constructor

        public NLDFeatureRegistryController(ICoreRegistryController _coreRegistryController)
        {

            // Init dependencies
            m_coreRegistryController = _coreRegistryController;
            // The reader is captured once here, and the getters use this copy rather than asking
            // the controller again.
            m_ioctlRegistryReader = m_coreRegistryController.IoctlRegistryReader;
        }

        #endregion Constructor

        #region Public Methods - Interface members

        public UInt16 GetNLDThresholdMinInterval()
        {
            // The cast is unchecked by default, so a stored value above 65535 wraps, e.g. 70000
            // becomes 4464; the default of 10 passes through as is.
            return (UInt16)m_ioctlRegistryReader.GetRegistryKeyValue<UInt32>(NLDRegistryNodes.NLDThresholdMinIntervalPathName, 10, "");
        }

        public UInt32 GetNLDInterval()
        {
            return (UInt32)m_ioctlRegistryReader.GetRegistryKeyValue<UInt32>(NLDRegistryNodes.NLDIntervalPathName, 1000, "");
        }

        public UInt16 GetNLDMeasurePeriod()
        {
            // Narrowed the same way, and the default of 1000 fits in 16 bits.
            return (UInt16)m_ioctlRegistryReader.GetRegistryKeyValue<UInt32>(NLDRegistryNodes.NLDMeasurePeriodPathName, 1000, "");
        }

        #endregion Public Methods - Interface members

        #region Private fields

        // Dependencies
        private ICoreRegistryController m_coreRegistryController;
        private IRegistryReader m_ioctlRegistryReader;

        #endregion Private fields
    }
}
