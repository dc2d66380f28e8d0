/*
 * Safe handle for the multichannel WoV config serializer, tied to
 * MultiChannelWovConfigSerializerMethods.Dispose through the shared ControlModuleSafeHandle base.
 */
namespace MiteRia.ControlModuleWrapper.MultiChannelWovConfig
{
    public class MultiChannelWovConfigSerializerSafeHandle : ControlModuleSafeHandle
    {
        public MultiChannelWovConfigSerializerSafeHandle() : base("MultiChannelWovConfigSerializer", MultiChannelWovConfigSerializerMethods.Dispose) { }
    }
}
