/*
 * Issues KsProperty requests through KsPropertyMethods.KsProperty. Managed property descriptors
 * and optional data are copied into unmanaged memory with PtrToStructSafeHandle and passed with
 * their Marshal.SizeOf sizes. Every method returns a uint status where 0 means success. E_FAIL
 * marks failures found here, such as a structure that cannot be marshalled, a mismatched data
 * region or a zero required size. The size queries pass a zero data pointer and length and read
 * back the reported size; the typed call overloads all end in the IntPtr KsPropertyCall.
 */
using MiteRia.DataTypes;
using MiteRia.Logger;
using System;

namespace MiteRia.ControlModuleWrapper
{
    internal class KsPropertyWrapper : IKsPropertyWrapper
    {
        #region Constants

        /// <summary>
        /// Returned for failures detected on the managed side, so callers get a non-zero status
        /// even when no native call was made.
        /// </summary>
        private const uint E_FAIL = 0x80004005;

        #endregion

        #region Methods

        #region Public

        /// <summary>
        /// Call this method to retrieve size of returned data from KsProperty method
        /// </summary>
        public uint KsPropertyGetSizeCall(IntPtr _ksInterface, IntPtr _ksProperty, uint _propertySize, ref uint _propertyDataSize)
        {
            // Exceptions go to DefaultExceptionHandler, and result keeps its initial 0.
            var result = 0u;
            try
            {
                result = KsPropertyMethods.KsProperty(_ksInterface, _ksProperty, _propertySize,
                    IntPtr.Zero, 0, ref _propertyDataSize);
            }
            catch(Exception e)
            {
                ControlModuleException.DefaultExceptionHandler(e);
            }

            return result;
        }

        /// <summary>
        /// Call this method to determine size of returned data from KsProperty method
        /// </summary>
        public uint KsPropertyGetSizeCall<KsPropertyDescriptorType>(IntPtr _ksInterface,
            KsPropertyDescriptorType _ksPropertyDescriptor, out uint _requiredSize)
        {
            // The descriptor is copied into unmanaged memory that stays valid until the Dispose
            // below, after the native call.
            var propertySafe = new PtrToStructSafeHandle<KsPropertyDescriptorType>(_ksPropertyDescriptor);
            
            _requiredSize = 0;
            var status = KsPropertyGetSizeCall(_ksInterface, propertySafe.DangerousGetHandle(),
                (uint)System.Runtime.InteropServices.Marshal.SizeOf(typeof(KsPropertyDescriptorType)), ref _requiredSize);
            propertySafe.Dispose();
            if(status != 0)
            {
                AudioServiceLogger.Instance.LogErrorMessage($"Failed to get ks property required size. Result: {status:X}," +
                    $" property size: {_requiredSize}", ServiceLogComponentsMask.AudioService);
            }
            else if(_requiredSize == 0)
            {
                // A success status with a zero size is turned into E_FAIL, so a 0 return comes
                // with a positive _requiredSize: status 0 with size 0 gives E_FAIL, while status 0
                // with size 24 gives 0 and 24.
                AudioServiceLogger.Instance.LogErrorMessage($"Returned required size is {_requiredSize}", ServiceLogComponentsMask.AudioService);
                status = E_FAIL;
            }

            return status;
        }

        /// <summary>
        /// Call this method to make call to KsProperty method
        /// </summary>
        public uint KsPropertyCall(IntPtr _ksInterface, IntPtr _ksProperty, uint _propertySize, 
            IntPtr _propertyData, uint _propertyDataSize, ref uint _bytesReturned)
        {
            var result = 0u;
            try
            {
                // Unlike the size query, an exception inside the native call is reported as a failure status.
                result = KsPropertyMethods.KsProperty(_ksInterface, _ksProperty, 
                    _propertySize, _propertyData, _propertyDataSize, ref _bytesReturned);
            }
            catch (Exception e)
            {
                ControlModuleException.DefaultExceptionHandler(e);
                result = E_FAIL;
            }

            return result;
        }

