using System;

namespace SkillReporter.Core.Models.Devices.Manikins
{
	public partial class ManikinSettingData
	{
		/// <summary>
		/// Two settings are equal only when all eleven values match. A value added to this check
		/// must also go into GetHashCode, or equal objects could land in different hash buckets.
		/// </summary>
		public bool Equals(ManikinSettingData other)
		{
			if (other is null) return false;
			if (ReferenceEquals(this, other)) return true;

			return CompressionDepthFrom == other.CompressionDepthFrom
				&& CompressionDepthTo == other.CompressionDepthTo
				&& VentilationVolumeFrom == other.VentilationVolumeFrom
				&& VentilationVolumeTo == other.VentilationVolumeTo
				&& LowerCompressionRate == other.LowerCompressionRate
				&& UpperCompressionRate == other.UpperCompressionRate
				&& LowerVentilationRate == other.LowerVentilationRate
				&& UpperVentilationRate == other.UpperVentilationRate
				&& HasTooDeepCompressionsTurnOn == other.HasTooDeepCompressionsTurnOn
				&& HasPreVentilation == other.HasPreVentilation
				&& Cpr == other.Cpr;
		}

		/// <summary>
		/// Any argument that is not a ManikinSettingData becomes null here and so compares unequal.
		/// </summary>
		public override bool Equals(object obj) => Equals(obj as ManikinSettingData);

		public override int GetHashCode()
		{
			var hash = new HashCode();
			hash.Add(CompressionDepthFrom);
			hash.Add(CompressionDepthTo);
			hash.Add(VentilationVolumeFrom);
			hash.Add(VentilationVolumeTo);
			hash.Add(LowerCompressionRate);
			hash.Add(UpperCompressionRate);
			hash.Add(LowerVentilationRate);
			hash.Add(UpperVentilationRate);
			hash.Add(HasTooDeepCompressionsTurnOn);
			hash.Add(HasPreVentilation);
			hash.Add(Cpr);
			return hash.ToHashCode();
		}
	}
}
