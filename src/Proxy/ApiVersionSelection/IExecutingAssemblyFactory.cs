/*
 * Supplies a System.Reflection Assembly through a single interface method.
 */
using System.Reflection;

namespace MiteRia.Proxy.ApiVersionSelection
{
    public interface IExecutingAssemblyFactory
    {
        Assembly GetAssembly();
    }
}
