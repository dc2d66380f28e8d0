namespace MiteRia.DataTypes
{
    using System;

    /// <summary>
    /// Speech mode of a WoV stream; ordered, so a configurator for one mode also serves every
    /// higher one.
    /// </summary>
    public enum eIntcSpeechMode : uint
    {
        IntelSpeechModeAlwaysOn = 0,
        IntelSpeechModeSpeechOnly = 1,
        IntelSpeechModeDingless = 2,
        IntelSpeechModeDetection = 3
    }

    /// <summary>
    /// Kind of the event the WoV listener reports for a client.
    /// </summary>
    public enum eIntcEventNotificationType : uint
    {
        Ignore = 0,
        Wup = 1,
        StreamDataReady = 2,
        Error = 3
    }

    /// <summary>
    /// Kind of stream a client creates.
    /// </summary>
    public enum eStreamType : uint
    {
        eRaw = 0,
        ePreprocessed = 1
    }

    /// <summary>
    /// Wake-on-voice mode the driver runs in; the second names are the client API's names for the
    /// same modes.
    /// </summary>
    public enum WovMode : uint
    {
        Mpa = 0,
        Mva = 1,
        Disabled = 2,
        WOV_MODE_LEGACY = Mpa,
        WOV_MODE_HYBRID = Mva,
        WOV_MODE_PURE_SW = Disabled
    }

    /// <summary>
    /// Result codes of the multi-assistant setup API; they travel back to the client.
    /// </summary>
    public enum MultiPaSetupErrorCodes : uint
    {
        MultiPaSuccess = 0,
        MultiPaGenericError = 1,
        MultiPaInvalidArgument = 2,
        MultiPaAlreadySubscribed = 3,
        MultiPaAutoSubscribeAlreadySubscribed = 4,
        MultiPaLanguageNotSupported = 5,
        MultiPaMaximalNumberOfPaReached = 6,
        MultiPaModelIdAlreadyInUse = 7,
        MultiPaUdtModelNotRegistered = 8,
        MultiPaUnknownParameterId = 9,
        MultiPaErrorCallNotSupportedInMvaMode = 10,
        MultiPaRpcCommunicationError = 11,
        MultiPaInternalError = 12,
        MultiPaUnknownError = 13,
        MediaProxyMultiPaInternalError = 14
    }

    /// <summary>
    /// Status of the multi-assistant calls that check their arguments before forwarding them.
    /// </summary>
    public enum EMultiPaStatus
    {
        EMultiPaStatus_SUCCESS = 0,
        EMultiPaStatus_FAILURE_NULL_TYPE = -1
    }

    /// <summary>
    /// Parameters a client can set and get through the multi-assistant setup API; each names the
    /// handler that serves it.
    /// </summary>
    public enum MultiPaSetupParameter : uint
    {
        [MultiPaSetupParameter(typeof(MultiPa.ParametersHandling.OnsetBufferLengthParameter))]
        OnsetBufferLength = 1,
        [MultiPaSetupParameter(typeof(MultiPa.ParametersHandling.SelfBargeInParameter))]
        SelfBargeInSupport = 2,
        [MultiPaSetupParameter(typeof(MultiPa.ParametersHandling.MvaModeParameter))]
        MvaMode = 3
    }

    /// <summary>
    /// Names the handler type of a <see cref="MultiPaSetupParameter"/>.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class MultiPaSetupParameterAttribute : Attribute
    {
        public MultiPaSetupParameterAttribute(Type _handlerType)
        {
            HandlerType = _handlerType;
        }

        public Type HandlerType { get; }
    }

}
