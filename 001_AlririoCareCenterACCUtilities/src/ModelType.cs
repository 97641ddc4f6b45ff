namespace Alririo.CareCenter.Plugin.ACCPlugin
{
    /// <summary>
    /// The product line a machine belongs to: consumer (Care Center) or commercial (Control Center).
    /// </summary>
    public enum ModelType
    {
        ModelTypeConsumer,
        ModelTypeCommercial
    }
}
