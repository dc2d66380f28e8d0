namespace MiteRia.EndpointTracking
{
    using System;
    using MiteRia.DataTypes;

    /// <summary>
    /// An interface for scheduling endpoint change events, run when changes happen
    /// </summary>
    public interface IEndpointActionScheduler : IDisposable
    {
        /// <summary>
        /// A method for processing requested endpoint changes on the application side
        /// </summary>
        event DeviceEventHandler DefaultDeviceChanged;

        /// <summary>
        /// A method for processing requested endpoint additions on the application side
        /// </summary>
        event DeviceEventHandler DeviceAdded;

        /// <summary>
        /// A method for processing requested endpoint deletions on the application side
        /// </summary>
        event DeviceEventHandler DeviceRemoved;

        /// <summary>
        /// A method for processing requested endpoint state changes on the application side
        /// </summary>
        event DeviceStateChangedEventHandler DeviceStateChanged;

        /// <summary>
        /// When the system event processing worker thread notifies the scheduler 
        /// that it has completed processing the state change loop
        /// </summary>
        event EventHandler WorkCompleted;

        /// <summary>
        /// Schedules the request of an endpoint changed event, in order for AudioService
        /// to pick up. Saves the parameter in a queue to be picked up on Run()
        /// </summary>
        /// <param name="_action">The action we want to schedule</param>
        /// <param name="_parameters">Information regarding the event</param>
        void Schedule(DeviceEventType _action, DeviceEventInfo _parameters);

        /// <summary>
        /// Suspends or resumes processing events in the endpoint tracker's thread, reducing processing during an update
        /// </summary>
        /// <param name="_suspend">Indicates if we should suspend processing events</param>
        void Suspend(bool _suspend);
    }
}
