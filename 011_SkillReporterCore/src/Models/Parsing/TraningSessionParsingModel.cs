/*
 * Describes one row of a training-session CSV handled with CsvHelper. Name attributes bind
 * properties to the header text shown, including units and symbols, while properties without one,
 * such as Manikin or Duration, bind by their own name.
 */
using System;

using CsvHelper.Configuration.Attributes;

namespace SkillReporter.Core.Models.Parsing;

public class TraningSessionParsingModel
{
    public string Manikin { get; set; }

    public string Name { get; set; }

    public string Algorithm { get; set; }

    public string Guideline { get; set; }

    /// <summary>
    /// CsvHelper converts this cell from text to TimeSpan, so the cell must hold text in a form
    /// TimeSpan can parse.
    /// </summary>
    public TimeSpan Duration { get; set; }

    public DateTime Created { get; set; }

    /// <summary>
    /// The scores here are float, but VentilationScore further down is int.
    /// </summary>
    [Name("Total Score")]
    public float TotalScore { get; set; }

    [Name("Compression Score")]
    public float CompressionScore { get; set; }

    [Name("Number of Compressions")]
    public int NumberOfCompressions { get; set; }

    [Name("Compression/Decompression Ratio")]
    public double CompressionDecompressionRatio { get; set; }

    /// <summary>
    /// Integer columns such as this one take whole-number text; the ratio, the inspiratory time and
    /// the pause columns are double so they keep fractions.
    /// </summary>
    [Name("Average Depth(mm)")]
    public int AverageDepth { get; set; }

    [Name("Correct Compression Release (%)")]
    public int CompressionRelease { get; set; }

    [Name("Correct Compression Depth (%)")]
    public int CompressionDepth { get; set; }

    [Name("Average Compression Rate (comp/min)")]
    public int AverageCompressionRate { get; set; }

    [Name("Correct hand position (%)")]
    public int HandPosition { get; set; }

    [Name("Ventilation Score")]
    public int VentilationScore { get; set; }

    [Name("Number of Ventilations")]
    public int NumberOfVentilations { get; set; }

    [Name("Average Ventilation Volume (ml)")]
    public int AverageVentilationVolume { get; set; }

    [Name("Average Inspiratory Time (seconds)")]
    public double AverageInspiratoryTime { get; set; }

    [Name("Chest Compression Fraction (%)")]
    public int ChestCompressionFraction { get; set; }

    [Name("Total Pauses")]
    public double TotalPauses { get; set; }

    [Name("Average Pause (seconds)")]
    public double AveragePause { get; set; }

    [Name("Longest Pause (seconds)")]
    public double LongestPause { get; set; }
}
