/*
 * Holds a manikin's feedback thresholds as an equatable value: depth and volume ranges,
 * compression and ventilation rate bounds, two feedback flags and the CPR type.
 */
using System;
using Zalrevel.Ble.Devices.Cpr;
using SkillReporter.Core.Models.Enums;

namespace SkillReporter.Core.Models.Devices.Manikins
{
	public partial class ManikinSettingData : IEquatable<ManikinSettingData>
	{
		/// <summary>
		/// Ranges are stored exactly as given, and nothing checks that From is at most To or that
		/// Lower is at most Upper.
		/// </summary>
		public double CompressionDepthFrom { get; set; }
		public double CompressionDepthTo { get; set; }
		public double VentilationVolumeFrom { get; set; }
		public double VentilationVolumeTo { get; set; }
		public double LowerCompressionRate { get; set; }
		public double UpperCompressionRate { get; set; }
		public double LowerVentilationRate { get; set; }
		public double UpperVentilationRate { get; set; }
		/// <summary>
		/// Every setter is public, so an instance can change after construction.
		/// </summary>
		public bool HasTooDeepCompressionsTurnOn { get; set; }
		public bool HasPreVentilation { get; set; }
		public CprType Cpr { get; set; }

		/// <summary>
		/// Parameters follow property order. Because eight of them are doubles, swapping two
		/// arguments still compiles without warning.
		/// </summary>
		public ManikinSettingData(double compressionDepthFrom, double compressionDepthTo, double ventilationVolumeFrom, double ventilationVolumeTo, double lowerCompressionRate, double upperCompressionRate, double lowerVentilationRate, double upperVentilationRate, bool hasTooDeepCompressionsTurnOn, bool hasPreVentilation, CprType cpr)
		{
			CompressionDepthFrom = compressionDepthFrom;
			CompressionDepthTo = compressionDepthTo;
			VentilationVolumeFrom = ventilationVolumeFrom;
			VentilationVolumeTo = ventilationVolumeTo;
			LowerCompressionRate = lowerCompressionRate;
			UpperCompressionRate = upperCompressionRate;
			LowerVentilationRate = lowerVentilationRate;
			UpperVentilationRate = upperVentilationRate;
			HasTooDeepCompressionsTurnOn = hasTooDeepCompressionsTurnOn;
			HasPreVentilation = hasPreVentilation;
			Cpr = cpr;
		}
	}
}
