/*
 * Wraps a byte array with one cursor shared by reads and writes: m_offset is the next position and
 * m_dataLeft the bytes left. Reads pass both by ref to the ByteStream static methods, which
 * advance them; writes move them by the byte count ByteStream returns. The usual sequence is to
 * write, take the bytes with CloneData, and Reset before reusing the buffer. Because both
 * directions share the cursor, a read after writes without Reset continues after the written data
 * rather than at position 0.
 */
using rpg.game;

namespace rpg
{
    /// <summary>
    /// Class represents some buffer with writing/reading operations.
    /// Also allows to reset reading position so that same data could be reused.
    /// </summary>
    public class ByteStreamBuffer
    {
        /// <summary>
        /// The array constructors store the caller's array reference, so later changes to that
        /// array show through here.
        /// </summary>
        byte[] m_buffer;
        /// <summary>
        /// Next read/write position; with writes starting at 0 it is also the number of bytes
        /// written.
        /// </summary>
        int m_offset;
        /// <summary>
        /// Bytes left before the end of the usable region.
        /// </summary>
        int m_dataLeft;

        public bool end { get { return m_dataLeft <= 0; } }
        /// <summary>
        /// True only while the cursor is at position 0.
        /// </summary>
        public bool empty { get { return m_offset == 0; } }

        /// <summary>
        /// Equals the cursor, so after the offset constructor it counts the starting offset too;
        /// e.g. offset 4 plus 8 bytes written gives 12.
        /// </summary>
        public int dataSize { get { return m_offset; } }

        public ByteStreamBuffer(int capacity)
        {
            m_buffer = new byte[capacity];
            m_offset = 0;
            m_dataLeft = capacity;
        }
        public ByteStreamBuffer(byte[] buffer)
        {
            m_buffer = buffer;
            m_offset = 0;
            m_dataLeft = buffer.Length;
        }
        /// <summary>
        /// Limits use to buffer[offset .. offset + length); m_dataLeft counts from offset, not from
        /// 0.
        /// </summary>
        public ByteStreamBuffer(byte[] buffer, int offset, int length)
        {
            m_buffer = buffer;
            m_offset = offset;
            m_dataLeft = length;
        }

        /// <summary>
        /// Rewinds to position 0 and treats the whole array as usable, so a region set by the
        /// offset constructor is not kept.
        /// </summary>
        public void Reset()
        {
            m_offset = 0;
            m_dataLeft = m_buffer.Length;
        }

        /// <summary>
        /// Copies the actual buffer data to new array instead of reference.
        /// </summary>
        public byte[] CloneData()
        {
            // Copies bytes 0 .. m_offset into a new array, which stays valid after Reset or later
            // writes.
            return pellavel.utils.Array.Clone(m_buffer, 0, m_offset);
        }

        #region Read

        /// <summary>
        /// Clone comes before Reset; in the other order m_offset would already be 0 and the copy
        /// would be empty.
        /// </summary>
        public byte[] CloneDataAndReset()
        {
            var res = CloneData();
            Reset();
            return res;
        }

        public byte ReadByte()
        {
            // Passing the cursor by ref lets ByteStream advance m_offset and reduce m_dataLeft by
            // the bytes it consumed.
            return ByteStream.ReadByte(m_buffer, ref m_offset, ref m_dataLeft);
        }
        public bool ReadBool()
        {
            return ByteStream.ReadBool(m_buffer, ref m_offset, ref m_dataLeft);
        }
        public int ReadInt()
        {
            return ByteStream.ReadInt(m_buffer, ref m_offset, ref m_dataLeft);
        }
        public float ReadFloat()
        {
            return ByteStream.ReadFloat(m_buffer, ref m_offset, ref m_dataLeft);
        }        
        public string ReadString()
        {
            return ByteStream.ReadString(m_buffer, ref m_offset, ref m_dataLeft);
        }
        public byte[] ReadByteArray()
        {
            return ByteStream.ReadByteArray(m_buffer, ref m_offset, ref m_dataLeft);
        }
        public int[] ReadIntArray()
        {
            return ByteStream.ReadIntArray(m_buffer, ref m_offset, ref m_dataLeft);
        }

        public float[] ReadFloatArray()
        {
            return ByteStream.ReadFloatArray(m_buffer, ref m_offset, ref m_dataLeft);
        }

