/*
 * Serializes typed values into caller-supplied byte arrays and reads them back, each value stored
 * as a one-byte type tag followed by its payload. The public Read* methods take the read position
 * and the remaining byte count by ref and advance both, so successive calls walk a buffer one
 * value at a time. The public Write* methods take offset and length by value and return the number
 * of bytes written, so callers advance their own offset. Every call funnels into one Read or Write
 * switch keyed by the private Type enum, which delegates to small primitives that check the
 * remaining count before touching the array.
 */
using rpg.game;
using System;
using pellavel;
using String = pellavel.utils.String;
using Array = pellavel.utils.Array;

namespace rpg
{
  public static class ByteStream
  {
    /// <summary>
    /// Each typed reader consumes the tag byte plus the payload; e.g. reading a Bool at pos 0 with
    /// length 10 leaves pos 2 and length 8. Any tag other than Bool throws, since Read allows no
    /// conversion into Bool.
    /// </summary>
    public static bool ReadBool(byte[] data, ref int pos, ref int length)
    {
      return (bool) Read(Type.Bool, data, ref pos, ref length);
    }

    public static byte ReadByte(byte[] data, ref int pos, ref int length)
    {
      return (byte) Read(Type.Byte, data, ref pos, ref length);
    }

    public static int ReadInt(byte[] data, ref int pos, ref int length)
    {
      return (int) Read(Type.Int, data, ref pos, ref length);
    }

    public static float ReadFloat(byte[] data, ref int pos, ref int length)
    {
      return (float) Read(Type.Float, data, ref pos, ref length);
    }

    /// <summary>
    /// Accepts String, AsciiString or AsciiString8 tags and returns null for a Null tag, because
    /// the writer chooses among these by content and length.
    /// </summary>
    public static string ReadString(byte[] data, ref int pos, ref int length)
    {
      return (string) Read(Type.String, data, ref pos, ref length);
    }

    /// <summary>
    /// Returns null for a Null tag; each element goes through the same conversion rules as
    /// ReadString.
    /// </summary>
    public static string[] ReadStringArray(byte[] data, ref int pos, ref int length)
    {
      return (string[]) Read(Type.StringArray, data, ref pos, ref length);
    }

    public static byte[] ReadByteArray(byte[] data, ref int pos, ref int length)
    {
      return (byte[]) Read(Type.ByteArray, data, ref pos, ref length);
    }

    public static int[] ReadIntArray(byte[] data, ref int pos, ref int length)
    {
      return (int[]) Read(Type.IntArray, data, ref pos, ref length);
    }
    
    public static float[] ReadFloatArray(byte[] data, ref int pos, ref int length)
    {
      return (float[]) Read(Type.FloatArray, data, ref pos, ref length);
    }

    /// <summary>
    /// Reads whatever tag comes next without a type check and returns the boxed value, e.g. an int
    /// for Int or a Position for Position.
    /// </summary>
    public static object ReadObject(byte[] data, ref int pos, ref int length)
    {
      return Read(Type.Unknown, data, ref pos, ref length);
    }

    /// <summary>
    /// Position and Rotation have no Null conversion in Read, so a Null or any other mismatching
    /// tag throws.
    /// </summary>
    public static Position ReadPosition(byte[] data, ref int pos, ref int length)
    {
      return (Position) Read(Type.Position, data, ref pos, ref length);
    }

    public static Rotation ReadRotation(byte[] data, ref int pos, ref int length)
    {
      return (Rotation) Read(Type.Rotation, data, ref pos, ref length);
    }

    public static Transformation ReadTransformation(byte[] data, ref int pos, ref int length)
    {
      return (Transformation) Read(Type.Transformation, data, ref pos, ref length);
    }

    /// <summary>
    /// Returns the bytes used (2 here: tag plus value); offset and length are copies, so the caller
    /// must add this count to its offset and subtract it from its remaining length before the next
    /// write.
    /// </summary>
    public static int WriteByte(byte value, byte[] buffer, int offset, int length)
    {
      return Write(Type.Byte, value, buffer, offset, length);
    }

