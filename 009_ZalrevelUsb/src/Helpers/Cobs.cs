using System.Collections.Generic;

namespace Zalrevel.Usb.Helpers
{
    /// <summary>Consistent Overhead Byte Stuffing: the encoded bytes hold no zero, so zero can delimit frames.</summary>
    public class CobsEncoder
    {
        public byte[] Encode(ref byte[] message)
        {
            var output = new List<byte> { 0 };
            var codeIndex = 0;
            byte code = 1;
            foreach (var b in message)
            {
                if (b != 0)
                {
                    output.Add(b);
                    code++;
                }
                if (b == 0 || code == 0xFF)
                {
                    output[codeIndex] = code;
                    codeIndex = output.Count;
                    output.Add(0);
                    code = 1;
                }
            }
            output[codeIndex] = code;
            return output.ToArray();
        }
    }

    /// <summary>
    /// Decodes one frame fed a byte at a time. A data byte comes back at once; the zero a block
    /// stands for comes back with the next block's code byte, so the frame's end adds none. A zero
    /// fed in ends the frame.
    /// </summary>
    public class CobsDecoder
    {
        private int _remaining;
        private bool _zeroPending;

        public byte[] NextByte(ref byte b)
        {
            if (b == 0)
            {
                _remaining = 0;
                _zeroPending = false;
                return null;
            }
            if (_remaining > 0)
            {
                _remaining--;
                return new[] { b };
            }
            var output = _zeroPending ? new byte[] { 0 } : null;
            _remaining = b - 1;
            _zeroPending = b != 0xFF;
            return output;
        }
    }
}
