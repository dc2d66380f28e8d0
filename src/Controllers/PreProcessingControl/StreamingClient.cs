/*
 * Base class for preprocessing clients that take audio from a shared stream buffer. Each public
 * entry point runs its protected virtual hook under one client lock, and most also pass through
 * LogAndInvoke, which logs the start and the end with the result. Subclasses supply ProcessMethod.
 * The class keeps three pieces of state between calls: the byte buffer, an absolute read pointer
 * into the stream, and the last detection data seen. PrepareInputData compares the read pointer
 * with the writer's position to decide which memory region and byte range to read. GetData needs a
 * buffer, either passed to the constructor or created by InitializeBuffer.
 */
using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using MiteRia.DataTypes;
using MiteRia.DataTypes.Preprocessing;
using MiteRia.DataTypes.StreamingSession;
using MiteRia.Logger;
using MiteRia.Misc;
using MiteRia.Proxy;
using ICircularBuffer = MiteRia.Misc.ICircularBuffer<byte>;


namespace MiteRia.Controllers.PreProcessingControl
{
    public abstract class StreamingClient : IStreamingClient
    {
        /// <summary>
        /// True only while a Process call is running ProcessMethod, including when it throws,
        /// because the exception is caught before the flag is cleared.
        /// </summary>
        public bool IsProcessing { get; private set; }
        public bool IsInitialized { get; protected set; }
        public SpeechFormat SpeechInputFormat { get; protected set; }

        /// <summary>
        /// The buffer may be supplied here; otherwise it stays null until InitializeBuffer creates
        /// one of m_bufferSize bytes.
        /// </summary>
        public StreamingClient( string _clientName, uint _bufferSize, ICircularBuffer _buffer = null )
        {
            m_clientName = _clientName;
            m_bufferSize = _bufferSize;
            m_buffer = _buffer;
            m_clientLock = new object();
        }

        public IntelSstPpErrorCodes Initialize( uint _micChannelsCount, uint _refChannelsCount, ushort _inputContainerSize, ushort _outputContainerSize , INTEL_AUDIO_KSAUDIO_MIC_ARRAY_GEOMETRY? _micArrayGeometry = null )
        {
            // CallerMemberName resolves here, so the log lines read "Initialize start." and
            // "Initialize end".
            return LogAndInvoke( () => InitializeMethod( _micChannelsCount, _refChannelsCount, _inputContainerSize, _outputContainerSize, _micArrayGeometry ) );
        }

        //------------------------------------------------------------------------------------------------------------------------------
        public void InitializeBuffer( string _sharedMemoryName )
        {
            LogAndInvoke( () => InitializeBufferMethod( _sharedMemoryName ) );
        }

        public void GetData( IntPtr _buffer, ref uint _size)
        {
            // Takes the same lock as Process, so reads from the buffer never overlap a processing
            // step.
            lock( m_clientLock )
            {
                GetDataMethod( _buffer, ref _size );
            }
        }

        public IntelSstPpErrorCodes Process( BufferMetadata _bufferMetadata, DetectionData _detectionData )
        {
            // C# locks are reentrant on one thread, so LogAndInvoke can take m_clientLock again
            // inside this block without blocking.
            lock( m_clientLock )
            {
                return LogAndInvoke( () =>
                {
                    IsProcessing = true;
                    var result = IntelSstPpErrorCodes.INTEL_SST_SUCCESS;

                    try
                    {
                        result = ProcessMethod( _bufferMetadata, _detectionData );
                    }
                    catch( Exception ex )
                    {
                        // Any exception from ProcessMethod is logged and turned into
                        // INTEL_SST_FAILURE, so callers only ever see an error code.
                        AudioServiceLogger.Instance.LogMessage( String.Format( "{0} data processing error:\n{1}", m_clientName, ex ), EventLogEntryType.Error, ServiceLogComponentsMask.Preprocessing );
                        result = IntelSstPpErrorCodes.INTEL_SST_FAILURE;
                    }


                    IsProcessing = false;
                    return result;
                }, EventLogEntryType.SuccessAudit );
            }
        }

        public int Process( BufferMetadata _bufferMetadata, DetectionData _detectionData, ManagedMemoryRegion _inputData, uint _startPositionInBuffer, uint _dataLength )
        {
            // The client keeps its own read position in the stream buffer, so it works out the
            // data to take itself; the bytes consumed are how far that position moved.
            lock( m_clientLock )
            {
                long readPtr = m_inputBufferReadPtr;
                // Consumed bytes are the read pointer's change across the call; for example, 1000
                // before and 1640 after returns 640. Any non-success result returns -1.
                return Process( _bufferMetadata, _detectionData ) == IntelSstPpErrorCodes.INTEL_SST_SUCCESS ? (int)( m_inputBufferReadPtr - readPtr ) : -1;
            }
        }

