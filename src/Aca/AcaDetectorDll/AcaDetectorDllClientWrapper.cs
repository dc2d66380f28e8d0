/*
 * Wraps a native detector library behind a handle and turns its buffer-based calls into managed
 * results. The constructor creates a library instance from the given path, and that handle is
 * passed to every later call. The three data calls share one pattern: allocate a header-sized
 * unmanaged buffer, write its size into the first 32 bits, and call once. If the library answers
 * AcaStatusBufferTooSmall, the required size is read back from the same spot, the buffer is grown,
 * and the call is made a second time. Only on AcaStatusOk is the buffer converted into a managed
 * result, and the unmanaged memory is freed in a finally block whatever happens.
 */
using System;
using System.IO;
using FenmeDor.DataTypes;
using FenmeDor.Extensions;
using MiteRia.ControlModuleWrapper;
using MiteRia.Logger;

namespace MiteRia.Aca.AcaDetectorDll
{
    /// <summary>
    /// No finalizer is declared here, so the native handle is released only through the public
    /// Dispose.
    /// </summary>
    public class AcaDetectorDllClientWrapper : IAcaDetectorDllClientWrapper, IDisposable
    {
        /// <summary>
        /// Native instance handle created in the constructor and passed as the first argument of
        /// every library call; set to null once disposed.
        /// </summary>
        private AcaDetectorDllSafeHandle m_acaDetectorDllHandle = null;
        private bool m_disposed;
        /// <summary>
        /// Kept so DllPath can report the full path and so ACADetectorGetCaps can pass the
        /// library's directory to the native call.
        /// </summary>
        private FileInfo m_dllFileInfo;


        public string DllPath
        {
            get { return m_dllFileInfo.FullName; }
        }

        public AcaDetectorDllClientWrapper(string _acaDetectorDllPath)
        {
            m_dllFileInfo = new FileInfo(_acaDetectorDllPath);
            // The handle is produced inside ControlModuleException.CatchDllException rather than
            // by calling CreateInstance directly, so exceptions from creation pass through that
            // helper first.
            m_acaDetectorDllHandle = ControlModuleException.CatchDllException<AcaDetectorDllSafeHandle>(
                () =>
                {
                    return AcaDetectorDllMethods.CreateInstance(_acaDetectorDllPath);
                },
                null);
            m_disposed = false;
        }