    public static int WriteBool(bool value, byte[] buffer, int offset, int length)
    {
      return Write(Type.Bool, value, buffer, offset, length);
    }

    public static int WriteInt(int value, byte[] buffer, int offset, int length)
    {
      return Write(Type.Int, value, buffer, offset, length);
    }

    public static int WriteFloat(float value, byte[] buffer, int offset, int length)
    {
      return Write(Type.Float, value, buffer, offset, length);
    }

    /// <summary>
    /// A string whose characters all pass String.IsAsciiString is stored as ASCII at one byte per
    /// char, otherwise at two bytes per char; null writes a single Null tag byte.
    /// </summary>
    public static int WriteString(string value, byte[] buffer, int offset, int length)
    {
      return Write(Type.String, value, buffer, offset, length);
    }

    public static int WriteStringArray(string[] value, byte[] buffer, int offset, int length)
    {
      return Write(Type.StringArray, value, buffer, offset, length);
    }

    public static int WriteBytes(byte[] value, byte[] buffer, int offset, int length)
    {
      return Write(Type.ByteArray, value, buffer, offset, length);
    }

    public static int WriteIntArray(int[] value, byte[] buffer, int offset, int length)
    {
      return Write(Type.IntArray, value, buffer, offset, length);
    }

    public static int WriteFloatArray(float[] value, byte[] buffer, int offset, int length)
    {
      return Write(Type.FloatArray, value, buffer, offset, length);
    }

    /// <summary>
    /// The tag is chosen from the runtime type via GetType; a type GetType cannot map throws from
    /// Write.
    /// </summary>
    public static int WriteObj(object value, byte[] buffer, int offset, int length)
    {
      return Write(Type.Unknown, value, buffer, offset, length);
    }

    /// <summary>
    /// Writes 17 bytes: the tag, a 4-byte size of 12, and three floats.
    /// </summary>
    public static int WritePosition(Position value, byte[] buffer, int offset, int length)
    {
      return Write(Type.Position, value, buffer, offset, length);
    }

    public static int WriteRotation(Rotation value, byte[] buffer, int offset, int length)
    {
      return Write(Type.Rotation, value, buffer, offset, length);
    }

    /// <summary>
    /// Writes 33 bytes (tag, size 28, seven floats), or only the Null tag when value is null.
    /// </summary>
    public static int WriteTransformation(Transformation value, byte[] buffer, int offset, int length)
    {
      return Write(Type.Transformation, value, buffer, offset, length);
    }
    
    /// <summary>
    ///  Format of the data:
    ///   type_id 1 byte (see <see cref="Type">Type</see>)
    ///   data (variable size-see constructor list bellow)
    /// </summary>
    private enum Type : byte
    {
        /// <summary>
        /// Tag values are what is stored in the data, so renumbering any member changes how
        /// previously written data is read.
        /// </summary>
        Invalid = 0,
        Null = 1,
        AsciiString8 = 2, // 1 byte unsigned length, then a single byte per character.
        AsciiString = 3, // 4 bytes integer length in bytes, then a single byte per character.
        String = 4, // 4 bytes integer length in bytes, then 2bytes per character
        StringArray = 5, // 4 bytes= number of strings, followed by sequence of strings
        Bool = 6, // 1 byte
        Byte = 7,
        ByteArray = 8, // 4 bytes=array length,data - bytez
        Int = 9, // 4bytes (signed)
        IntArray = 10, // 4 bytes length in bytes, integers
        Float = 11, // 4 bytes float
        FloatArray = 12, // 4 bytes length in bytes, floats
        /// <summary>
        /// In the data a 4-byte size precedes the floats, as for FloatArray; Rotation and
        /// Transformation are laid out the same way.
        /// </summary>
        Position = 13, // 3 floats
        Rotation = 14, // 4 floats
        Transformation = 15, // 7 floats
        /// <summary>
        /// Never written as a tag; passed as the expected type it disables the type check in Read
        /// and makes Write infer the tag with GetType.
        /// </summary>
        Unknown = 255
    }

