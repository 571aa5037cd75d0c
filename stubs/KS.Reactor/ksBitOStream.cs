// Stand-in replacement for the KS.Reactor networking library's bit writer, written from its callers in src/.
// Bits go into the caller's list least significant first; after every call the list holds all bits written,
// the last byte holding any partial bits. Encoded values are 4-bit groups, each followed by a "more" bit.
using System.Collections.Generic;
using System.Text;

namespace KS.Reactor
{
    public class ksBitOStream
    {
        private List<byte> m_data;
        private int m_bitPosition;

        public ksBitOStream(List<byte> data)
        {
            m_data = data;
            m_bitPosition = data.Count * 8;
        }

        public int GetBitPosition()
        {
            return m_bitPosition;
        }

        public void WriteBits(uint value, int bits)
        {
            for (int i = 0; i < bits; i++)
            {
                int bit = m_bitPosition & 7;
                if (bit == 0) m_data.Add(0);
                if (((value >> i) & 1) != 0) m_data[m_data.Count - 1] |= (byte)(1 << bit);
                m_bitPosition++;
            }
        }

        public void Align()
        {
            m_bitPosition = m_data.Count * 8;
        }

        public void WriteEncodedValue(uint value)
        {
            do
            {
                WriteBits(value & 0xF, 4);
                value >>= 4;
                WriteBits(value != 0 ? 1u : 0u, 1);
            }
            while (value != 0);
        }

        // Null is written as 0, any other string as its UTF-8 length plus one, then its bytes.
        public void WriteEncodedValue(string value)
        {
            WriteBytes(value == null ? null : Encoding.UTF8.GetBytes(value));
        }

        // Null is written as a single 0 bit, so it reads back as null.
        public void WriteMultiType(ksMultiType value)
        {
            WriteBits(value == null ? 0u : 1u, 1);
            if (value == null) return;
            WriteBits((uint)value.Type, 8);
            switch (value.Type)
            {
                case ksMultiType.Types.INT: WriteBits((uint)value.Int, 32); break;
                case ksMultiType.Types.FLOAT: WriteBits(System.BitConverter.SingleToUInt32Bits(value.Float), 32); break;
                case ksMultiType.Types.STRING: WriteEncodedValue(value.String); break;
                case ksMultiType.Types.BOOL: WriteBits(value.Bool ? 1u : 0u, 1); break;
                case ksMultiType.Types.UINT: WriteBits(value.UInt, 32); break;
                case ksMultiType.Types.BYTE: WriteBits(value.Byte, 8); break;
                case ksMultiType.Types.LONG:
                    WriteBits((uint)value.Long, 32);
                    WriteBits((uint)(value.Long >> 32), 32);
                    break;
                default:
                    // Arrays: the length zigzag-encoded, so -1 (a null array) stays small, then the raw bytes.
                    WriteEncodedValue((uint)((value.ArrayLength << 1) ^ (value.ArrayLength >> 31)));
                    WriteBytes(value.Data);
                    break;
            }
        }

        private void WriteBytes(byte[] bytes)
        {
            WriteEncodedValue(bytes == null ? 0u : (uint)bytes.Length + 1);
            if (bytes == null) return;
            foreach (byte b in bytes) WriteBits(b, 8);
        }
    }
}
