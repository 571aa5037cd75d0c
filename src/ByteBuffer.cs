/*
 * Holds a byte array plus one cursor that both Write and Read advance, so a buffer is either
 * filled in sequence or consumed in chunks. Size, Progress and EndReached are all derived from the
 * array length and that cursor. Because Offset is publicly settable, a caller can rewind or skip
 * before the next Write or Read.
 */
using System;
using KS.Reactor;

namespace VALSANO.SceneFusion
{
    // Used to collect data which will be segmented and sent over the network.
    //
    internal class ByteBuffer
    {
        // Public
        //
        public byte[] Data
        {
            get { return m_data;}
            set { m_data = value;}
        }

        public int Offset
        {
            get { return m_offset;}
            set { m_offset = value;}
        }

        public int Size
        {
            get 
            {
                if(m_data != null)
                {
                    return m_data.Length;
                }
                return 0;
            }
        }

        public float Progress
        {
            get
            {
                if(Size != 0)
                {
                    // The cast makes this a float division: an offset of 250 in a 1000-byte array
                    // gives 0.25. Without the cast, every value below the end would come out as 0.
                    return (float)m_offset/Size;   
                }
                return 0;
            }
        }

        public bool EndReached
        {
            get
            {
                // A null array counts as finished. An offset past the length, which only a direct
                // Offset assignment can produce, also counts as finished.
                return m_data == null || m_offset >= m_data.Length;
            }     
        }

        // Data members
        //
        byte[] m_data;
        int m_offset;

        // Public Functions
        //
        public ByteBuffer(int size)
        {
            m_data = new byte[size];
            m_offset = 0;
        }

        /// <summary>
        /// Stores the caller's array reference itself. Bytes written here are therefore visible
        /// through the caller's reference, and the other way round.
        /// </summary>
        public ByteBuffer(byte[] data)
        {
            m_data = data;
            m_offset = 0;
        }

        public void Write(byte[] bytes)
        {
            int amount = bytes.Length;
            if(m_offset + amount > m_data.Length)
            {
                ksLog.Error(this, "Buffer overflow");
                // On overflow the copy is cut down to the room that is left. The extra bytes are
                // dropped, and the offset ends exactly at the array length.
                amount = m_data.Length - m_offset;
            }
            Buffer.BlockCopy(bytes, 0, m_data, m_offset, amount);
            m_offset += amount;
        }
       
        public byte[] Read(int amount)
        {
            // Clamps the request to the bytes remaining. Asking for 100 with 30 left returns 30
            // bytes. At or past the end, it returns an empty array and the offset does not move.
            amount = Math.Min(amount, m_data.Length - m_offset);
            if(amount <= 0) return new byte[0];
            byte[] chunk = new byte[amount];
            Buffer.BlockCopy(m_data, m_offset, chunk, 0, amount);
            m_offset += amount;
            return chunk;
        }
       
        public void Clear()
        {
            // An empty array is used instead of null, so Size reads 0 and EndReached is true. A
            // later Write copies nothing.
            m_data = new byte[0];
            m_offset = 0;
        }
    }
}