    /// <summary>
    /// Reads the tag, checks it against the expected type with a few allowed conversions, then
    /// decodes the payload by the tag actually read, so an ASCII tag yields an ASCII-decoded string
    /// even when String was requested.
    /// </summary>
    private static object Read(Type expectedType, byte[] data, ref int offset, ref int length)
    {
      var type = ReadType(data, ref offset, ref length);
      // With Unknown this block is skipped; otherwise a mismatch throws unless a case below allows
      // it.
      if (type != expectedType && expectedType != Type.Unknown)
      {
        // Check type conversion exceptions:
        var canConvert = false;
        switch (expectedType)
        {
          case Type.String:
            // A null string is stored as a bare Null tag, so nothing more is read and null is
            // returned.
            if (type == Type.Null) return null;
            if (type == Type.AsciiString || type == Type.AsciiString8) canConvert = true;
            break;

          case Type.StringArray:
          case Type.ByteArray:
          case Type.IntArray:
          case Type.FloatArray:
          // These reference types are written as a bare Null tag when null, so they come back as
          // null; scalar types have no such case and throw.
          case Type.Transformation:
            // Null conversions
            if (type == Type.Null) return null;
            break;
        }

        if (!canConvert)
          throw new Exception("ByteStreamBuffer.Read: mismatch type. expected=" + expectedType + " read=" + type);
      }

      // The length prefix is read first and passed to the body reader, which validates it against
      // the remaining count before reading.
      switch (type)
      {
        case Type.AsciiString: return ReadAsciiString(ReadIntInt(data, ref offset, ref length), data, ref offset, ref length);
        case Type.AsciiString8: return ReadAsciiString(ReadByteInt(data, ref offset, ref length), data, ref offset, ref length);
        case Type.String: return ReadString(ReadIntInt(data, ref offset, ref length), data, ref offset, ref length);
        case Type.StringArray: return ReadStringArray(ReadIntInt(data, ref offset, ref length), data, ref offset, ref length);
        case Type.ByteArray: return ReadBytes(ReadIntInt(data, ref offset, ref length), data, ref offset, ref length);
        case Type.IntArray: return ReadIntArray(ReadIntInt(data, ref offset, ref length), data, ref offset, ref length);
        case Type.FloatArray: return ReadFloatArray(ReadIntInt(data, ref offset, ref length), data, ref offset, ref length);

        case Type.Position:
          {
            // Only the first three floats are used; the size prefix still decides how many bytes
            // are consumed.
            var floats = ReadFloatArray(ReadIntInt(data, ref offset, ref length), data, ref offset, ref length);
            return new Position(floats[0], floats[1], floats[2]);
          }
        case Type.Rotation:
          {
            var floats = ReadFloatArray(ReadIntInt(data, ref offset, ref length), data, ref offset, ref length);
            return new Rotation(floats[0], floats[1], floats[2], floats[3]);
          }
        case Type.Transformation:
          {
            var floats = ReadFloatArray(ReadIntInt(data, ref offset, ref length), data, ref offset, ref length);
            // Floats 0-2 form the position and 3-6 the rotation, matching the order Write fills
            // m_float7.
            return new Transformation { position = new Position(floats[0], floats[1], floats[2]), rotation = new Rotation(floats[3], floats[4], floats[5], floats[6]) };
          }

        case Type.Byte: return ReadByteInt(data, ref offset, ref length);
        // Any non-zero byte reads as true, while Write emits only 0 or 1.
        case Type.Bool: return ReadByteInt(data, ref offset, ref length) != 0;
        case Type.Int: return ReadIntInt(data, ref offset, ref length);
        case Type.Float: return ReadFloatInt(data, ref offset, ref length);
        case Type.Null: return null;

        // Reached for Invalid, Unknown or any tag byte that matches no enum member.
        default: throw new Exception("ByteStream.Parse: unknown type " + type);
      }
    }

    /// <summary>
    /// Offset and length are taken by value so the public writers leave the caller's variables
    /// untouched and report progress only through the returned count.
    /// </summary>
    private static int Write(Type type, object value, byte[] buffer, int offset, int length)
    {
      return Write(type, value, buffer, ref offset, ref length);
    }

