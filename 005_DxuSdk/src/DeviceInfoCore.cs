namespace DXUBase.Model
{
    /// <summary>
    /// The device details the host shares with plug-ins through DxuHelper.DevInfo.
    /// </summary>
    public class DeviceInfoCore
    {
        public string Model { get; set; }
        public string OperatingSystem { get; set; }
        public string Firmware { get; set; }
    }
}
