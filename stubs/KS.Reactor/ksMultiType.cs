// Stand-in replacement for the KS.Reactor networking library's multi-type value, written from its callers in src/.
// Array values keep their raw bytes in Data: fixed-size elements little-endian, bools packed 8 to a byte.
// A null uint[] has ArrayLength -1, an empty one ArrayLength 0; neither needs Data.
using System;
using System.Buffers.Binary;

namespace KS.Reactor
{
    public class ksMultiType
    {
        public enum Types : byte
        {
            INT, INT_ARRAY, FLOAT, FLOAT_ARRAY, STRING, STRING_ARRAY, BOOL, BOOL_ARRAY,
            UINT, UINT_ARRAY, BYTE, BYTE_ARRAY, LONG, LONG_ARRAY
        }

        public Types Type { get; set; }
        public int Int { get; set; }
        public float Float { get; set; }
        public string String { get; set; }
        public bool Bool { get; set; }
        public uint UInt { get; set; }
        public byte Byte { get; set; }
        public long Long { get; set; }
        public byte[] Data { get; set; }
        public int ArrayLength { get; set; }

        public ksMultiType() { }

        public ksMultiType(int value)
        {
            Type = Types.INT;
            Int = value;
        }

        public ksMultiType(uint[] values)
        {
            Type = Types.UINT_ARRAY;
            ArrayLength = values == null ? -1 : values.Length;
            if (values == null) return;
            Data = new byte[values.Length * sizeof(uint)];
            for (int i = 0; i < values.Length; i++)
            {
                BinaryPrimitives.WriteUInt32LittleEndian(Data.AsSpan(i * sizeof(uint)), values[i]);
            }
        }

        public static implicit operator ksMultiType(uint[] values)
        {
            return new ksMultiType(values);
        }

        public static implicit operator uint[](ksMultiType value)
        {
            if (value == null || value.Type != Types.UINT_ARRAY || value.ArrayLength < 0) return null;
            uint[] values = new uint[value.ArrayLength];
            for (int i = 0; i < values.Length; i++)
            {
                values[i] = BinaryPrimitives.ReadUInt32LittleEndian(value.Data.AsSpan(i * sizeof(uint)));
            }
            return values;
        }
    }
}