    /// <summary>
    /// The ref overload lets nested writes, such as string array elements, share one running
    /// position; it returns the bytes written since entry.
    /// </summary>
    private static int Write(Type type, object value, byte[] buffer, ref int offset, ref int length)
    {
      // Start position kept so the final subtraction yields the byte count.
      var dataIndex = offset;
      // Type.String is narrowed to AsciiString when every character qualifies, halving the size of
      // plain text; GetType does the same for inferred strings.
      if (type == Type.Unknown) type = GetType(value);
      else if (type == Type.String && String.IsAsciiString((string) value)) type = Type.AsciiString;

      switch (type)
      {
        case Type.AsciiString:
          {
            if (value == null)
            {
              WriteType(Type.Null, buffer, ref offset, ref length);
            }
            else
            {
              var str = (string) value;
              // Strings up to 255 chars use a one-byte length (AsciiString8), longer ones a
              // four-byte length; e.g. "abc" writes tag 2, length 3, then three bytes, 5 bytes in
              // all.
              if (str.Length <= 255)
              {
                WriteType(Type.AsciiString8, buffer, ref offset, ref length);
                WriteByte((byte) str.Length, buffer, ref offset, ref length);
              }
              else
              {
                WriteType(Type.AsciiString, buffer, ref offset, ref length);
                WriteInt(str.Length, buffer, ref offset, ref length);
              }
              WriteAsciiString(str, buffer, ref offset, ref length);
            }
            break;
          }

        case Type.String:
          {
            if (value == null)
            {
              WriteType(Type.Null, buffer, ref offset, ref length);
            }
            else
            {
              var str = (string) value;
              WriteType(Type.String, buffer, ref offset, ref length);
              // The prefix is the byte count, two per char, which ReadString receives as its len;
              // e.g. a 3-char string writes 6.
              WriteInt(str.Length * 2, buffer, ref offset, ref length);
              WriteString(str, buffer, ref offset, ref length);
            }
            break;
          }

        case Type.StringArray:
          {
            if (value == null)
            {
              WriteType(Type.Null, buffer, ref offset, ref length);
            }
            else
            {
              var strArr = (string[]) value;
              WriteType(Type.StringArray, buffer, ref offset, ref length);
              WriteInt(strArr.Length, buffer, ref offset, ref length);
              // Each element is written with its own tag, so ASCII and two-byte elements can mix;
              // the prefix here is the element count, not a byte count.
              foreach (var str in strArr) Write(Type.String, str, buffer, ref offset, ref length);
            }
            break;
          }

        case Type.ByteArray:
          {
            if (value == null)
            {
              WriteType(Type.Null, buffer, ref offset, ref length);
            }
            else
            {
              var data = (byte[]) value;
              WriteType(Type.ByteArray, buffer, ref offset, ref length);
              WriteInt(data.Length, buffer, ref offset, ref length);
              WriteBytes(data, buffer, ref offset, ref length);
            }
            break;
          }

        case Type.IntArray:
          {
            if (value == null)
            {
              WriteType(Type.Null, buffer, ref offset, ref length);
            }
            else
            {
              var arr = (int[]) value;
              WriteType(Type.IntArray, buffer, ref offset, ref length);
              // The prefix is in bytes, not elements; e.g. 5 ints write 20, and ReadIntArray
              // divides by 4.
              WriteInt(arr.Length * 4, buffer, ref offset, ref length);
              WriteIntArray(arr, buffer, ref offset, ref length);
            }
            break;
          }

        case Type.FloatArray:
          {
            if (value == null)
            {
              WriteType(Type.Null, buffer, ref offset, ref length);
            }
            else
            {
              var arr = (float[]) value;
              WriteType(Type.FloatArray, buffer, ref offset, ref length);
              WriteInt(arr.Length * 4, buffer, ref offset, ref length);
              WriteFloatArray(arr, buffer, ref offset, ref length);
            }
            break;
          }

        case Type.Byte:
          {
            // Unboxing needs a boxed byte exactly; any other boxed numeric type throws
            // InvalidCastException.
            var val = (byte) value;
            WriteType(Type.Byte, buffer, ref offset, ref length);
            WriteByte(val, buffer, ref offset, ref length);
            break;
          }

        case Type.Bool:
          {
            var val = (bool) value;
            WriteType(Type.Bool, buffer, ref offset, ref length);
            WriteByte((byte) (val ? 1 : 0), buffer, ref offset, ref length);
            break;
          }

        case Type.Int:
          {
            var val = (int) value;
            WriteType(Type.Int, buffer, ref offset, ref length);
            WriteInt(val, buffer, ref offset, ref length);
            break;
          }

        case Type.Float:
          {
            var val = (float) value;
            WriteType(Type.Float, buffer, ref offset, ref length);
            WriteFloat(val, buffer, ref offset, ref length);
            break;
          }

        case Type.Null:
          {
            WriteType(Type.Null, buffer, ref offset, ref length);
            break;
          }

        case Type.Position:
          {
            // format: type,size,position
            var v = (Position) value;
            WriteType(Type.Position, buffer, ref offset, ref length);
            // 12 is 3 floats times 4 bytes, read back through ReadFloatArray.
            WriteInt(12, buffer, ref offset, ref length);
            m_float3[0] = v.x;
            m_float3[1] = v.y;
            m_float3[2] = v.z;
            WriteFloatArray(m_float3, buffer, ref offset, ref length);
            break;
          }

        case Type.Rotation:
          {
            // format: type,size,rotation
            var v = (Rotation) value;
            WriteType(Type.Rotation, buffer, ref offset, ref length);
            WriteInt(16, buffer, ref offset, ref length);
            m_float4[0] = v.x;
            m_float4[1] = v.y;
            m_float4[2] = v.z;
            m_float4[3] = v.w;
            WriteFloatArray(m_float4, buffer, ref offset, ref length);
            break;
          }

        case Type.Transformation:
          {
            // format: type,size,x,y,z,rx,ry,rz,rw
            if (value == null)
            {
              WriteType(Type.Null, buffer, ref offset, ref length);
            }
            else
            {
              var v = (Transformation) value;
              WriteType(Type.Transformation, buffer, ref offset, ref length);
              // 28 is 7 floats times 4 bytes.
              WriteInt(7 * 4, buffer, ref offset, ref length);
              var pos = v.position;
              m_float7[0] = pos.x;
              m_float7[1] = pos.y;
              m_float7[2] = pos.z;
              var rot = v.rotation;
              m_float7[3] = rot.x;
              m_float7[4] = rot.y;
              m_float7[5] = rot.z;
              m_float7[6] = rot.w;
              WriteFloatArray(m_float7, buffer, ref offset, ref length);
            }
            break;
          }

        // Reached for Invalid, which GetType returns for types it cannot map.
        default: throw new Exception("ByteStream.GetBytes: unknown type=" + type + " object type=" + value.GetType().FullName);
      }

      // e.g. an Int returns 5, and the 3-char ASCII string "abc" also returns 5.
      return offset - dataIndex;
    }

