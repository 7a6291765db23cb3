/*
 * Mutable data holder that satisfies the SSJ file generator's manikin info contract, filled in by
 * callers with counts, battery level and firmware details.
 */
using System.Collections.Generic;
using Zalrevel.Mobile.SSJEventWriter.SSJFileGenerator.ModelAbstractions.DeviceInfo;
using Zalrevel.Mobile.SSJEventWriter.SSJFileGenerator.ModelAbstractions.LifeTimeData;
using Zalrevel.Mobile.SSJEventWriter.SSJFileGenerator.Models.LifeTime;

namespace SkillReporter.Core.Models.Devices.Manikins
{
	public class ManikinDeviceInfo : IManikinInfo
	{
		public string ManikinType { get; set; }
		public string SerialNumber { get; set; }
		public uint TotalComperssions { get; set; }
		public uint TotalVentilations { get; set; }
		public double BatteryLevel { get; set; }
		public byte WarningFeedbackTimeoutInSeconds { get; set; }
		/// <summary>
		/// Lifetime data and the firmware list start out non-null, so consumers can read them or
		/// add entries without null checks.
		/// </summary>
		public ILifetimeData LifetimeData { get; set; } = new LifeTimeData();
		public List<IHardwareCanInfo> FirmwareVersion { get; set; } = new List<IHardwareCanInfo>();
	}
}
