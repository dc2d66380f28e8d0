/*
 * Declares kernel-streaming property calls against an interface pointer, in two forms. Raw calls
 * take a property pointer with its size, and generic overloads take a typed property descriptor.
 * Each returns a uint status, and the size queries report a data size apart from the data call
 * itself.
 */
namespace MiteRia.ControlModuleWrapper
{
    using System;
    using MiteRia.DataTypes;

    /// <summary>
    /// Exposes a managed API for calling KsProperty related functions.
    /// </summary>
    public interface IKsPropertyWrapper
    {
        uint KsPropertyGetSizeCall(IntPtr _ksInterface, IntPtr _ksProperty, uint _propertySize,
            ref uint _propertyDataSize);
        uint KsPropertyGetSizeCall<KsPropertyDescriptorType>(IntPtr _ksInterface,
            KsPropertyDescriptorType _ksPropertyDescriptor, out uint _requiredSize);
        uint KsPropertyCall(IntPtr _ksInterface, IntPtr _ksProperty, uint _propertySize,
            IntPtr _propertyData, uint _propertyDataSize, ref uint _bytesReturned);
        uint KsPropertyCall<KsPropertyType>(IntPtr _ksInterface,
            KsPropertyType _ksProperty, MemoryRegion _propertyData, ref uint _bytesReturned);
        /// <summary>
        /// The set overload takes the property data as a typed value rather than a MemoryRegion.
        /// </summary>
        uint KsPropertySetCall<KsPropertyType, PropertyDataType>(IntPtr _ksInterface,
            KsPropertyType _ksProperty, PropertyDataType _propertyData, ref uint _bytesReturned);
        /// <summary>
        /// This overload passes no data buffer, only the property and a returned byte count.
        /// </summary>
        uint KsPropertyCall<KsPropertyType>(IntPtr _ksInterface,
            KsPropertyType _ksProperty, ref uint _bytesReturned);
    }
}
