using System;
using System.Runtime.InteropServices;

namespace MiteRia.DataTypes.RpcTypes
{
    /// <summary>
    /// StdCall and Unicode must match the native export. SizeParamIndex 4 makes the marshaller take
    /// the array length from _paramSize.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Unicode)]
    internal delegate uint AcaSetIpPramDelegate(Guid _appId, Guid _moduleId, uint _paramId, [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 4)] byte[] _paramValue, uint _paramSize);
}