        /// <summary>
        /// The m_disposed flag makes a second call do nothing. The handle is released only when
        /// called with true, which is how the public Dispose calls it.
        /// </summary>
        protected virtual void Dispose(bool _disposing)
        {
            if (!m_disposed)
            {
                if (_disposing)
                {
                    m_acaDetectorDllHandle?.Dispose();
                    m_acaDetectorDllHandle = null;
                }
                m_disposed = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// Asks the library which sounds it supports, passing the library's directory along with
        /// the handle. Returns the last native status; the out list stays the empty one created
        /// first unless that status is AcaStatusOk.
        /// </summary>
        public AcaStatus ACADetectorGetCaps(out AcaSoundList _acaSoundsList)
        {
            _acaSoundsList = new AcaSoundList();
            IntPtr getCapsPtr = new IntPtr();
            AcaStatus returnValue = AcaStatus.AcaStatusError;
            try
            {
                // The first buffer is exactly one AcaHeader, and its leading Int32 tells the
                // library how many bytes it may use. For example, with an 8-byte header the
                // library sees 8 and can answer BufferTooSmall with a larger size written into
                // that same field.
                int requiredSize = System.Runtime.InteropServices.Marshal.SizeOf(typeof(AcaHeader));
                getCapsPtr = System.Runtime.InteropServices.Marshal.AllocCoTaskMem(requiredSize);
                System.Runtime.InteropServices.Marshal.WriteInt32(getCapsPtr, requiredSize);

                AudioServiceLogger.Instance.LogVerboseMessage("Calling ACADetectorGetCaps to obtain the required size.",ServiceLogComponentsMask.AcaDetectorDll);
                returnValue = (AcaStatus)AcaDetectorDllMethods.ACADetectorGetCaps(m_acaDetectorDllHandle, m_dllFileInfo.DirectoryName, getCapsPtr);
                AudioServiceLogger.Instance.LogVerboseMessage(string.Format("ACADetectorGetCaps status: {0}.", returnValue),ServiceLogComponentsMask.AcaDetectorDll);

                if (returnValue == (AcaStatus.AcaStatusBufferTooSmall))
                {
                    // The library has overwritten the size field with the size it needs, so the
                    // value is read from the offset where the available size was written.
                    requiredSize = System.Runtime.InteropServices.Marshal.ReadInt32(getCapsPtr);
                    AudioServiceLogger.Instance.LogVerboseMessage(string.Format("Required size: {0}.", requiredSize),ServiceLogComponentsMask.AcaDetectorDll);
                    // ReAllocCoTaskMem may move the block, so the returned pointer replaces the
                    // old one and is the one the finally block frees. Only one retry is made: if
                    // the second call fails too, its status is returned unchanged.
                    getCapsPtr = System.Runtime.InteropServices.Marshal.ReAllocCoTaskMem(getCapsPtr, requiredSize);
                    AudioServiceLogger.Instance.LogVerboseMessage("Calling ACADetectorGetCaps with correctly allocated memory.",ServiceLogComponentsMask.AcaDetectorDll);
                    returnValue = (AcaStatus)AcaDetectorDllMethods.ACADetectorGetCaps(m_acaDetectorDllHandle, m_dllFileInfo.DirectoryName, getCapsPtr);
                    AudioServiceLogger.Instance.LogVerboseMessage(string.Format("ACADetectorGetCaps status: {0}.", returnValue),ServiceLogComponentsMask.AcaDetectorDll);
                }

                // On any other status nothing is parsed, and the caller gets the empty list
                // created at the start.
                if (returnValue == AcaStatus.AcaStatusOk)
                {
                    _acaSoundsList = getCapsPtr.ToAcaSoundList();
                }

                return returnValue;
            }
            catch (Exception ex)
            {
                // The shared handler logs the exception, and it is then rethrown unchanged; the
                // finally block still frees the buffer.
                ControlModuleException.DefaultExceptionHandler(ex);
                throw;
            }
            finally
            {
                ReleasePtr(getCapsPtr);
            }
        }

        /// <summary>
        /// Uses the same two-pass size negotiation as ACADetectorGetCaps, but first serializes the
        /// input sound list into unmanaged memory and passes both pointers for the given module.
        /// The out blob list is filled only on AcaStatusOk.
        /// </summary>
        public AcaStatus ACADetectorBuildArmingData(Guid _moduleId, AcaSoundList _acaSoundList, out AcaConfBlobList _acaConfBlobList)
        {
            IntPtr buildArmingDataPtr = new IntPtr();
            IntPtr  soundListPtr = new IntPtr();
            _acaConfBlobList = new AcaConfBlobList();
            AcaStatus returnValue = AcaStatus.AcaStatusError;
            try
            {
                // The serialized sound list stays allocated across both native calls. It is freed
                // with the output buffer in the finally block.
                soundListPtr = _acaSoundList.ToByteArray().ToIntPtr();
                int requiredSize = System.Runtime.InteropServices.Marshal.SizeOf(typeof(AcaHeader));
                buildArmingDataPtr = System.Runtime.InteropServices.Marshal.AllocCoTaskMem(requiredSize);
                System.Runtime.InteropServices.Marshal.WriteInt32(buildArmingDataPtr, requiredSize);

                AudioServiceLogger.Instance.LogVerboseMessage("Calling ACADetectorBuildArmingData to obtain the required size.", ServiceLogComponentsMask.AcaDetectorDll);
                returnValue = (AcaStatus)AcaDetectorDllMethods.ACADetectorBuildArmingData(m_acaDetectorDllHandle, _moduleId, soundListPtr, buildArmingDataPtr);
                AudioServiceLogger.Instance.LogVerboseMessage(string.Format("ACADetectorBuildArmingData status: {0}.", returnValue), ServiceLogComponentsMask.AcaDetectorDll);

                if (returnValue == (AcaStatus.AcaStatusBufferTooSmall))
                {
                    requiredSize = System.Runtime.InteropServices.Marshal.ReadInt32(buildArmingDataPtr);
                    AudioServiceLogger.Instance.LogVerboseMessage(string.Format("Required size: {0}.", requiredSize), ServiceLogComponentsMask.AcaDetectorDll);
                    buildArmingDataPtr = System.Runtime.InteropServices.Marshal.ReAllocCoTaskMem(buildArmingDataPtr, requiredSize);
                    AudioServiceLogger.Instance.LogVerboseMessage("Calling ACADetectorBuildArmingData with correctly allocated memory.", ServiceLogComponentsMask.AcaDetectorDll);
                    returnValue = (AcaStatus)AcaDetectorDllMethods.ACADetectorBuildArmingData(m_acaDetectorDllHandle, _moduleId, soundListPtr, buildArmingDataPtr);
                    AudioServiceLogger.Instance.LogVerboseMessage(string.Format("ACADetectorBuildArmingData status: {0}.", returnValue), ServiceLogComponentsMask.AcaDetectorDll);
                }

                if (returnValue == AcaStatus.AcaStatusOk)
                {
                    _acaConfBlobList = buildArmingDataPtr.ToAcaConfBlobList();
                }

                return returnValue;
            }
            catch (Exception ex)
            {
                ControlModuleException.DefaultExceptionHandler(ex);
                throw;
            }
            finally
            {
                ReleasePtr(soundListPtr);
                ReleasePtr(buildArmingDataPtr);
            }
        }

        /// <summary>
        /// Hands a raw detection payload to the library for the given module, using the same size
        /// negotiation as the other calls. The start and end values come straight from whichever
        /// native call ran last, and the detection record is parsed only on AcaStatusOk.
        /// </summary>
        public AcaStatus ACADetectorVerifyDetection(Guid _moduleId,UInt32 _bufferSize, byte[] _buffer, out ulong _startPcValue, out ulong _endPcValue, out AcaDetection _acaDetectionData)
        {
            IntPtr verifyDetectionPtr = new IntPtr();
            IntPtr bufferPtr = new IntPtr();
            _acaDetectionData = new AcaDetection();
            AcaStatus returnValue = AcaStatus.AcaStatusError;
            try
            {
                // The payload is copied into _buffer.Length bytes of unmanaged memory, while the
                // library is told _bufferSize separately; the two values are not compared here.
                bufferPtr = System.Runtime.InteropServices.Marshal.AllocCoTaskMem(_buffer.Length);
                System.Runtime.InteropServices.Marshal.Copy(_buffer, 0, bufferPtr, _buffer.Length);

                int requiredSize = System.Runtime.InteropServices.Marshal.SizeOf(typeof(AcaHeader));
                verifyDetectionPtr = System.Runtime.InteropServices.Marshal.AllocCoTaskMem(requiredSize);
                System.Runtime.InteropServices.Marshal.WriteInt32(verifyDetectionPtr, requiredSize);

                AudioServiceLogger.Instance.LogVerboseMessage("Calling ACADetectorVerifyDetection to obtain the required size.", ServiceLogComponentsMask.AcaDetectorDll);
                returnValue = (AcaStatus)AcaDetectorDllMethods.ACADetectorVerifyDetection(m_acaDetectorDllHandle, _moduleId, _bufferSize, bufferPtr, out _startPcValue, out _endPcValue, verifyDetectionPtr);
                AudioServiceLogger.Instance.LogVerboseMessage(string.Format("ACADetectorVerifyDetection status: {0}.", returnValue), ServiceLogComponentsMask.AcaDetectorDll);

                if (returnValue == (AcaStatus.AcaStatusBufferTooSmall))
                {
                    requiredSize = System.Runtime.InteropServices.Marshal.ReadInt32(verifyDetectionPtr);
                    AudioServiceLogger.Instance.LogVerboseMessage(string.Format("Required size: {0}.", requiredSize), ServiceLogComponentsMask.AcaDetectorDll);
                    verifyDetectionPtr = System.Runtime.InteropServices.Marshal.ReAllocCoTaskMem(verifyDetectionPtr, requiredSize);
                    AudioServiceLogger.Instance.LogVerboseMessage("Calling ACADetectorVerifyDetection with correctly allocated memory.", ServiceLogComponentsMask.AcaDetectorDll);
                    returnValue = (AcaStatus)AcaDetectorDllMethods.ACADetectorVerifyDetection(m_acaDetectorDllHandle, _moduleId, _bufferSize, bufferPtr, out _startPcValue, out _endPcValue, verifyDetectionPtr);
                    AudioServiceLogger.Instance.LogVerboseMessage(string.Format("ACADetectorVerifyDetection status: {0}.", returnValue), ServiceLogComponentsMask.AcaDetectorDll);
                }

                if (returnValue == AcaStatus.AcaStatusOk)
                {
                    _acaDetectionData = verifyDetectionPtr.ToAcaDetection();
                }

                return returnValue;
            }
            catch (Exception ex)
            {
                ControlModuleException.DefaultExceptionHandler(ex);
                throw;
            }
            finally
            {
                ReleasePtr(bufferPtr);
                ReleasePtr(verifyDetectionPtr);
            }
        }

        /// <summary>
        /// Logged pass-through: the native call fills both numbers, and any exception is logged and
        /// rethrown.
        /// </summary>
        public void GetAcaDetectorApiVersion(out uint _major, out uint _minor)
        {
            try
            {
                AudioServiceLogger.Instance.LogVerboseMessage("Calling GetAcaDetectorApiVersion.", ServiceLogComponentsMask.AcaDetectorDll);
                AcaDetectorDllMethods.GetAcaDetectorApiVersion(m_acaDetectorDllHandle, out _major, out _minor);
                AudioServiceLogger.Instance.LogVerboseMessage("Received values for api version: " +
                    string.Format("major: {0}, ", _major) +
                    string.Format("minor: {0}.", _minor), 
                    ServiceLogComponentsMask.AcaDetectorDll);
            }
            catch (Exception ex)
            {
                ControlModuleException.DefaultExceptionHandler(ex);
                throw;
            }
        }

        /// <summary>
        /// Same pattern as GetAcaDetectorApiVersion, with four version fields.
        /// </summary>
        public void GetLibraryVersion(out uint _major, out uint _minor, out uint _build, out uint _revision)
        {
            try
            {
                AudioServiceLogger.Instance.LogVerboseMessage("Calling GetLibraryVersion.", ServiceLogComponentsMask.AcaDetectorDll);
                AcaDetectorDllMethods.GetLibraryVersion(m_acaDetectorDllHandle, out _major, out _minor, out _build, out _revision);
                AudioServiceLogger.Instance.LogVerboseMessage("Received values for library version: " + 
                    string.Format("major: {0}, ", _major) + 
                    string.Format("minor: {0}, ", _minor) +
                    string.Format("build: {0}, ", _build) +
                    string.Format("revision: {0}.", _revision),
                    ServiceLogComponentsMask.AcaDetectorDll);
            }
            catch (Exception ex)
            {
                ControlModuleException.DefaultExceptionHandler(ex);
                throw;
            }
        }

        /// <summary>
        /// Frees the CoTaskMem blocks used above. It is called from finally blocks even when an
        /// allocation never happened and the pointer is still zero, which FreeCoTaskMem accepts.
        /// </summary>
        private void ReleasePtr(IntPtr _ptr)
        {
            System.Runtime.InteropServices.Marshal.FreeCoTaskMem(_ptr);
            _ptr = IntPtr.Zero;
        }

    }
}
