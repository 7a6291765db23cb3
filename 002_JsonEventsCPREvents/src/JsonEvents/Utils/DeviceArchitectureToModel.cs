/*
 * Turns Apple hardware identifier strings such as "iPhone12,1" into readable model names through
 * one lookup table, and returns an empty string for anything it does not know. The table covers
 * simulators, iPhones, iPods and iPads. Every key is a literal, so a new device needs one more
 * arm.
 */
namespace JsonEvents.Utils
{
    /// <summary>
    /// Holds no state; each call depends only on its argument.
    /// </summary>
    public static class DeviceArchitectureToModel
    {
        /// <summary>
        /// Keys are model identifiers plus two simulator architectures, "i386" and "x86_64", and
        /// both of those return "iPhone Simulator". Matching is ordinal and case-sensitive:
        /// "iPhone12,1" gives "iPhone 11", while "iphone12,1", or "iPhone12,1 " with a trailing
        /// space, falls through to the discard arm and returns "". A null argument matches no
        /// constant and also returns "", so the result is never null.
        /// </summary>
        public static string Convert(string architecture)
        {
            // Each arm is a constant pattern, so the order of the keyed arms does not change the
            // result. The compiler rejects a second arm with the same key, and it rejects any arm
            // placed after the discard. Several keys share a name: "iPhone9,1" and "iPhone9,3"
            // both return "iPhone 7", and "iPad6,11" and "iPad6,12" both return "iPad(2017)". So a
            // result cannot be mapped back to a single identifier. Names come back exactly as
            // written, inner spacing included, for example "iPhone 5(GSM   CDMA)".
            return architecture switch
            {
                "i386" => "iPhone Simulator",
                "x86_64" => "iPhone Simulator",


                //Iphones
                "iPhone1,1" => "iPhone",
                "iPhone1,2" => "iPhone 3G",
                "iPhone2,1" => "iPhone 3GS",
                "iPhone3,1" => "iPhone 4",
                "iPhone3,2" => "iPhone 4 GSM Rev A",
                "iPhone3,3" => "iPhone 4 CDMA",
                "iPhone4,1" => "iPhone 4S",
                "iPhone5,1" => "iPhone 5(GSM)",
                "iPhone5,2" => "iPhone 5(GSM   CDMA)",
                "iPhone5,3" => "iPhone 5C(GSM)",
                "iPhone5,4" => "iPhone 5C(Global)",
                "iPhone6,1" => "iPhone 5S(GSM)",
                "iPhone6,2" => "iPhone 5S(Global)",
                "iPhone7,1" => "iPhone 6 Plus",
                "iPhone7,2" => "iPhone 6",
                "iPhone8,1" => "iPhone 6s",
                "iPhone8,2" => "iPhone 6s Plus",
                "iPhone8,4" => "iPhone SE(GSM)",
                "iPhone9,1" => "iPhone 7",
                "iPhone9,2" => "iPhone 7 Plus",
                "iPhone9,3" => "iPhone 7",
                "iPhone9,4" => "iPhone 7 Plus",
                "iPhone10,1" => "iPhone 8",
                "iPhone10,2" => "iPhone 8 Plus",
                "iPhone10,3" => "iPhone X Global",
                "iPhone10,4" => "iPhone 8",
                "iPhone10,5" => "iPhone 8 Plus",
                "iPhone10,6" => "iPhone X GSM",
                "iPhone11,2" => "iPhone XS",
                "iPhone11,4" => "iPhone XS Max",
                "iPhone11,6" => "iPhone XS Max Global",
                "iPhone11,8" => "iPhone XR",
                "iPhone12,1" => "iPhone 11",
                "iPhone12,3" => "iPhone 11 Pro",
                "iPhone12,5" => "iPhone 11 Pro Max",
                "iPhone12,8" => "iPhone SE 2nd Gen",


                //ipods
                "iPod1,1" => "1st Gen iPod",
                "iPod2,1" => "2nd Gen iPod",
                "iPod3,1" => "3rd Gen iPod",
                "iPod4,1" => "4th Gen iPod",
                "iPod5,1" => "5th Gen iPod",
                "iPod7,1" => "6th Gen iPod",
                "iPod9,1" => "7th Gen iPod",


                //ipads
                "iPad1,1" => "iPad",
                "iPad1,2" => "iPad 3G",
                "iPad2,1" => "2nd Gen iPad",
                "iPad2,2" => "2nd Gen iPad GSM",
                "iPad2,3" => "2nd Gen iPad CDMA",
                "iPad2,4" => "2nd Gen iPad New Revision",
                "iPad3,1" => "3rd Gen iPad",
                "iPad3,2" => "3rd Gen iPad CDMA",
                "iPad3,3" => "3rd Gen iPad GSM",
                "iPad2,5" => "iPad mini",
                "iPad2,6" => "iPad mini GSM LTE",
                "iPad2,7" => "iPad mini CDMA LTE",
                "iPad3,4" => "4th Gen iPad",
                "iPad3,5" => "4th Gen iPad GSM LTE",
                "iPad3,6" => "4th Gen iPad CDMA LTE",
                "iPad4,1" => "iPad Air(WiFi)",
                "iPad4,2" => "iPad Air(GSM CDMA)",
                "iPad4,3" => "1st Gen iPad Air(China)",
                "iPad4,4" => "iPad mini Retina(WiFi)",
                "iPad4,5" => "iPad mini Retina(GSM CDMA)",
                "iPad4,6" => "iPad mini Retina(China)",
                "iPad4,7" => "iPad mini 3(WiFi)",
                "iPad4,8" => "iPad mini 3(GSM   CDMA)",
                "iPad4,9" => "iPad Mini 3(China)",
                "iPad5,1" => "iPad mini 4(WiFi)",
                "iPad5,2" => "4th Gen iPad mini(WiFi Cellular)",
                "iPad5,3" => "iPad Air 2(WiFi)",
                "iPad5,4" => "iPad Air 2(Cellular)",
                "iPad6,3" => "iPad Pro(9.7 inch,WiFi)",
                "iPad6,4" => "iPad Pro(9.7 inch,WiFi   LTE)",
                "iPad6,7" => "iPad Pro(12.9 inch,WiFi)",
                "iPad6,8" => "iPad Pro(12.9 inch,WiFi   LTE)",
                "iPad6,11" => "iPad(2017)",
                "iPad6,12" => "iPad(2017)",
                "iPad7,1" => "iPad Pro 2nd Gen(WiFi)",
                "iPad7,2" => "iPad Pro 2nd Gen(WiFi Cellular)",
                "iPad7,3" => "iPad Pro 10.5 - inch",
                "iPad7,4" => "iPad Pro 10.5 - inch",
                "iPad7,5" => "iPad 6th Gen(WiFi)",
                "iPad7,6" => "iPad 6th Gen(WiFi Cellular)",
                "iPad7,11" => "iPad 7th Gen 10.2 - inch(WiFi)",
                "iPad7,12" => "iPad 7th Gen 10.2 - inch(WiFi   Cellular)",
                "iPad8,1" => "iPad Pro 11 inch(WiFi)",
                "iPad8,2" => "iPad Pro 11 inch(1TB,WiFi)",
                "iPad8,3" => "iPad Pro 11 inch(WiFi   Cellular)",
                "iPad8,4" => "iPad Pro 11 inch(1TB,WiFi   Cellular)",
                "iPad8,5" => "iPad Pro 12.9 inch 3rd Gen(WiFi)",
                "iPad8,6" => "iPad Pro 12.9 inch 3rd Gen(1TB,WiFi)",
                "iPad8,7" => "iPad Pro 12.9 inch 3rd Gen(WiFi Cellular)",
                "iPad8,8" => "iPad Pro 12.9 inch 3rd Gen(1TB,WiFi   Cellular)",
                "iPad8,9" => "iPad Pro 11 inch 2nd Gen(WiFi)",
                "iPad8,10" => "iPad Pro 11 inch 2nd Gen(WiFi,Cellular)",
                "iPad8,11" => "iPad Pro 12.9 inch 4th Gen(WiFi)",
                "iPad8,12" => "iPad Pro 12.9 inch 4th Gen(WiFi Cellular)",
                "iPad11,1" => "iPad mini 5th Gen(WiFi)",
                "iPad11,2" => "iPad mini 5th Gen",
                "iPad11,3" => "iPad Air 3rd Gen(WiFi)",
                "iPad11,4" => "iPad Air 3rd Gen",
                _ => "",
            };
        }
    }
}
