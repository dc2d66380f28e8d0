namespace MiteRia.Detector.RPC
{
    /// <summary>
    /// RPC Server Detector delegates interface
    /// </summary>
    public interface IRpcServerDetectorWrapper
    {
        /// <summary>
        /// Sets the det get API version delegate.
        /// </summary>
        /// <param name="_delegate">The delegate.</param>
        void SetDetGetApiVersionDelegate(RpcServerDetectorDelegates.GetApiVersionDelegate _delegate);

        /// <summary>
        /// Sets the det get supported detectors delegate.
        /// </summary>
        /// <param name="_delegate">The delegate.</param>
        void SetDetGetSupportedDetectorsDelegate(RpcServerDetectorDelegates.GetSupportedDetectorsDelegate _delegate);

        /// <summary>
        /// Sets the det register for detector notifications delegate.
        /// </summary>
        /// <param name="_delegate">The delegate.</param>
        void SetDetRegisterForDetectorNotificationsDelegate(
            RpcServerDetectorDelegates.RegisterForDetectorNotificationsDelegate _delegate);

        /// <summary>
        /// Sets the det unregister for detector notifications delegate.
        /// </summary>
        /// <param name="_delegate">The delegate.</param>
        void SetDetUnregisterForDetectorNotificationsDelegate(
            RpcServerDetectorDelegates.UnregisterForDetectorNotificationsDelegate _delegate);

        /// <summary>
        /// Sets the det get notification data asynchronous delegate.
        /// </summary>
        /// <param name="_delegate">The delegate.</param>
        void SetDetGetNotificationDataAsyncDelegate(RpcServerDetectorDelegates.GetNotificationDataAsyncDelegate _delegate);

        /// <summary>
        /// Sets the det cancel get notification data asynchronous delegate.
        /// </summary>
        /// <param name="_delegate">The delegate.</param>
        void SetDetCancelGetNotificationDataAsyncDelegate(
            RpcServerDetectorDelegates.CancelGetNotificationDataAsyncDelegate _delegate);

        /// <summary>
        /// Sets the det get parameter delegate.
        /// </summary>
        /// <param name="_delegate">The delegate.</param>
        void SetDetGetParameterDelegate(RpcServerDetectorDelegates.GetParameterDelegate _delegate);

        /// <summary>
        /// Sets the det set parameter delegate.
        /// </summary>
        /// <param name="_delegate">The delegate.</param>
        void SetDetSetParameterDelegate(RpcServerDetectorDelegates.SetParameterDelegate _delegate);

        /// <summary>
        /// Sets the det instantiate detector delegate.
        /// </summary>
        /// <param name="_delegate">The delegate.</param>
        void SetDetInstantiateDetectorDelegate(RpcServerDetectorDelegates.InstantiateDetectorDelegate _delegate);

        /// <summary>
        /// Sets the det deinstantiate detector delegate.
        /// </summary>
        /// <param name="_delegate">The delegate.</param>
        void SetDetDeinstantiateDetectorDelegate(RpcServerDetectorDelegates.DeinstantiateDetectorDelegate _delegate);
    }
}