    /// <summary>
    /// Scratch arrays shared by every Write call; each case copies the components in and writes
    /// them out at once, so their contents matter only within that case.
    /// </summary>
    private static float[] m_float3 = new float[3], m_float4 = new float[4], m_float7 = new float[7];
      
    /// <summary>
    /// Maps a runtime value to the tag Write uses, testing types in this order and falling back to
    /// Invalid.
    /// </summary>
    private static Type GetType(object value)
    {
      if (value == null)
        return Type.Null;
      if (value is byte)
        return Type.Byte;
      if (value is bool)
        return Type.Bool;
      if (value is float)
        return Type.Float;
      if (value is byte[])
        return Type.ByteArray;
      if (value is string)
        return String.IsAsciiString((string) value) ? Type.AsciiString : Type.String;
      if (value is string[])
        return Type.StringArray;
      if (value is int)
        return Type.Int;
      if (value is int[])
        return Type.IntArray;
      if (value is float[])
        return Type.FloatArray;
      if (value is Position)
        return Type.Position;
      if (value is Rotation)
        return Type.Rotation;
      if (value is Transformation)
        return Type.Transformation;
      // Enums are stored under the Int tag, so reading them back gives the numeric value through
      // ReadInt, not the enum type.
      if (pellavel.Reflection.IsEnum(value.GetType()))
        return Type.Int;
      // Invalid leads Write to its default case, which throws with the value's type name.
      return Type.Invalid;
    }

