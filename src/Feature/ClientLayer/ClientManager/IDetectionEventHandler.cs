/*
 * Generic receiver that handles one notification of type TNotification per call.
 */
namespace MiteRia.Feature.ClientLayer.ClientManager
{
    public interface IDetectionEventHandler<TNotification>
    {
        void HandleNotification(TNotification _notification);
    }
}