        public IntelSstPpErrorCodes Reset()
        {
            return LogAndInvoke( () => ResetMethod() );
        }

        public void Uninitialize()
        {
            LogAndInvoke( () => UninitializeMethod() );
        }

        protected virtual IntelSstPpErrorCodes InitializeMethod(uint _micChannelsCount, uint _refChannelsCount, ushort _inputContainerSize,
            ushort _outputContainerSize, INTEL_AUDIO_KSAUDIO_MIC_ARRAY_GEOMETRY? _micArrayGeometry = null )
        {
            // The input format counts microphone and reference channels together; for example, 4
            // mic and 2 ref channels give a 6-channel format.
            SpeechInputFormat = new SpeechFormat( _micChannelsCount + _refChannelsCount, _inputContainerSize );
            IsInitialized = true;
            return IntelSstPpErrorCodes.INTEL_SST_SUCCESS;
        }

        protected virtual void InitializeBufferMethod( string _sharedMemoryName )
        {
            // A non-empty name maps a named shared-memory block of m_bufferSize bytes; otherwise a
            // private in-process circular buffer is used. Each call replaces any earlier buffer.
            if( !string.IsNullOrEmpty( _sharedMemoryName ) )
            {
                m_buffer = new SharedMemory<byte>( _sharedMemoryName, m_bufferSize );
            }
            else
            {
                m_buffer = new CircularBuffer( m_bufferSize );
            }

            AudioServiceLogger.Instance.LogVerboseMessage( m_clientName + ": buffer type: " + m_buffer.GetType().Name, ServiceLogComponentsMask.Preprocessing );
        }

        protected virtual void UninitializeMethod()
        {
            // Clears the read pointer and the stored detection, so the next PrepareInputData call
            // after re-initialization treats its detection as new. Unlike ResetMethod, it leaves
            // the buffer's contents alone.
            IsInitialized = false;
            m_inputBufferReadPtr = 0;
            m_detectionData = null;
        }

        protected virtual IntelSstPpErrorCodes ResetMethod()
        {
            m_detectionData = null;
            m_inputBufferReadPtr = 0;
            // The null-conditional call means Reset does nothing to the buffer if none has been
            // set yet.
            m_buffer?.Reset();
            return IntelSstPpErrorCodes.INTEL_SST_SUCCESS;
        }

        protected virtual void GetDataMethod( IntPtr _buffer, ref uint _size )
        {
            // Throws if no buffer was given to the constructor or created by InitializeBuffer.
            m_buffer.GetData( _buffer, ref _size );
        }

        protected abstract IntelSstPpErrorCodes ProcessMethod( BufferMetadata _bufferMetadata, DetectionData _detectionData );