    /// <summary>
    /// Reads the <see cref="Type">Type</see> from the next byte.
    /// </summary>
    private static Type ReadType(byte[] data, ref int pos, ref int dataLeft)
    {
      // The byte is cast without a range check; unmapped values are rejected later by Read.
      return (Type)ReadByteInt(data, ref pos, ref dataLeft);
    }

    /// <summary>
    /// Reads one unsigned byte
    /// </summary>
    /// <returns>byte value (0 to 255)</returns>
    private static byte ReadByteInt(byte[] data, ref int pos, ref int dataLeft)
    {
      // dataLeft counts the bytes still available, so every primitive checks it first and
      // decrements it together with pos.
      if (dataLeft < 1) throw new Exception("ByteStream.ReadByteInt: end of data");

      dataLeft -= 1;
      return data[pos++];
    }

    /// <summary>
    /// Reads 4 bytes, and returns the int.
    /// </summary>
    private static int ReadIntInt(byte[] data, ref int pos, ref int dataLeft)
    {
      if (dataLeft < 4) throw new Exception("ByteStream.ReadIntInt: end of data");
      // Decodes a big-endian 4-byte integer, the counterpart of Array.ToBigEndian in WriteInt.
      var result = Array.FromBigEndian(data, pos);
      pos += 4;
      dataLeft -= 4;
      return result;
    }

    /// <summary>
    /// Reads 4 bytes, and returns a float.
    /// </summary>
    private static float ReadFloatInt(byte[] data, ref int pos, ref int dataLeft)
    {
      if (dataLeft < 4) throw new Exception("ByteStream.ReadFloatInt: end of data");
      var result = Array.FromBigEndian_Float(data, pos);
      pos += 4;
      dataLeft -= 4;
      return result;
    }

    /// <summary>
    /// Interprets a string value, and returns the string starting from the current pos.
    /// </summary>
    private static string ReadString(int len, byte[] data, ref int pos, ref int dataLeft)
    {
      // len is in bytes, two per char as Write stores them; a negative or oversized length throws
      // before anything is consumed.
      if (len < 0 || dataLeft < len) throw new Exception("ByteStream.ReadString: invalid string length");

      var cPos = pos;
      pos += len;
      dataLeft -= len;
      return String.BytesToString(data, cPos, len);
    }

    /// <summary>
    /// Interprets a ASCII string value, and returns the string starting from the current pos.
    /// </summary>
    private static string ReadAsciiString(int len, byte[] data, ref int pos, ref int dataLeft)
    {
      // len is both the byte count and the char count, since ASCII is one byte per char.
      if (len < 0 || dataLeft < len) throw new Exception("ByteStream.ReadAsciiString: invalid string length");

      var cPos = pos;
      pos += len;
      dataLeft -= len;
      return String.AsciiBytesToString(data, cPos, len);
    }

    private static string[] ReadStringArray(int len, byte[] data, ref int offset, ref int dataLeft)
    {
      // Every element takes at least one byte (its type id), so the count cannot exceed the remaining data.
      if (len < 0 || dataLeft < len) throw new Exception("ByteStream.ReadStringArray: invalid string array length");
      var arr = new string[len];
      for (var i = 0; i < len; i++)
        arr[i] = (string) Read(Type.String, data, ref offset, ref dataLeft);
      return arr;
    }

    private static byte[] ReadBytes(int len, byte[] data, ref int pos, ref int dataLeft)
    {
      if (len < 0 || dataLeft < len) throw new Exception("ByteStream.ReadBytes: invalid byte array length");
      var arr = new byte[len];
      Buffer.BlockCopy(data, pos, arr, 0, len);
      pos += len;
      dataLeft -= len;
      return arr;
    }

