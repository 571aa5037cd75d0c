// Stand-in replacement for the KS.Reactor networking library's bit reader, written from its callers in src/.
// Reads back what ksBitOStream writes; reading past the end throws an EndOfStreamException.
using System.IO;
using System.Text;

namespace KS.Reactor
{
    public class ksBitIStream
    {
        private byte[] m_data;
        private long m_bitPosition;

        public ksBitIStream(byte[] data)
        {
            m_data = data;
        }

        public uint ReadBits(int bits)
        {
            if (m_bitPosition + bits > (long)m_data.Length * 8)
            {
                throw new EndOfStreamException("Read of " + bits + " bits past the end of the data");
            }
            uint value = 0;
            for (int i = 0; i < bits; i++)
            {
                uint bit = (uint)(m_data[m_bitPosition >> 3] >> (int)(m_bitPosition & 7)) & 1;
                value |= bit << i;
                m_bitPosition++;
            }
            return value;
        }

        public uint ReadEncodedUInt()
        {
            uint value = 0;
            for (int shift = 0; shift < 32; shift += 4)
            {
                value |= ReadBits(4) << shift;
                if (ReadBits(1) == 0) return value;
            }
            throw new InvalidDataException("Encoded value longer than 32 bits");
        }

        public string ReadEncodedString()
        {
            byte[] bytes = ReadBytes();
            return bytes == null ? null : Encoding.UTF8.GetString(bytes);
        }

        public ksMultiType ReadMultiType()
        {
            if (ReadBits(1) == 0) return null;
            ksMultiType value = new ksMultiType();
            value.Type = (ksMultiType.Types)ReadBits(8);
            switch (value.Type)
            {
                case ksMultiType.Types.INT: value.Int = (int)ReadBits(32); break;
                case ksMultiType.Types.FLOAT: value.Float = System.BitConverter.UInt32BitsToSingle(ReadBits(32)); break;
                case ksMultiType.Types.STRING: value.String = ReadEncodedString(); break;
                case ksMultiType.Types.BOOL: value.Bool = ReadBits(1) == 1; break;
                case ksMultiType.Types.UINT: value.UInt = ReadBits(32); break;
                case ksMultiType.Types.BYTE: value.Byte = (byte)ReadBits(8); break;
                case ksMultiType.Types.LONG: value.Long = ReadBits(32) | (long)ReadBits(32) << 32; break;
                default:
                    uint length = ReadEncodedUInt();
                    value.ArrayLength = (int)(length >> 1) ^ -(int)(length & 1);
                    value.Data = ReadBytes();
                    break;
            }
            return value;
        }

        private byte[] ReadBytes()
        {
            uint length = ReadEncodedUInt();
            if (length == 0) return null;
            if ((length - 1) * 8L > m_data.Length * 8L - m_bitPosition)
            {
                throw new EndOfStreamException("Byte count " + (length - 1) + " runs past the end of the data");
            }
            byte[] bytes = new byte[length - 1];
            for (int i = 0; i < bytes.Length; i++) bytes[i] = (byte)ReadBits(8);
            return bytes;
        }
    }
}
