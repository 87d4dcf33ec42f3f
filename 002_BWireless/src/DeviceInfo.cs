/*
 * Holds a device's Name, PID, VID and SN, and a new instance starts with empty strings and zeros.
 */
namespace BWireless
{
    public class DeviceInfo
    {
        public string Name { get; set; }
        public int PID { get; set; }
        public int VID { get; set; }
        public string SN { get; set; }

        public DeviceInfo()
        {
            Name = string.Empty;
            PID = 0;
            VID = 0;
            SN = string.Empty;
        }
    }
}