    private static int[] ReadIntArray(int len, byte[] data, ref int offset, ref int dataLeft)
    {
      if (len < 0 || dataLeft < len) throw new Exception("ByteStream.ReadIntArray: invalid int array length");

      // len is in bytes; e.g. len 20 gives 5 ints, and the full len is consumed even when it is
      // not a multiple of 4.
      var arr = new int[len / 4];
      Array.FromBytes(data, offset, arr, 0, arr.Length);
      offset += len;
      dataLeft -= len;
      return arr;
    }

    private static float[] ReadFloatArray(int len, byte[] data, ref int offset, ref int dataLeft)
    {
      if (len < 0 || dataLeft < len) throw new Exception("ByteStream.ReadFloatArray: invalid int array length");

      // Same sizing as ReadIntArray; Position, Rotation and Transformation are also decoded
      // through here.
      var arr = new float[len / 4];
      Array.FromBytes(data, offset, arr, 0, arr.Length);
      offset += len;
      dataLeft -= len;
      return arr;
    }

    private static void WriteType(Type value, byte[] data, ref int pos, ref int dataLeft)
    {
      WriteByte((byte) value, data, ref pos, ref dataLeft);
    }

    private static void WriteByte(byte value, byte[] data, ref int pos, ref int dataLeft)
    {
      if (dataLeft < 1) throw new Exception("ByteStream.WriteByte: end of data");
      dataLeft -= 1;
      data[pos++] = value;
    }

    private static void WriteInt(int value, byte[] data, ref int pos, ref int dataLeft)
    {
      if (dataLeft < 4) throw new Exception("ByteStream.WriteInt: end of data");
      // The int overload of ToBigEndian; WriteFloat uses the float overload, matched by
      // FromBigEndian_Float on read.
      Array.ToBigEndian(value, data, pos);
      pos += 4;
      dataLeft -= 4;
    }

    private static void WriteFloat(float value, byte[] data, ref int pos, ref int dataLeft)
    {
      if (dataLeft < 4) throw new Exception("ByteStream.WriteFloat: end of data");
      Array.ToBigEndian(value, data, pos);
      pos += 4;
      dataLeft -= 4;
    }

    private static void WriteString(string value, byte[] data, ref int pos, ref int dataLeft)
    {
      // The space check assumes StringToBytes emits exactly two bytes per char.
      var len = value.Length*2;
      if (dataLeft < len) throw new Exception("ByteStream.WriteString: end of data");

      String.StringToBytes(value, data, pos);
      pos += len;
      dataLeft -= len;
    }

    private static void WriteAsciiString(string value, byte[] data, ref int pos, ref int dataLeft)
    {
      // Called only for strings that passed IsAsciiString, so one byte per char.
      if (dataLeft < value.Length) throw new Exception("ByteStream.WriteAsciiString: end of data");

      String.AsciiStringToBytes(value, data, pos);
      pos += value.Length;
      dataLeft -= value.Length;
    }

    private static void WriteBytes(byte[] value, byte[] data, ref int pos, ref int dataLeft)
    {
      if (dataLeft < value.Length) throw new Exception("ByteStream.WriteBytes: end of data");

      Buffer.BlockCopy(value, 0, data, pos, value.Length);
      pos += value.Length;
      dataLeft -= value.Length;
    }

    private static void WriteIntArray(int[] value, byte[] data, ref int pos, ref int dataLeft)
    {
      var len = value.Length*4;
      if (dataLeft < len) throw new Exception("ByteStream.WriteIntArray: end of data");
      // Arrays go through Array.ToBytes rather than the big-endian scalar helpers; ReadIntArray
      // and ReadFloatArray decode them with Array.FromBytes.
      Array.ToBytes(value, data, pos);
      pos += len;
      dataLeft -= len;
    }

    private static void WriteFloatArray(float[] value, byte[] data, ref int pos, ref int dataLeft)
    {
      var len = value.Length*4;
      if (dataLeft < len) throw new Exception("ByteStream.WriteFloatArray: end of data");
      Array.ToBytes(value, data, pos);
      pos += len;
      dataLeft -= len;
    }
  }

}
