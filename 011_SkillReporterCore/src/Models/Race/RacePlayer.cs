/*
 * Represents one racer: the constructor fixes Index and Manikin, while Score, WinningPlace and
 * SessionData are assigned afterwards.
 */
using SkillReporter.Core.Models.Devices.Manikins;
using SkillReporter.Core.Models.Training;

namespace SkillReporter.Core.Models.Race;

public class RacePlayer
{
    public uint Index { get; }

    public double Score { get; set; }

    /// <summary>
    /// Stays 0 until a place is assigned.
    /// </summary>
    public uint WinningPlace { get; set; }

    public ManikinDevice Manikin { get; }

    public TraningSessionDataModel SessionData { get; set; }

    public RacePlayer(ManikinDevice manikin, uint index)
    {
        Manikin = manikin;
        Index = index;
    }
}
