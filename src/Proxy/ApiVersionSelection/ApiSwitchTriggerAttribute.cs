/*
 * Marks a method or a proxy type with the API state it selects; the version selector reads it by
 * reflection.
 */
using System;

namespace MiteRia.Proxy.ApiVersionSelection
{
    public class ApiSwitchTriggerAttribute : Attribute
    {
        public ClientProxyApiState ApiSwitch { get; }

        public ApiSwitchTriggerAttribute(ClientProxyApiState _apiSwitch)
        {
            ApiSwitch = _apiSwitch;
        }
    }
}
