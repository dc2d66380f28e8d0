/*
 * Supplies the assembly containing this code, which the selector scans for proxy types.
 */
using System.Reflection;

namespace MiteRia.Proxy.ApiVersionSelection
{
    public class ExecutingAssemblyFactory : IExecutingAssemblyFactory
    {
        public Assembly GetAssembly()
        {
            return Assembly.GetExecutingAssembly();
        }
    }
}
