/*
 * Client proxy API modes. Unknown and Api2AndWovBufferSupported share their values with
 * Inconclusive and Vesion2xMode, so they cannot be told apart.
 */
namespace MiteRia.Proxy.ApiVersionSelection
{
    public enum ClientProxyApiState
    {
        Inconclusive,
        LegacyApiMode,
        Vesion2xMode,
        Unknown = Inconclusive,
        Api2AndWovBufferSupported = Vesion2xMode
    }
}
