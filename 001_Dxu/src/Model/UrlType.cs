namespace Dxu.Model
{
    /// <summary>
    /// The channel a device is reached through. DeviceInfo prefers ADB, then USB, then WIFI, then RAPI.
    /// </summary>
    public enum UrlType
    {
        OFFLINE,
        ADB,
        USB,
        WIFI,
        RAPI
    }
}
