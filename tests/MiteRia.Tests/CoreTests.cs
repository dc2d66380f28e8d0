/*
 * Tests core pieces directly, without driving the service through commands. They cover the IOCTL
 * manager with a factory that creates no controls, the core registry controller reading from
 * dictionary-backed readers, and the endpoint action scheduler's queue while it is suspended.
 * DictionaryRegistryReader serves values by name and converts them with Convert.ChangeType,
 * returning the given default when the name is absent.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using MiteRia.Controllers.IoctlControl;
using MiteRia.Controllers.RegistryControllers;
using MiteRia.ControlModuleWrapper.Ioctl;
using MiteRia.Core.Controllers.RegistryControl;
using MiteRia.DataTypes;
using MiteRia.EndpointTracking;
using MiteRia.Logger;
using Xunit;

namespace MiteRia.Tests
{
    [Collection("Service")]
    public class CoreTests
    {
        public CoreTests()
        {
            TestEnvironment.Ensure();
        }

        [Fact]
        public void IoctlManagerFallsBackToDummyControlsOnlyWhenAllowed()
        {
            // With Initialize(true) the manager may fall back to dummy controls when the factory
            // creates none. With Initialize(false) it fails and holds no control.
            var allowed = new IoctlManager(new NoControlFactory());
            Assert.True(allowed.Initialize(true));
            Assert.IsType<DummyIOCTLControl>(allowed.GetIoctlControl(IoctlControlType.Oed));

            var refused = new IoctlManager(new NoControlFactory());
            Assert.False(refused.Initialize(false));
            Assert.Null(refused.GetIoctlControl(IoctlControlType.Oed));
        }

        [Fact]
        public void RegistryControllerFallsBackToAllComponentsAndCanReadIoctlValuesFromTheStateKey()
        {
            // An unknown component name in the mask makes the controller fall back to all
            // components. With the flag set, IOCTL values are read from the state reader.
            var state = new DictionaryRegistryReader { ["serviceLogComponentsMask"] = "NoSuchComponent", ["UseStateRegistryKeyInsteadOfIoctl"] = true };
            var ioctl = new DictionaryRegistryReader();
            var controller = new CoreRegistryController(state, ioctl, ioctl, null);
            Assert.Equal(ServiceLogComponentsMask.All, controller.GetServiceLogComponentsMask());
            Assert.Same(state, controller.IoctlRegistryReader);

            // A valid name selects just that component, and with the flag off the controller uses
            // the separate ioctl reader.
            state["serviceLogComponentsMask"] = "NLD";
            state["UseStateRegistryKeyInsteadOfIoctl"] = false;
            controller = new CoreRegistryController(state, ioctl, ioctl, null);
            Assert.Equal(ServiceLogComponentsMask.NLD, controller.GetServiceLogComponentsMask());
            Assert.Same(ioctl, controller.IoctlRegistryReader);
        }

        [Fact]
        public void SchedulerKeepsOnlyTheLastChangeOfADeviceQueuedWhileSuspended()
        {
            var raised = new List<string>();
            var done = new ManualResetEventSlim();
            var scheduler = new EndpointActionScheduler();
            scheduler.DeviceAdded += (_sender, _e) => raised.Add("added " + _e.DeviceId);
            scheduler.DeviceRemoved += (_sender, _e) => raised.Add("removed " + _e.DeviceId);
            try
            {
                // Events scheduled while the scheduler is suspended queue up instead of running;
                // resuming releases them.
                scheduler.Suspend(true);
                Thread.Sleep(200);
                scheduler.WorkCompleted += (_sender, _e) => done.Set();
                scheduler.Schedule(DeviceEventType.DeviceAdded, new DeviceEventInfo("a"));
                scheduler.Schedule(DeviceEventType.DeviceRemoved, new DeviceEventInfo("a"));
                scheduler.Schedule(DeviceEventType.DeviceRemoved, new DeviceEventInfo("b"));
                scheduler.Schedule(DeviceEventType.DeviceAdded, new DeviceEventInfo("a"));
                // Queued: a added, a removed, b removed, a added. Only the last change per device
                // is kept, so a ends up as added and comes after b's removal.
                scheduler.Suspend(false);
                Assert.True(done.Wait(5000));
                Assert.Equal(new[] { "removed b", "added a" }, raised);
            }
            finally
            {
                scheduler.Dispose();
            }
        }

        private class NoControlFactory : IIoctlControlFactory
        {
            /// <summary>
            /// Create always returns null, so every control type is missing and the manager must
            /// either fall back or fail.
            /// </summary>
            public IIntelIOCTLControl Create(IoctlControlType _type) => null;
        }

        private class DictionaryRegistryReader : Dictionary<string, object>, IRegistryReader
        {
            public T GetRegistryKeyValue<T>(string _valueName, T _defaultValue, string _subKey = "")
                => TryGetValue(_valueName, out object value) ? (T)Convert.ChangeType(value, typeof(T)) : _defaultValue;

            public T GetRegistryKeyValue<T>(string _valueName, T _defaultValue, out bool _isDefault)
            {
                // _isDefault is true only when the name is absent from the dictionary.
                _isDefault = !ContainsKey(_valueName);
                return GetRegistryKeyValue(_valueName, _defaultValue);
            }

            public string GetRegistryKeyPathValue(string _valueName, string _defaultValue, string _subKey = "")
                => GetRegistryKeyValue(_valueName, _defaultValue);

            public string GetRegistryKeyPathValue(string _valueName, string _defaultValue, out bool _isDefault)
                => GetRegistryKeyValue(_valueName, _defaultValue, out _isDefault);
        }
    }
}