        /// <summary>
        /// Call this method to make call to KsProperty method
        /// </summary>
        public uint KsPropertyCall<KsPropertyType>(IntPtr _ksInterface, KsPropertyType _ksProperty, 
            MemoryRegion _propertyData, ref uint _bytesReturned)
        {
            var result = 0u;

            try
            {
                // This using statement covers the whole if/else chain, so the descriptor memory is
                // freed after the native call returns or throws.
                using (var propertySafe = new PtrToStructSafeHandle<KsPropertyType>(_ksProperty))
                if (propertySafe.IsInvalid)
                {
                    result = E_FAIL;
                    AudioServiceLogger.Instance.LogErrorMessage($"Failed to create pointer to structure safe handle of type: {typeof(KsPropertyType)}", ServiceLogComponentsMask.AudioService);
                }
                else if ((_propertyData.Data == IntPtr.Zero && _propertyData.Size != 0) ||
                    (_propertyData.Data != IntPtr.Zero && _propertyData.Size == 0))
                {
                    // A region is accepted only when Data and Size are both zero (no data) or both
                    // non-zero; for example, a zero Data with Size 8, or a pointer with Size 0,
                    // ends up here.
                    result = E_FAIL;
                    AudioServiceLogger.Instance.LogErrorMessage("Property data is invalid." +
                        $" Handle ptr: {_propertyData.Data}" +
                        $", data size: {_propertyData.Size}.", ServiceLogComponentsMask.AudioService);
                }
                else
                {
                    // The IntPtr overload maps its own exceptions to E_FAIL, so the outer catch
                    // here is left with errors from building the handle or reading the region.
                    result = KsPropertyCall(_ksInterface, propertySafe.DangerousGetHandle(),
                        (uint)System.Runtime.InteropServices.Marshal.SizeOf<KsPropertyType>(),
                        _propertyData.Data, _propertyData.Size, ref _bytesReturned);
                }
            }
            catch (Exception e)
            {
                AudioServiceLogger.Instance.LogErrorMessage($"Ksproperty call failed: {e}", ServiceLogComponentsMask.AudioService);
                result = E_FAIL;
            }

            return result;
        }

        /// <summary>
        /// Call this method to make call to KsProperty method (use if property data is not a managed instance)
        /// </summary>
        public uint KsPropertySetCall<KsPropertyType, PropertyDataType>(IntPtr _ksInterface, KsPropertyType _ksProperty, PropertyDataType _propertyData, ref uint _bytesReturned)
        {
            var result = 0u;

            try
            {
                using (var propertySafe = new PtrToStructSafeHandle<KsPropertyType>(_ksProperty))
                if (propertySafe.IsInvalid)
                {
                    result = E_FAIL;
                    AudioServiceLogger.Instance.LogErrorMessage($"Failed to create pointer to structure safe handle of type: {typeof(KsPropertyType)}", ServiceLogComponentsMask.AudioService);
                }
                else
                {
                    var data = IntPtr.Zero;
                    uint size = 0;
                    // Stays null when no data is given, in which case a zero pointer and a zero
                    // size are sent.
                    PtrToStructSafeHandle<PropertyDataType> dataSafe = null;

                    // With an unconstrained generic, this test is always true when
                    // PropertyDataType is a non-nullable value type, so such data is always
                    // marshalled.
                    if (_propertyData != null)
                    {
                        dataSafe = new PtrToStructSafeHandle<PropertyDataType>(_propertyData);

                        // If the data cannot be marshalled, the failure status set here is
                        // returned and the property is not sent.
                        if (dataSafe.IsInvalid)
                        {
                            result = E_FAIL;
                            AudioServiceLogger.Instance.LogErrorMessage($"Failed to create pointer to structure safe handle of type: {typeof(PropertyDataType)}", ServiceLogComponentsMask.AudioService);
                        }
                        else
                        {
                            data = dataSafe.DangerousGetHandle();
                            size = (uint)System.Runtime.InteropServices.Marshal.SizeOf(typeof(PropertyDataType));
                        }
                    }

                    // result is still 0 here unless the data handle failed, which makes this test
                    // the one that skips the native call on that failure.
                    if (result == 0)
                    {
                        result = KsPropertyCall(_ksInterface, propertySafe.DangerousGetHandle(),
                            (uint)System.Runtime.InteropServices.Marshal.SizeOf(typeof(KsPropertyType)),
                            data, size, ref _bytesReturned);
                    }
                    // Disposed only after the native call, because the data pointer must stay
                    // valid while the call runs.
                    dataSafe?.Dispose();
                }
            }
            catch (Exception e)
            {
                AudioServiceLogger.Instance.LogErrorMessage($"Ksproperty call failed: {e}", ServiceLogComponentsMask.AudioService);
                result = E_FAIL;
            }

            return result;
        }

        /// <summary>
        /// Call this method to make call to KsProperty method (use if there is no optional data field)
        /// </summary>
        public uint KsPropertyCall<KsPropertyType>(IntPtr _ksInterface, KsPropertyType _ksProperty, ref uint _bytesReturned)
        {
            // Typing the null as object makes PropertyDataType object, so the null check in
            // KsPropertySetCall sends the property with no data.
            object data = null;
            return KsPropertySetCall(_ksInterface, _ksProperty, data, ref _bytesReturned);
        }

        #endregion

        #endregion
    }
}
