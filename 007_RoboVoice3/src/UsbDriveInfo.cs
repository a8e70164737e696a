/*
 * Holds one USB drive's letter, volume label and sizes, and builds a display name from letter and
 * label.
 */
namespace RoboVoice3
{
    public class UsbDriveInfo
    {
        public string DriveLetter { get; set; }
        public string VolumeLabel { get; set; }
        public long TotalSize { get; set; }
        public long AvailableFreeSpace { get; set; }
        public string GetDriveName
        {
            // Letter E with label DATA gives "[E] DATA"; an empty or null label leaves "[E] " with
            // a trailing space.
            get{return "[" + DriveLetter + "] " + VolumeLabel;}
        }
    }
}
