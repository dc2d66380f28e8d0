/*
 * Callback that returns the list of process ids registered for events.
 */
using System.Collections.Generic;

namespace MiteRia.Proxy.ClientsCleaner
{
    public delegate List<uint> GetRegisteredEventsProcessListDelegate();
}
