namespace MiteRia.Aca2.RPC
{
    using System;

    /// <summary>
    /// Serves the ACA2 RPC calls; Init hands the callbacks to the RPC server, Dispose takes them
    /// back.
    /// </summary>
    public interface IRpcAca2Proxy : IDisposable
    {
        void Init();
    }
}
