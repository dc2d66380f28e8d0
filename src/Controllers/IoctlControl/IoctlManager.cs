/*
 * Holds one ioctl control per IoctlControlType value and tracks which one is current. Initialize
 * must succeed first: it asks the factory for a control for every enum value, substitutes a
 * DummyIOCTLControl for a null result when dummies are allowed, and returns false otherwise.
 * SetCurrentIoctlControl and both getters go through VerifyIfInitialized, which logs an error
 * until then, so they do nothing or return null. Dispose disposes every stored control and resets
 * all state, so Initialize can rebuild the list.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using MiteRia.DataTypes;
using MiteRia.ControlModuleWrapper.Ioctl;
using MiteRia.Logger;

namespace MiteRia.Controllers.IoctlControl
{
    public sealed class IoctlManager : IIoctlManager, IDisposable
    {
        /// <summary>
        /// Stays null until SetCurrentIoctlControl runs, so GetCurrentIoctlControl can return null
        /// even after initialization.
        /// </summary>
        IIntelIOCTLControl m_currentIoctlControl;
        IIoctlControlFactory m_ioctlFactory;
        List<IIntelIOCTLControl> m_ioctlControllers;
        bool m_isInitialized;

        public IoctlManager(IIoctlControlFactory _ioctlFactory)
        {
            m_ioctlFactory = _ioctlFactory;
            m_ioctlControllers = new List<IIntelIOCTLControl>();
        }

        public void Dispose()
        {
            AudioServiceLogger.Instance.LogVerboseMessage("Disposing IoctlManager.", ServiceLogComponentsMask.Ioctl);

            // Disposes dummy controls too, since they sit in the same list; the current control
            // reference is cleared.
            foreach (var m_ioctlController in m_ioctlControllers)
            {
                m_ioctlController.Dispose();
            }
            m_ioctlControllers.Clear();
            m_currentIoctlControl = null;
            m_isInitialized = false;
        }

        /// <summary>
        /// A repeated call after success does no work and returns true. Exceptions thrown by the
        /// factory, such as ArgumentException for an unsupported type, are not caught here.
        /// </summary>
        public bool Initialize(bool _allowDummyIoctl = true)
        {
            if (!m_isInitialized)
            {
                foreach (IoctlControlType type in Enum.GetValues(typeof(IoctlControlType)))
                {
                    IIntelIOCTLControl ioctlControl = m_ioctlFactory.Create(type);
                    if (ioctlControl == null)
                    {
                        if (_allowDummyIoctl)
                        {
                            AudioServiceLogger.Instance.LogWarningMessage(
                                string.Format("{0} ioctl control initialization failed, using DummyIoctlControl.", type),
                                ServiceLogComponentsMask.Ioctl);
                            ioctlControl = new DummyIOCTLControl(type);
                        }
                        else
                        {
                            AudioServiceLogger.Instance.LogErrorMessage(
                                string.Format("Ioctl manager initialization failed. Failed to create {0} ioctl control.", type),
                                ServiceLogComponentsMask.Ioctl);
                            return false;
                        }
                    }

                    m_ioctlControllers.Add(ioctlControl);
                }

                AudioServiceLogger.Instance.LogInfoMessage(
                    "Ioctl manager successfully initialized.",
                    ServiceLogComponentsMask.Ioctl);
                m_isInitialized = true;
            }

            return m_isInitialized;
        }

        public void SetCurrentIoctlControl(IoctlControlType _ioctlControlType)
        {

            if (VerifyIfInitialized())
            {
                // The lookup and log happen only when no control is current or the requested type
                // differs from it.
                if (m_currentIoctlControl == null || m_currentIoctlControl.Type != _ioctlControlType)
                {
                    AudioServiceLogger.Instance.LogInfoMessage(
                        string.Format(@"Switching current ioctl control to: {0}", _ioctlControlType),
                        ServiceLogComponentsMask.Ioctl);
                    // First throws InvalidOperationException when no stored control has this type.
                    // After a successful Initialize, every enum value has one entry.
                    m_currentIoctlControl = m_ioctlControllers.First(
                        control => control.Type == _ioctlControlType);
                }
            }
        }

        public IIntelIOCTLControl GetCurrentIoctlControl()
        {
            return VerifyIfInitialized()
                ? m_currentIoctlControl
                : null;
        }

        public IIntelIOCTLControl GetIoctlControl(IoctlControlType _ioctlControlType)
        {
            // Returns the stored control for the type whether or not it is current, and follows
            // the same First lookup rule as SetCurrentIoctlControl.
            return VerifyIfInitialized()
                ? m_ioctlControllers.First(control => control.Type == _ioctlControlType)
                : null;
        }

        bool VerifyIfInitialized()
        {
            if (!m_isInitialized)
            {
                AudioServiceLogger.Instance.LogErrorMessage(
                    "Ioctl manager not initialized.",
                    ServiceLogComponentsMask.Ioctl);
            }

            return m_isInitialized;
        }
    }
}