        /// <summary>
        /// Reads a value in whatever form ByteStream.WriteObj produced; pair it with WriteObject.
        /// </summary>
        public object ReadObject()
        {
            return ByteStream.ReadObject(m_buffer, ref m_offset, ref m_dataLeft);
        }

        /// <summary>
        /// Position, Rotation and Transformation use their own ByteStream encodings, so each must
        /// be read back with the matching Read call in the same order as written.
        /// </summary>
        public Position ReadPosition()
        {
            return ByteStream.ReadPosition(m_buffer, ref m_offset, ref m_dataLeft);
        }

        public Rotation ReadRotation()
        {
            return ByteStream.ReadRotation(m_buffer, ref m_offset, ref m_dataLeft);
        }

        public Transformation ReadTransformation()
        {
            return ByteStream.ReadTransformation(m_buffer, ref m_offset, ref m_dataLeft);
        }

        #endregion

        #region Write

        public void WriteByte(byte value)
        {
            // The cursor moves by the count ByteStream reports as written, and the same count is
            // taken off m_dataLeft so the two stay in step.
            int writableAmount = ByteStream.WriteByte(value, m_buffer, m_offset, m_dataLeft);
            m_offset += writableAmount;
            m_dataLeft -= writableAmount;
        }

        public void WriteBool(bool value)
        {
            int writableAmount = ByteStream.WriteBool(value, m_buffer, m_offset, m_dataLeft);
            m_offset += writableAmount;
            m_dataLeft -= writableAmount;
        }

        public void WriteInt(int value)
        {
            int writableAmount = ByteStream.WriteInt(value, m_buffer, m_offset, m_dataLeft);
            m_offset += writableAmount;
            m_dataLeft -= writableAmount;
        }
        public void WriteFloat(float value)
        {
            int writableAmount = ByteStream.WriteFloat(value, m_buffer, m_offset, m_dataLeft);
            m_offset += writableAmount;
            m_dataLeft -= writableAmount;
        }
        /// <summary>
        /// The string's encoded length comes from ByteStream, so the cursor can move by more than
        /// the character count.
        /// </summary>
        public void WriteString(string value)
        {
            int writableAmount = ByteStream.WriteString(value, m_buffer, m_offset, m_dataLeft);
            m_offset += writableAmount;
            m_dataLeft -= writableAmount;
        }
        /// <summary>
        /// Pairs with ReadByteArray: whatever WriteBytes emits is what ReadByteArray consumes.
        /// </summary>
        public void WriteBytes(byte[] value)
        {
            int writableAmount = ByteStream.WriteBytes(value, m_buffer, m_offset, m_dataLeft);
            m_offset += writableAmount;
            m_dataLeft -= writableAmount;
        }
        public void WriteIntArray(int[] value)
        {
            int writableAmount = ByteStream.WriteIntArray(value, m_buffer, m_offset, m_dataLeft);
            m_offset += writableAmount;
            m_dataLeft -= writableAmount;
        }
        public void WriteFloatArray(float[] value)
        {
            int writableAmount = ByteStream.WriteFloatArray(value, m_buffer, m_offset, m_dataLeft);
            m_offset += writableAmount;
            m_dataLeft -= writableAmount;
        }
        public void WritePosition(Position value)
        {
            int writableAmount = ByteStream.WritePosition(value, m_buffer, m_offset, m_dataLeft);
            m_offset += writableAmount;
            m_dataLeft -= writableAmount;
        }
        public void WriteRotation(Rotation value)
        {
            int writableAmount = ByteStream.WriteRotation(value, m_buffer, m_offset, m_dataLeft);
            m_offset += writableAmount;
            m_dataLeft -= writableAmount;
        }
        public void WriteTransformation(Transformation value)
        {
            int writableAmount = ByteStream.WriteTransformation(value, m_buffer, m_offset, m_dataLeft);
            m_offset += writableAmount;
            m_dataLeft -= writableAmount;
        }
        public void WriteObject(object value)
        {
            // Routes through ByteStream.WriteObj, the writer matching ReadObject.
            int writableAmount = ByteStream.WriteObj(value, m_buffer, m_offset, m_dataLeft);
            m_offset += writableAmount;
            m_dataLeft -= writableAmount;
        }

        #endregion
    }
}
