/*
 * Converts atom sites to and from a flat byte blob of fixed 8-byte records, one per atom, and
 * back. Pack writes each record as the atomic number, then X, Y and Z as little-endian 16-bit
 * keys, then one occupancy byte. Unpack reads the same layout and divides each key by its scale.
 * The round trip loses precision: a coordinate comes back to within 1/65536, and an occupancy to
 * within 1/255.
 */
using System.Collections.Generic;

namespace Brivirel.Models.COD
{
    /// <summary>
    /// The 8-byte per-atom blob: element, three fractional coordinates
    /// at 1/65536 (16-bit), occupancy 0..1 at 1/255.
    /// </summary>
    public static class CodAtomPacking
    {
        public const int CoordScale = 65536; // 16 bit
        public const int OccScale = 255;     // 8 bit
        public const int BytesPerAtom = 8;   // element + 3 * uint16 + occ

        /// <summary>Packs atoms to blob bytes. Null/empty in, null out.</summary>
        public static byte[] Pack(IReadOnlyList<CodAtom> atoms)
        {
            if (atoms == null || atoms.Count == 0)
                return null;
            // The blob length is always an exact multiple of BytesPerAtom, so Unpack recovers the
            // same atom count.
            byte[] blob = new byte[atoms.Count * BytesPerAtom];
            int p = 0;
            foreach (CodAtom a in atoms)
            {
                ushort kx = ToCoordKey(a.X);
                ushort ky = ToCoordKey(a.Y);
                ushort kz = ToCoordKey(a.Z);
                blob[p++] = a.AtomicNumber;
                // The low byte is written first, so Unpack rebuilds the key as b1 | (b2 << 8).
                blob[p++] = (byte)(kx & 0xFF);
                blob[p++] = (byte)(kx >> 8);
                blob[p++] = (byte)(ky & 0xFF);
                blob[p++] = (byte)(ky >> 8);
                blob[p++] = (byte)(kz & 0xFF);
                blob[p++] = (byte)(kz >> 8);
                blob[p++] = ToOccByte(a.Occupation);
            }
            return blob;
        }

        /// <summary>
        /// Unpacks a blob to atoms. Truncated (less than one atom) or
        /// null blobs return an empty sequence rather than throwing.
        /// </summary>
        public static IReadOnlyList<CodAtom> Unpack(byte[] blob)
        {
            if (blob == null || blob.Length < BytesPerAtom)
                return System.Array.Empty<CodAtom>();
            // Integer division drops a trailing partial record; a 20-byte blob yields 2 atoms.
            int n = blob.Length / BytesPerAtom;
            var list = new List<CodAtom>(n);
            int p = 0;
            for (int i = 0; i < n; i++)
            {
                byte z = blob[p];
                ushort kx = (ushort)(blob[p + 1] | (blob[p + 2] << 8));
                ushort ky = (ushort)(blob[p + 3] | (blob[p + 4] << 8));
                ushort kz = (ushort)(blob[p + 5] | (blob[p + 6] << 8));
                byte oc = blob[p + 7];
                p += BytesPerAtom;
                list.Add(new CodAtom(
                    z,
                    kx / (float)CoordScale,
                    ky / (float)CoordScale,
                    kz / (float)CoordScale,
                    (float)(oc / (double)OccScale)));
            }
            return list;
        }

        private static ushort ToCoordKey(double frac)
        {
            if (double.IsNaN(frac) || double.IsInfinity(frac))
                return 0;
            // Wraps into [0, 1) by periodicity: -0.25 becomes 0.75, key 49152; 1.25 becomes 0.25,
            // key 16384.
            frac -= System.Math.Floor(frac);
            long v = (long)System.Math.Round(frac * CoordScale);
            if (v < 0)
                v = 0;
            // A value just under 1.0 can round to 65536, which is equivalent to 0.0 in fractional
            // space.
            if (v >= CoordScale)
                v = 0;
            return (ushort)v;
        }

        private static byte ToOccByte(double occ)
        {
            if (double.IsNaN(occ) || occ <= 0)
                return 0;
            // Math.Round uses banker's rounding, so 0.5 * 255 = 127.5 becomes 128 and decodes to
            // about 0.502.
            long v = (long)System.Math.Round(occ * OccScale);
            if (v < 0)
                v = 0;
            if (v > OccScale)
                v = OccScale;
            return (byte)v;
        }
    }
}
