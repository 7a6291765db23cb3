namespace Zalrevel.Usb.Constants.Enums
{
    /// <summary>
    /// Members are numbered from 0 by position, so inserting one shifts every later value.
    /// </summary>
    public enum ZalrevelDeviceType
    {
        /// <summary>
        /// Unknown is 0, the default of an unset field.
        /// </summary>
        Unknown,
        AEDU1000Simulator,
        AEDU1000Trainer,
        AdvancedSkillTrainer,
        AedCoolBox,
        AlsSimulator,
        BpTrainer,
        CanCpuModule,
        CanP77,
        CanSimBaby,
        CanSimNewB,
        EcgTrainer,
        LegacyInfant,
        LittleAnne,
        LittleAnneMk2,
        LittleAnneQcpr,
        LittleAnneQcprPlugin,
        LittleBaby,
        LittleBabyMk2,
        LittleJunior,
        LittleJuniorFirmwareV4,
        LittleJuniorMk2,
        MegaCodeKellyAdultFemale,
        MegaCodeKellyAdultMale,
        MegaCodeKellyBasic,
        MegaCodeKellyChild,
        MegaCodeKellyInfant,
        PrematureAnne,
        ResusciAnneAED,
        ResusciAnneAdvancedSkillTrainer,
        ResusciAnneMk2,
        ResusciAnneOne,
        ResusciAnnePlus,
        ResusciAnnePlusCprD,
        ResusciAnneQcpr,
        ResusciAnneQcprCarbon,
        ResusciAnneSimulator,
        ResusciAnneSkillReporter,
        ResusciBaby,
        ResusciBabyMk1,
        ResusciBabyMk2,
        ResusciBabyQcpr,
        ResusciJunior,
        ResusciJuniorQcprPlugin,
        SimJuniorBLE,
        SimMan3G,
        SimManALS,
        SimNewBAdvanced,
        SimNewBTetherless,
        SimPad,
        SimPadLinkBox,
        SimulatedDfibPads,
        SimulatedInstrumentHub,
        SimulatedStethoscope,
        SimulatorJunior,
        SimulatorMom,
        SoundsTrainer,
    }

    /// <summary>
    /// One byte, numbered 0 to 4 by position; reordering changes the byte each name maps to.
    /// </summary>
    public enum ManikinType : byte
    {
        AdultManikin,
        InfantManikin,
        CprMeter,
        TrainingVersionOfCprMeter,
        MRxCprSensor,
    }

    /// <summary>
    /// Ordered Unknown, Empty, Bad, Good, Full, so a numeric comparison ranks the level with
    /// Unknown lowest.
    /// </summary>
    public enum BatteryLevel
    {
        Unknown,
        Empty,
        Bad,
        Good,
        Full,
    }

    /// <summary>
    /// None is 0, the default value.
    /// </summary>
    public enum BatteryStatus : byte
    {
        None,
    }

    /// <summary>
    /// None is 0, the default value.
    /// </summary>
    public enum AedType : byte
    {
        None,
    }

    // Values come from the device as numbers; no caller names one.
    public enum ManikinVariant : byte { }
    public enum Sound : byte { }
}
