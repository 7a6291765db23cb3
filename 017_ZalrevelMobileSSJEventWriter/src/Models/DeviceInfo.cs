namespace Zalrevel.Mobile.SSJEventWriter.SSJFileGenerator.Models.DeviceInfo
{
    /// <summary>
    /// Both values are strings and null when not set.
    /// </summary>
    public class ManikinInfo
    {
        public string ManikinType { get; set; }
        public string SerialNumber { get; set; }
    }
}
