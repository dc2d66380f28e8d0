/*
 * Uint parameter IDs 0 to 4: enable flag, module configuration, event handle registration and
 * unregistration, and notification read.
 */
namespace MiteRia.DataTypes
{
    public enum IOCTL_ACA_PARAMETER : uint
    {
        PARAM_ACA_ENABLE_FLAG = 0,
        PARAM_ACA_MODULE_CONFIGURATION = 1,
        PARAM_ACA_REGISTER_EVENT_HANDLE = 2,
        PARAM_ACA_UNREGISTER_EVENT_HANDLE = 3,
        PARAM_ACA_NOTIFICATION_READ = 4
    }
}