        protected virtual ManagedMemoryRegion PrepareInputData( BufferMetadata _bufferMetadata, ref DetectionData _detectionData, out uint _dataLength, out uint _startPositionInBuffer )
        {
            ManagedMemoryRegion managedMemory = null;
            var memoryRegion = new MemoryRegion();
            // Positions are absolute stream offsets. A writer behind the reader or a negative
            // offset yields null with zero length and start.
            if( _bufferMetadata.CurrentWritePosition < 0 || m_inputBufferReadPtr < 0 || (long)_bufferMetadata.CurrentWritePosition < m_inputBufferReadPtr )
            {
                AudioServiceLogger.Instance.LogMessage( String.Format( "Invalid data offsets, write position: {0}, read ptr: {1}.",
                    _bufferMetadata.CurrentWritePosition, m_inputBufferReadPtr ), EventLogEntryType.Error, ServiceLogComponentsMask.Preprocessing );
                _dataLength = 0;
                _startPositionInBuffer = 0;
                return managedMemory;
            }

            // A null stored value, such as after Reset or Uninitialize, or any change in detection
            // data starts a new detection. The original detection is stored before barge-in
            // processing can rewrite the caller's copy.
            if( !m_detectionData.HasValue || !m_detectionData.Equals( _detectionData ) )
            {
                AudioServiceLogger.Instance.LogVerboseMessage( m_clientName + ": New detection data.", ServiceLogComponentsMask.Preprocessing );
                _dataLength = (uint)( (long)_bufferMetadata.CurrentWritePosition - m_inputBufferReadPtr );
                m_detectionData = _detectionData;

                // When the read pointer is not zero, no region is built on this path, so null is
                // returned while the length and start are still set.
                if( m_inputBufferReadPtr == 0 ) // First frame
                {
                    memoryRegion.Data = _bufferMetadata.BufferPtr;
                    memoryRegion.Size = _dataLength;
                    // When more data arrived than the buffer holds, the onset and key phrase
                    // audio are put back together in a new array.
                    if( _dataLength > _bufferMetadata.BufferSize )
                    {
                        AudioServiceLogger.Instance.LogVerboseMessage( m_clientName + ": Praparing barge in detection data.", ServiceLogComponentsMask.Preprocessing );
                        managedMemory = PrepareBargeInData( _bufferMetadata, ref _detectionData );
                        // A failed barge-in preparation returns null, which sets the length to 0.
                        _dataLength = (uint)( managedMemory != null ? managedMemory.Memory.Size : 0 );
                    }
                    else
                    {
                        managedMemory = new ManagedMemoryRegion( memoryRegion );
                    }

                }
                _startPositionInBuffer = (uint)( m_inputBufferReadPtr % _bufferMetadata.BufferSize );
            }
            else
            {
                // For a repeat detection, the onset bytes at the buffer start stay fixed, and the
                // region covers only the circular tail after OnsetBufferEnd.
                memoryRegion.Data = IntPtr.Add( _bufferMetadata.BufferPtr, (int)m_detectionData.Value.OnsetBufferEnd );
                memoryRegion.Size = _bufferMetadata.BufferSize - m_detectionData.Value.OnsetBufferEnd;
                managedMemory = new ManagedMemoryRegion( memoryRegion );

                // The start is rebased into that tail: with BufferSize 64000, OnsetBufferEnd 16000
                // and read pointer 100000, 100000 % 64000 = 36000, giving a start of 20000 in a
                // 48000-byte region.
                _startPositionInBuffer = (uint)( m_inputBufferReadPtr % _bufferMetadata.BufferSize ) - m_detectionData.Value.OnsetBufferEnd;
                _dataLength = (uint)( (long)_bufferMetadata.CurrentWritePosition - m_inputBufferReadPtr );
                AudioServiceLogger.Instance.LogVerboseMessage( $"StreamingClient:PrepareInputData m_inputBufferReadPtr: {m_inputBufferReadPtr}," +
                                                      $" _dataLength: {_dataLength}," +
                                                      $" _startPositionInBuffer: {_startPositionInBuffer}", ServiceLogComponentsMask.AudioService );

                //check for overlap
                if( _startPositionInBuffer + _dataLength >= managedMemory.Memory.Size )
                {
                    if( _dataLength > m_detectionData.Value.OnsetBufferEnd )
                    {
                        _dataLength = _dataLength - m_detectionData.Value.OnsetBufferEnd;
                        m_inputBufferReadPtr += m_detectionData.Value.OnsetBufferEnd;
                        AudioServiceLogger.Instance.LogVerboseMessage( "StreamingClient:PrepareInputData buffer overlapped:\n" +
                                             $"\tdataLength: {_dataLength}\n" +
                                             "\tbufferMetadata: " + _bufferMetadata, ServiceLogComponentsMask.AudioService );
                    }
                    else
                    {
                        // A wrapping length no larger than OnsetBufferEnd cannot be rebased; it is
                        // logged and null is returned with the computed length and start still
                        // set.
                        AudioServiceLogger.Instance.LogMessage( "Buffer overlap recalculation error:\n" +
                                             $"\tData length: {_dataLength}\n" +
                                             $"\tOnset buffer: {m_detectionData.Value.OnsetBufferEnd}\n" +
                                             "\tBuffer metadata: " + _bufferMetadata, EventLogEntryType.Error, ServiceLogComponentsMask.AudioService );
                        return null;
                    }
                }
            }
            return managedMemory;
        }

