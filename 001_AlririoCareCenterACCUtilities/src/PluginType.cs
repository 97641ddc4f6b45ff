namespace Alririo.CareCenter.Plugin.ACCPlugin
{
    /// <summary>
    /// The plugin that sends a usage event; it picks the analytics host.
    /// </summary>
    public enum PluginType
    {
        ACCHealthCheck,
        ACCPerformanceTuneUp,
        ACCUpdate,
        ACCSysinfo,
        ACCInit
    }
}
