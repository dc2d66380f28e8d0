/*
 * Feeds captured audio to detection verification. Initialize prepares the capture client for the
 * endpoint, StartStreaming opens a stream in the fixed detector format with ProcessPacket as the
 * packet handler, and StopStreaming destroys it. Each packet is verified by m_dvdClientWrapper,
 * and the resulting status is forwarded to the verification dispatcher. StartStreaming needs a
 * prior successful Initialize, and the running flag turns repeated starts into no-ops.
 */
using CalrinoAudioTypes;
using MiteRia.Controllers.StreamAndNotifications.StreamingClient;
using MiteRia.Core.EndpointManagement;
using static MiteRia.DataTypes.AudioClientTypes;
using MiteRia.DetectionVerification;
using MiteRia.Logger;
using System;

namespace MiteRia.Detector.Streaming
{
  public class DvdAudioStreamingClient : IStreamingClient
  {
    private IDvdClientWrapper m_dvdClientWrapper;
    private IVerificationDispatcher m_verificationDispatcher;
    private IKsEndpointProxy m_endpoint;
    private ICaptureStreamingClient m_captureStreamingClient;
    private WaveFormatEx m_streamFormat;
    private Action m_streamErrorCallback;
    private bool m_isInitialized;
    private bool m_streamRunning;

    public DvdAudioStreamingClient(IDvdClientWrapper _dvdClientWrapper, IVerificationDispatcher _verificationDispatcher, IKsEndpointProxy _endpoint, ICaptureStreamingClient _streamingClientWrapper)
    {
      m_dvdClientWrapper = _dvdClientWrapper;
      m_verificationDispatcher = _verificationDispatcher;
      m_endpoint = _endpoint;

      m_captureStreamingClient = _streamingClientWrapper;
      // Fixed at construction, so every stream this client creates uses this format.
      m_streamFormat = DetectorConstants.SwDetectorWaveFormatEx;
      m_isInitialized = false;
      m_streamRunning = false;
    }

    public bool Initialize(Action _streamErrorCallback)
    {
      // Stored before initialization and kept even when it fails, so CreateStream and
      // ProcessPacket can use it later.
      m_streamErrorCallback = _streamErrorCallback;
      bool initialized = m_captureStreamingClient.Initialize(m_endpoint.DeviceId, m_endpoint.IsSpeechModeSupported, m_endpoint.IsIntegratedArray);
      if (!initialized)
      {
        AudioServiceLogger.Instance.LogErrorMessage("Failed to initialize streaming client.", ServiceLogComponentsMask.Detector, "AudioServiceCore\\Detector\\Streaming\\DvdAudioStreamingClient.cs", nameof(Initialize), 68);
      }

      // A failed re-initialization clears the flag, which blocks later StartStreaming calls.
      m_isInitialized = initialized;

      return m_isInitialized;
    }

    public bool StartStreaming(Guid _moduleId)
    {
      if (!m_isInitialized)
      {
        AudioServiceLogger.Instance.LogErrorMessage("Not initialized.", ServiceLogComponentsMask.AudioService);
        // Returns the running flag instead of false, so the result reports stream state, not
        // whether this call started anything.
        return m_streamRunning;
      }

      if (m_streamRunning)
      {
        AudioServiceLogger.Instance.LogInfoMessage("Stream already running.", ServiceLogComponentsMask.AudioService);
        return m_streamRunning;
      }

      // ProcessPacket and the error callback are handed to the capture client for packets and
      // stream errors, and the flag follows CreateStream's result.
      m_streamRunning = m_captureStreamingClient.CreateStream(m_streamFormat, ProcessPacket, m_streamErrorCallback);

      return m_streamRunning;
    }

    public bool StopStreaming(Guid _moduleId)
    {
      if (m_streamRunning)
      {
        // If DestroyStream fails the flag stays true, so the method returns false and a later call
        // tries again.
        m_streamRunning = !m_captureStreamingClient.DestroyStream();
      }

      // Returns true whenever no stream is running, including when none was ever started.
      return !m_streamRunning;
    }

    private void ProcessPacket(IntPtr _packetPtr, uint _packetSizeInBytes)
    {
      DvdTypes.Calrino_DV_Detector_Status verificationStatus = new DvdTypes.Calrino_DV_Detector_Status();
      uint dvdVersion = 0;

      // Verify fills verificationStatus and dvdVersion, and only the status is used afterwards.
      if (!m_dvdClientWrapper.Verify(_packetPtr, _packetSizeInBytes, ref verificationStatus, ref dvdVersion))
      {
        AudioServiceLogger.Instance.LogErrorMessage("Verify failed.", ServiceLogComponentsMask.Detector, "AudioServiceCore\\Detector\\Streaming\\DvdAudioStreamingClient.cs", nameof(ProcessPacket), 131);
        // On a failed verify this packet's status is not dispatched, and the callback given to
        // Initialize runs instead.
        m_streamErrorCallback();
      }
      else
      {
        m_verificationDispatcher.HandleNewStatus(verificationStatus);
      }
    }

    private bool IsFormatSupported()
    {
      WaveFormatEx closestMatch = new WaveFormatEx();
      // Queries shared-mode support for the detector format, and the capture client fills
      // closestMatch, which is only logged.
      bool supported = m_captureStreamingClient.IsFormatSupported(AUDCLNT_SHAREMODE.AUDCLNT_SHAREMODE_SHARED, DetectorConstants.SwDetectorWaveFormatEx, ref closestMatch);

      if (!supported)
      {
        AudioServiceLogger.Instance.LogErrorMessage(string.Format("Format not supported, closest match: {0}", closestMatch.ToString()), ServiceLogComponentsMask.Detector, "AudioServiceCore\\Detector\\Streaming\\DvdAudioStreamingClient.cs", nameof(IsFormatSupported), 149);
      }

      return supported;
    }
  }
}
