/*
 * Serves as a COM class factory: CreateInstance builds a fresh T and hands back a COM pointer for
 * T's first listed interface, accepting only T's own GUID or IUnknown and refusing aggregation,
 * while LockServer merely reports S_OK.
 */
using System.Linq;
using System.Runtime.InteropServices;
using MiteRia.DataTypes.RpcTypes;

namespace MiteRia.Proxy
{
  /// <summary>
  /// Class that implements an IClassFactory for Server
  /// </summary>
  public class IntelClassFactory<T> : ICalrinoClassFactory
  {
    public int CreateInstance(System.IntPtr _pUnkOuter, ref System.Guid _riid, out System.IntPtr _ppvObject)
    {
      int rc = -1;

      //Set output value as NULL
      _ppvObject = System.IntPtr.Zero;

      if (_pUnkOuter != System.IntPtr.Zero)
      {
        Marshal.ThrowExceptionForHR((int)EHRESULT.CLASS_E_NOAGGREGATION);
      }

      System.Type tInput = typeof(T);
      System.Type tInterface = tInput.GetInterfaces().FirstOrDefault();
      System.Guid IUnknown = new System.Guid("00000000-0000-0000-C000-000000000046");

      if (_riid == tInput.GUID ||
          _riid == IUnknown)
      {
          _ppvObject = Marshal.GetComInterfaceForObject(System.Activator.CreateInstance<T>(), tInterface);
      }
      else
      {
        Marshal.ThrowExceptionForHR((int)EHRESULT.E_NOINTERFACE);
      }

      // Paths above that pass an error code to ThrowExceptionForHR throw, so the -1 default
      // survives only if no pointer came back.
      if (_ppvObject != System.IntPtr.Zero)
      {
        rc = (int)EHRESULT.S_OK;
      }

      return rc;
    }

    public int LockServer(bool _fLock)
    {
      return (int)EHRESULT.S_OK;
    }
  }
}
