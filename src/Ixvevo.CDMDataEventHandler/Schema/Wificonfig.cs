namespace Ixvevo.CDMDataEventHandler.Schema
{
    /// <summary>
    /// The printer's Wi-Fi configuration in DeviceInfo. No field of it is filled yet.
    /// </summary>
    public class Wificonfig
    {
    }
}
