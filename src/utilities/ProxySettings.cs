/*
 * Chooses how network traffic is routed: through the system proxy, directly, or through a custom
 * proxy.
 */
namespace appupdatercommon.utilities
{
    public enum ProxySettings
    {
        SystemProxy,
        DirectConnection,
        CustomProxy
    }
}
