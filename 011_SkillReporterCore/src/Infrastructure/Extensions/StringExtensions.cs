/*
 * String helpers for checking email input, deriving the neighbouring device address and stripping
 * emoji-range characters. The email check layers a whitespace test, two regex patterns and a
 * MailAddress parse, and turns a FormatException into false.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;

using SkillReporter.Core.Constants;
using SkillReporter.Core.Models.Devices;

namespace SkillReporter.Core.Infrastructure.Extensions
{
    public static class StringExtensions
    {
        public static bool ValidateEmail(this string email)
        {
            try
            {
                // The AsciiPattern test passes only when the pattern yields at least as many
                // matches as the string has characters; fewer matches rejects the address.
                if (string.IsNullOrWhiteSpace(email) || string.IsNullOrEmpty(email)
                                                     || !ValidationConstants.EmailPattern.IsMatch(email)
                                                     || ValidationConstants.AsciiPattern.Matches(email).Count < email.Length)
                {
                    return false;
                }

                // The parse result is discarded; only whether MailAddress throws FormatException
                // matters.
                _= new System.Net.Mail.MailAddress(email);
                return true;
            }
            catch (FormatException)
            {
                return false;
            }
        }

        public static string GetDecrementedDeviceId(this ZalrevelDevice device)
        {
            // The null check covers BleDevice, while the address below is read from device.Id.
            if (device?.BleDevice == null) return null;
            
            // Takes the last colon-separated hex pair, subtracts one and splices it back at its
            // last occurrence; e.g. AA:BB:CC:DD:EE:10 becomes AA:BB:CC:DD:EE:0F, and 00 wraps to
            // FF since byte arithmetic is unchecked by default.
            var lastAddressPart = device.Id.Split(':').LastOrDefault();
            var decrementedAddressPart = Convert.ToByte(lastAddressPart, 16);
            decrementedAddressPart--;
            var prevDeviceAddress = BitConverter.ToString(new[] { decrementedAddressPart });
            return device.Id.Remove(device.Id.LastIndexOf(lastAddressPart,StringComparison.Ordinal), lastAddressPart.Length) + prevDeviceAddress;
        }

        public static string RemoveEmojis(this string txt)
        {
            var result = string.Empty;
            if (!string.IsNullOrEmpty(txt))
            {
                // Removes dingbats, the private use area, surrogate-pair emoji blocks and the
                // U+2011 to U+26FF range, which also covers punctuation, arrows and symbols; null
                // or empty input returns an empty string.
                result = Regex.Replace(txt, @"([\u2700-\u27BF]|[\uE000-\uF8FF]|\uD83C[\uDC00-\uDFFF]|\uD83D[\uDC00-\uDFFF]|[\u2011-\u26FF]|\uD83E[\uDD10-\uDDFF])", string.Empty, RegexOptions.Singleline);
            }

            return result;
        }
    }
}
