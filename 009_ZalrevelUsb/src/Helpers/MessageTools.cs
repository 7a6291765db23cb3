/*
 * Static wrappers for the framing helpers. CRC-16 is computed through the Crc16 HashAlgorithm
 * subclass, and COBS encoding and decoding use a new encoder or decoder instance on each call.
 */
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using Zalrevel.Helpers;

namespace Zalrevel.Usb.Helpers
{
    public static class MessageTools
    {
        public static byte[] GetCrc16(byte[] arr)
        {
            var crc = new Crc16();
            var hash = crc.ComputeHash(arr);

            return hash.ToArray();
        }

        public static byte[] CobsEncode(byte[] message)
        {
            var cobsEncoder = new CobsEncoder();

            return cobsEncoder.Encode(ref message);
        }

        public static byte[] CobsDecode(byte[] rawArray)
        {
            var cobsDecoder = new CobsDecoder();

            var decoded = new List<byte>();
            foreach (var rawByte in rawArray)
            {
                // The byte is copied because a foreach iteration variable can't be passed by ref.
                // Every non-null, non-empty chunk the decoder releases is appended, so several
                // frames in rawArray come back joined in one array.
                var b = rawByte;
                var nextDecodedBytes = cobsDecoder.NextByte(ref b);
                if (nextDecodedBytes == null)
                {
                    continue;
                }

                if (nextDecodedBytes.Any())
                {
                    decoded.AddRange(nextDecodedBytes);
                }
            }

            return decoded.ToArray();
        }
    }
}
