/*
 * Callback that receives the list of inactive process ids to clear.
 */
using System.Collections.Generic;

namespace MiteRia.Proxy.ClientsCleaner
{
    public delegate void ClearPhantomClientsDelegate(List<uint> _inactivePids);
}
