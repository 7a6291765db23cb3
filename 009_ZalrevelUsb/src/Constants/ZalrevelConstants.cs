/*
 * Holds fixed vendor and product identifier values and two byte-keyed lookup tables that map a
 * one-byte code to a ZalrevelDeviceType. The two tables reuse key values with different meanings:
 * 0x30 is SimulatedInstrumentHub in the product-ID map but ResusciJuniorQcprPlugin in the variant
 * map. A lookup is therefore only meaningful in the table that matches where the byte came from.
 */
using System.Collections.Generic;
using Zalrevel.Usb.Constants.Enums;

namespace Zalrevel.Usb.Constants
{
    public static class ZalrevelConstants
    {
        /// <summary>
        /// These are uint so they compare directly with the uint VendorId and ProductId properties
        /// of IDevice; the trailing comments give each value in decimal.
        /// </summary>
        public const uint ZalrevelVendorId = 0x1A3Au;                 //decimal =   6714
        public const uint STMicroElectronicsVendorId = 0x0483u;      //decimal =   1155
        public const uint STMicroElectronicsProductId = 0x5740u;     //decimal =  22336

        /// <summary>
        /// Built with index initializers, which assign through the indexer, so a repeated key would
        /// overwrite the earlier entry instead of throwing. A code that isn't listed makes the
        /// indexer throw KeyNotFoundException, while TryGetValue returns false.
        /// </summary>
        public static readonly Dictionary<byte, ZalrevelDeviceType> ZalrevelUsbProductIdMap = new()
        {
            [0x07] = ZalrevelDeviceType.ResusciJunior,
            [0x08] = ZalrevelDeviceType.ResusciAnneMk2,
            [0x09] = ZalrevelDeviceType.ResusciBabyMk2,
            [0x0C] = ZalrevelDeviceType.SimPad,
            [0x0D] = ZalrevelDeviceType.SimPadLinkBox,
            [0x0E] = ZalrevelDeviceType.CanCpuModule,
            [0x30] = ZalrevelDeviceType.SimulatedInstrumentHub,
            [0x31] = ZalrevelDeviceType.SimulatedStethoscope,
            [0x32] = ZalrevelDeviceType.SimulatedDfibPads,
            [0x33] = ZalrevelDeviceType.AedCoolBox,
        };

        /// <summary>
        /// Several device types appear in both tables under different codes. For example,
        /// ResusciAnneMk2 is 0x08 in the product-ID map and 0x27 in this one, so a reverse lookup
        /// by type can match either table. Keys here are sparse and grouped, with gaps such as 0x0A
        /// to 0x13.
        /// </summary>
        public static readonly Dictionary<byte, ZalrevelDeviceType> ZalrevelUsbDeviceVariantMap = new()
        {
            [0x01] = ZalrevelDeviceType.AlsSimulator,
            [0x02] = ZalrevelDeviceType.MegaCodeKellyBasic,
            [0x03] = ZalrevelDeviceType.SoundsTrainer,
            [0x04] = ZalrevelDeviceType.MegaCodeKellyAdultMale,
            [0x05] = ZalrevelDeviceType.MegaCodeKellyAdultFemale,
            [0x06] = ZalrevelDeviceType.MegaCodeKellyChild,
            [0x07] = ZalrevelDeviceType.BpTrainer,
            [0x08] = ZalrevelDeviceType.MegaCodeKellyInfant,
            [0x09] = ZalrevelDeviceType.EcgTrainer,

            [0x14] = ZalrevelDeviceType.ResusciAnneSimulator,
            [0x15] = ZalrevelDeviceType.SimulatorJunior,
            [0x16] = ZalrevelDeviceType.SimulatorMom,
            [0x17] = ZalrevelDeviceType.AdvancedSkillTrainer,

            [0x1E] = ZalrevelDeviceType.SimNewBTetherless,
            [0x1F] = ZalrevelDeviceType.SimNewBAdvanced,
            [0x20] = ZalrevelDeviceType.SimManALS,

            [0x26] = ZalrevelDeviceType.ResusciBabyMk2,
            [0x27] = ZalrevelDeviceType.ResusciAnneMk2,
            [0x28] = ZalrevelDeviceType.ResusciAnnePlus,
            [0x29] = ZalrevelDeviceType.ResusciBabyMk1,
            [0x2A] = ZalrevelDeviceType.ResusciAnnePlusCprD,
            [0x2B] = ZalrevelDeviceType.ResusciJunior,
            [0x2C] = ZalrevelDeviceType.LittleAnneQcprPlugin,
            [0x2D] = ZalrevelDeviceType.ResusciAnneAdvancedSkillTrainer,
            [0x2E] = ZalrevelDeviceType.LegacyInfant,

            [0x30] = ZalrevelDeviceType.ResusciJuniorQcprPlugin,
            [0x31] = ZalrevelDeviceType.LittleBabyMk2,
            [0x32] = ZalrevelDeviceType.PrematureAnne,
            [0x33] = ZalrevelDeviceType.LittleAnneMk2,
            [0x34] = ZalrevelDeviceType.LittleJuniorMk2,
            
            [0x64] = ZalrevelDeviceType.CanSimBaby,
            [0x65] = ZalrevelDeviceType.CanSimNewB,

            [0x96] = ZalrevelDeviceType.CanP77,

            [0xC8] = ZalrevelDeviceType.SimMan3G,
        };
    }
}
