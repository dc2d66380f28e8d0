using System;
using System.Runtime.InteropServices;

namespace MiteRia.DataTypes
{
    /// <summary>
    /// One audio capture endpoint as ControlModule.dll's GetEndpoints reports it: its id and name,
    /// the KS control of its wave filter and the pins of the ACA and NLD modules.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public class EndpointProxy
    {
        /// <summary>
        /// Fields are marshalled in declaration order, so their order and types must match the
        /// record GetEndpoints fills.
        /// </summary>
        [MarshalAs(UnmanagedType.LPWStr)]
        public string Id;
        [MarshalAs(UnmanagedType.LPWStr)]
        public string FriendlyName;
        public IntPtr WaveKsControl;
        public uint AcaPinId;
        public uint NLDPinId;
        [MarshalAs(UnmanagedType.Bool)]
        public bool IsIntegratedArray;
        [MarshalAs(UnmanagedType.Bool)]
        public bool IsSpeechModeSupported;

        public EndpointProxy()
        {
        }

        public EndpointProxy(EndpointProxy _other)
        {
            Id = _other.Id;
            FriendlyName = _other.FriendlyName;
            // Copies the handle value only, so both instances then refer to the same KS control.
            WaveKsControl = _other.WaveKsControl;
            AcaPinId = _other.AcaPinId;
            NLDPinId = _other.NLDPinId;
            IsIntegratedArray = _other.IsIntegratedArray;
            IsSpeechModeSupported = _other.IsSpeechModeSupported;
        }

        public override bool Equals(object _obj)
        {
            return _obj is EndpointProxy other && Id == other.Id && FriendlyName == other.FriendlyName &&
                WaveKsControl == other.WaveKsControl && AcaPinId == other.AcaPinId && NLDPinId == other.NLDPinId &&
                IsIntegratedArray == other.IsIntegratedArray && IsSpeechModeSupported == other.IsSpeechModeSupported;
        }

        /// <summary>
        /// Hashes the Id alone. This agrees with Equals, since equal instances share the Id. A null
        /// Id hashes to 0.
        /// </summary>
        public override int GetHashCode() => Id?.GetHashCode() ?? 0;

        public override string ToString() => $"{FriendlyName} ({Id}), integrated array: {IsIntegratedArray}";
    }
}
