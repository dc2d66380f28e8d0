/*
 * Converts a native multichannel configuration to and from raw bytes through a serializer instance
 * created in ControlModule.dll, which is given the name of MultichannelWoVCfg.dll. The constructor
 * creates that instance, Serialize and Deserialize use it, and Dispose releases it once. Both
 * conversions report a MultiChannelWovStatusCode. Any managed exception is passed to
 * ControlModuleException.DefaultExceptionHandler and turned into OPERATION_FAILED.
 */
using System;
using System.Runtime.InteropServices;
using MiteRia.DataTypes;

namespace MiteRia.ControlModuleWrapper.MultiChannelWovConfig
{
    /// <summary>
    /// Multichannel WOV configuration serializer class definition
    /// </summary>
    public sealed class MultiChannelWovConfigSerializer : IMultiChannelWovConfigSerializer, IDisposable
    {
        /// <summary>
        /// Serializer library name
        /// </summary>
        private const string SerializerDllName = "MultichannelWoVCfg.dll";

        /// <summary>
        /// Serializer class pointer
        /// </summary>
        private MultiChannelWovConfigSerializerSafeHandle m_serializerHandle;

        /// <summary>
        /// Disposed state flag
        /// </summary>
        private bool m_disposed;

        /// <summary>
        /// Default constructor
        /// </summary>
        public MultiChannelWovConfigSerializer()
        {
            m_serializerHandle = ControlModuleException.CatchDllException(() =>
            {
                return MultiChannelWovConfigSerializerMethods.CreateInstance(SerializerDllName);
            });
            m_disposed = false;
        }

        /// <summary>
        /// Desructor
        /// </summary>
        public void Dispose()
        {
            // The flag makes repeated Dispose calls harmless. Afterwards m_serializerHandle is
            // null, and a null SafeHandle argument makes the marshaler throw, which both
            // conversion methods report as OPERATION_FAILED.
            if (m_disposed == false)
            {
                m_serializerHandle?.Dispose();
                m_serializerHandle = null;

                m_disposed = true;
            }
        }

        /// <summary>
        /// Serializes the configuration
        /// </summary>
        public MultiChannelWovStatusCode Serialize(IMultiChannelWovConfig _wovConfig, ref byte[] _data)
        {
            MultiChannelWovStatusCode result = MultiChannelWovStatusCode.MULTICHANNELWOV_STATUS_OK;

            try
            {
                // The native call fills in the buffer pointer and its byte count through these ref
                // arguments.
                IntPtr outputBuffer = new IntPtr();
                uint outputSize = 0;
                result = MultiChannelWovConfigSerializerMethods.Serialize(m_serializerHandle, _wovConfig.Handle, ref outputBuffer, ref outputSize);

                // The copy runs whatever status came back. An outputSize of 1024 gives a 1024-byte
                // array filled from outputBuffer, and a size of 0 gives an empty array.
                _data = new byte[outputSize];
                Marshal.Copy(outputBuffer, _data, 0, (int)outputSize);

                // Because the buffer is freed with FreeCoTaskMem, the native side must allocate it
                // with the COM task allocator. A zero pointer is ignored by FreeCoTaskMem.
                Marshal.FreeCoTaskMem(outputBuffer);
            }
            catch (Exception ex)
            {
                ControlModuleException.DefaultExceptionHandler(ex);
                // If the exception came before the assignment, _data keeps whatever the caller
                // passed in.
                result = MultiChannelWovStatusCode.MULTICHANNELWOV_STATUS_OPERATION_FAILED;
            }

            return result;
        }

        /// <summary>
        /// Deserializes the configuration
        /// </summary>
        public MultiChannelWovStatusCode Deserialize(out IMultiChannelWovConfig _wovConfig, byte[] _data)
        {
            MultiChannelWovStatusCode result = MultiChannelWovStatusCode.MULTICHANNELWOV_STATUS_OK;
            _wovConfig = null;

            try
            {
                // Wraps the caller's bytes so their pointer and size can be passed to the native
                // call.
                ManagedMemoryRegion inputData = new ManagedMemoryRegion(_data);

                MultiChannelWovConfigSafeHandle outputSafeHandle;
                result = MultiChannelWovConfigSerializerMethods.Deserialize(m_serializerHandle, out outputSafeHandle,
                                                                            inputData.Memory.Data, inputData.Memory.Size);

                if (result == MultiChannelWovStatusCode.MULTICHANNELWOV_STATUS_OK && outputSafeHandle.IsInvalid == false)
                {
                    // Adopts the native instance through the handle constructor, so the returned
                    // config's paths, counts and detection list are empty on the managed side.
                    _wovConfig = new MultiChannelWovConfig(outputSafeHandle);
                }
            }
            catch (Exception ex)
            {
                ControlModuleException.DefaultExceptionHandler(ex);
                result = MultiChannelWovStatusCode.MULTICHANNELWOV_STATUS_OPERATION_FAILED;
            }

            return result;
        }
    }
}