        protected virtual ManagedMemoryRegion PrepareBargeInData( BufferMetadata _bufferMetadata, ref DetectionData _detectionData )
        {
            // A write position behind the key phrase start gives no microphone data to join, so
            // null is returned.
            if( _bufferMetadata.CurrentWritePosition < _detectionData.KeyPhraseBegin )
            {
                AudioServiceLogger.Instance.LogMessage( "Invalid data offsets:\n" +
                                    $"\tCurrent write position: {_bufferMetadata.CurrentWritePosition}\n" +
                                    $"\tKey phrase begin: {_detectionData.KeyPhraseBegin}", EventLogEntryType.Error, ServiceLogComponentsMask.AudioService );
                return null;
            }
            // With OnsetBufferEnd 16000, KeyPhraseBegin 90000 and write position 130000, 40000 mic
            // bytes follow the key phrase start, and the new array holds 56000 bytes.
            uint micDataLength = (uint)( _bufferMetadata.CurrentWritePosition - _detectionData.KeyPhraseBegin );
            uint keyPhraseLength = _detectionData.KeyPhraseEnd - _detectionData.KeyPhraseBegin;
            uint keyPhraseLengthInFrames = _detectionData.KeyPhraseEndInFrames - _detectionData.KeyPhraseBeginInFrames;

            var preparedRawData = new byte[_detectionData.OnsetBufferEnd + micDataLength];
            // The whole buffer is read circularly from OnsetBufferBegin to fill the first
            // OnsetBufferEnd bytes of the array.
            CircularBuffer.CopyBufferData( _bufferMetadata.BufferPtr, _bufferMetadata.BufferSize, _detectionData.OnsetBufferBegin,
                preparedRawData, 0, _detectionData.OnsetBufferEnd );

            uint memoryBufferBegin = _detectionData.KeyPhraseBegin % _bufferMetadata.BufferSize;
            // The tail after the onset is read as its own circular buffer. In the example above,
            // 90000 % 64000 = 26000 becomes 10000 within the tail, and 40000 bytes are copied
            // after the onset bytes.
            CircularBuffer.CopyBufferData( IntPtr.Add( _bufferMetadata.BufferPtr, (int)_detectionData.OnsetBufferEnd ),
                _bufferMetadata.BufferSize - _detectionData.OnsetBufferEnd,
                memoryBufferBegin - _detectionData.OnsetBufferEnd, preparedRawData,
                _detectionData.OnsetBufferEnd, micDataLength );

            // The caller's detection is rewritten to match the new array. The fourth to seventh
            // arguments place a span of the key phrase's byte and frame length starting at
            // OnsetBufferEnd; the onset fields and flags are carried over unchanged.
            _detectionData = new DetectionData( _detectionData.KpId, _detectionData.KpScore, _detectionData.SvScore,
                _detectionData.OnsetBufferEnd, _detectionData.OnsetBufferEndInFrames,
                _detectionData.OnsetBufferEnd + keyPhraseLength, _detectionData.OnsetBufferEndInFrames + keyPhraseLengthInFrames,
                _detectionData.OnsetBufferBegin, _detectionData.OnsetBufferBeginInFrames,
                _detectionData.OnsetBufferEnd, _detectionData.OnsetBufferEndInFrames,
                _detectionData.OnsetBufferDiscontinuous, _detectionData.DiscontinuityDetected );

            return new ManagedMemoryRegion( preparedRawData );
        }

        protected void LogAndInvoke( Action _action, EventLogEntryType _logLevel = EventLogEntryType.Information, [CallerMemberName] string _name = "" )
        {
            // Wraps the action so it returns true, so these calls log "result: True" at the end.
            LogAndInvoke( () =>
            {
                _action.Invoke();
                return true;
            }, _logLevel, _name );
        }

        protected T LogAndInvoke<T>( Func<T> _func, EventLogEntryType _logLevel = EventLogEntryType.Information, [CallerMemberName] string _name = "" )
        {
            // If the function throws, the end line is not logged; the exception propagates and the
            // lock is released.
            lock( m_clientLock )
            {
                AudioServiceLogger.Instance.LogMessage( m_clientName + ": " + _name + " start.", _logLevel, ServiceLogComponentsMask.Preprocessing );

                var result = _func.Invoke();

                AudioServiceLogger.Instance.LogMessage( string.Format( "{0}: {1} end, result: {2}", m_clientName, _name, result ), _logLevel, ServiceLogComponentsMask.Preprocessing );
                return result;
            }
        }

        /// <summary>
        /// Null until supplied to the constructor or created by InitializeBuffer; ResetMethod
        /// clears its contents.
        /// </summary>
        protected ICircularBuffer m_buffer;
        protected readonly uint m_bufferSize;
        /// <summary>
        /// The last detection data passed to PrepareInputData; null makes the next call take the
        /// new-detection path.
        /// </summary>
        protected DetectionData? m_detectionData;

        /// <summary>
        /// An absolute stream offset that is compared directly with CurrentWritePosition and
        /// reduced modulo BufferSize only when indexing the buffer.
        /// </summary>
        protected long m_inputBufferReadPtr;
        protected string m_clientName;
        /// <summary>
        /// Guards GetData, Process and every LogAndInvoke call, so no two of them run at the same
        /// time.
        /// </summary>
        protected readonly object m_clientLock;
    }
}
