// Stand-in for Mono.Android's Java.Util.UUID, backed by System.Guid (same text form).
using System;

namespace Java.Util
{
    public sealed class UUID
    {
        private const string BaseSuffix = "-0000-1000-8000-00805f9b34fb";

        public UUID(Guid guid) { Guid = guid; }

        internal Guid Guid { get; }

        /// <summary>A 16-bit Bluetooth SIG id on the Bluetooth base UUID.</summary>
        internal bool Is16Bit => ToString().StartsWith("0000") && ToString().EndsWith(BaseSuffix);

        public static UUID FromString(string uuid) => new UUID(Guid.Parse(uuid));

        public override bool Equals(object obj) => obj is UUID other && other.Guid == Guid;
        public override int GetHashCode() => Guid.GetHashCode();
        public override string ToString() => Guid.ToString("D");
    }
}
