namespace BackendLib.Models
{
    /// <summary>
    /// The firmware service's answer for one product: where its newest image downloads from, its
    /// version and the packet size the image is sent to the device in.
    /// </summary>
    public class FirmwareInfoModel
    {
        public string SasUrl { get; set; }
        public string CurrentVersion { get; set; }
        public int PacketSize { get; set; }
    }
}
