/*
 * Contract for an object that carries a native safe handle plus two delegate properties, through
 * which managed code hears about key phrase detections and timeouts.
 */
using System;

namespace MiteRia.ControlModuleWrapper.UtteranceCollector
{
    public interface IUtteranceCollectorEventHandler
    {
        UtteranceCollectorEventHandlerSafeHandle Handle { get; }

        EventHandler<UtteranceEventArgs> OnKeyPhraseDetection { get; set; }

        EventHandler OnKeyPhraseTimeout { get; set; }
    }
}
