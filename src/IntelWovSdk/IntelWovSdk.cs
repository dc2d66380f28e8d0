/*
 * Wraps the native WoV SDK entry points one to one and passes their status codes through
 * unchanged. A byte array is copied into a native region, and a MemoryRegion descriptor pointing
 * at it is marshalled alongside. Both exist only for the length of the one call.
 */
namespace MiteRia.IntelWovSdk
{
    using System;
    using System.Runtime.InteropServices;
    using MiteRia.DataTypes;

    /// <summary>
    /// Calls of the native WoV SDK (IntelWovSDK.dll). Attribute values, binary attributes and models
    /// are handed over as a pointer to a MemoryRegion (address and size) that stays valid for the
    /// call.
    /// </summary>
    public class IntelWovSdk : IIntelWovSdk
    {
        /// <summary>
        /// The SDK writes the new session id into _sessionID, and that id is what the other session
        /// calls and DestroySession take.
        /// </summary>
        public IntelWovSdkStatus InitSession(ref uint _sessionID)
        {
            return IntelWovSdkImport.IWoVInitSession(ref _sessionID);
        }

        public void DestroySession(uint _sessionID)
        {
            IntelWovSdkImport.IWoVDestroySession(_sessionID);
        }

        public IntelWovSdkStatus Init(uint _sessionID, IntelWovSdkComponent _component)
        {
            return IntelWovSdkImport.IWoVInit(_sessionID, _component);
        }

        public IntelWovSdkStatus Reset(uint _sessionID, IntelWovSdkComponent _component)
        {
            return IntelWovSdkImport.IWoVReset(_sessionID, _component);
        }

        public IntelWovSdkStatus SetAttribute(IntelWovSdkConfigAttribute _attributeID, byte[] _value)
        {
            return WithRegion(_value, region => IntelWovSdkImport.IWoVSetAttribute(_attributeID, region));
        }

        public IntelWovSdkStatus SetBinAttribute(IntelWovSdkConfigBinAttribute _attributeID, byte[] _blob)
        {
            return WithRegion(_blob, region => IntelWovSdkImport.IWoVSetBinAttribute(_attributeID, region));
        }

        public IntelWovSdkStatus SetModel(uint _sessionID, byte[] _model)
        {
            return WithRegion(_model, region => IntelWovSdkImport.IWoVSetModel(_sessionID, region));
        }

        public IntelWovSdkStatus SetModelThreshold(uint _sessionID, uint _model_index, float _threshold)
        {
            return IntelWovSdkImport.IWoVSetModelThreshold(_sessionID, _model_index, _threshold);
        }

        public IntelWovSdkStatus GetLpeDataSize(uint _sessionID, ref uint _dataSize)
        {
            // A null buffer asks only for the size.
            return IntelWovSdkImport.IWoVPrepareLpeData(_sessionID, IntPtr.Zero, ref _dataSize);
        }

        /// <summary>
        /// The buffer's own size is passed as its capacity, so a caller can size _lpeBuffer from
        /// GetLpeDataSize first. Any size the SDK writes back stays in the local and is not
        /// returned.
        /// </summary>
        public IntelWovSdkStatus PrepareLpeData(uint _sessionID, byte[] _lpeBuffer)
        {
            using (var buffer = new ManagedMemoryRegion(_lpeBuffer))
            {
                uint size = buffer.Memory.Size;
                return IntelWovSdkImport.IWoVPrepareLpeData(_sessionID, buffer.Memory.Data, ref size);
            }
        }

        /// <summary>
        /// The using blocks dispose the descriptor before the data region, and only after _call
        /// returns. The address inside the descriptor therefore stays valid for the whole native
        /// call.
        /// </summary>
        private static IntelWovSdkStatus WithRegion(byte[] _data, Func<IntPtr, IntelWovSdkStatus> _call)
        {
            using (var data = new ManagedMemoryRegion(_data))
            using (var region = new PtrToStructSafeHandle<MemoryRegion>(data.Memory))
            {
                return _call(region.DangerousGetHandle());
            }
        }
    }
}
