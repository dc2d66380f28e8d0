namespace MiteRia.EndpointTracking
{
    using System;

    /// <summary>
    /// Interface that ensures the app has microphone access. Only works for Winstore apps
    /// </summary>
    public interface IMicrophoneAccessVerifier : IDisposable
    {
        /// <summary>
        /// An event fired when the state changes
        /// </summary>
        event EventHandler<bool> OnPermissionChanged;

        /// <summary>
        /// Gets the actual permission to the microphone. Used by the UwpMicrophoneAccessVerifierClass.
        /// </summary>
        /// <returns></returns>
        bool GetMicrophoneAccessibility();
    }
}
