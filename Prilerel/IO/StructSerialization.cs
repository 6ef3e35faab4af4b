/*
 * Converts objects to XML strings, files or streams and back, and packs primitive values and
 * vectors into a byte array and reads them out again. Every public Serialize method gets an
 * XmlSerializer from AllocSerializer and passes it to a private overload that opens and closes the
 * reader or writer. CustomBinaryBuffer reads and writes at one shared cursor, m_index, over its
 * array. Values move as native-order bytes through one-element scratch arrays and
 * Buffer.BlockCopy, and reads can byte-swap first to match a peer's byte order.
 * DynamicCustomBinaryBuffer enlarges the array before each write so that writes extend it instead
 * of running past its end.
 */
using System;
using System.Linq;
using System.IO;
using System.Text;
using System.Collections.Generic;
using System.Xml.Serialization;
using Microsoft.Xna.Framework.Graphics.PackedVector;
using Microsoft.Xna.Framework;

namespace Prilerel.IO
{
    /// <summary>
    /// Static helpers that pair the XML conversion with a target: a string, a file path or a
    /// stream. Each one comes with and without an extra-types list.
    /// </summary>
    public class Serialize
    {
        #region XmlSerializer Allocate
        /// <summary>
        /// Holds serializers built with extra types, keyed by assembly-qualified type names. Calls
        /// without extra types never touch it.
        /// </summary>
        private static readonly Dictionary<string, XmlSerializer> s_serializerCache = new Dictionary<string, XmlSerializer>();

        /// <summary>
        /// Returns a cached serializer when extra types are given and builds a new one otherwise.
        /// The same type with different extra types, or with the same extra types in a different
        /// order, gets a separate entry.
        /// </summary>
        private static XmlSerializer AllocSerializer(Type type, Type[] extraTypes)
        {
            XmlSerializer xmls;
            if (extraTypes != null)
            {
                // For type T with extra types {A, null} the key is "T|A|", built from
                // assembly-qualified names, because a null entry becomes an empty segment.
                string key = type.AssemblyQualifiedName + "|" + string.Join("|", extraTypes.Select(t => t == null ? "" : t.AssemblyQualifiedName).ToArray());
                // Dictionary is not thread-safe, so the lookup and the insert happen under one
                // lock, and concurrent callers with the same key end up sharing one serializer.
                lock (s_serializerCache)
                {
                    if (!s_serializerCache.TryGetValue(key, out xmls))
                    {
                        xmls = new XmlSerializer(type, extraTypes);
                        s_serializerCache[key] = xmls;
                    }
                }
            }
            else
            {
                xmls = new XmlSerializer(type);
            }
            return xmls;
        }
        #endregion


        #region XmlSerializer
        //Serializes an object to xml
        public static string SerializeXML(Object obj)
        {
            // Uses the object's runtime type, so a derived instance is written as the derived
            // type. A null obj throws before any output is made.
            XmlSerializer xmls = AllocSerializer(obj.GetType(), null);
            return SerializeXML(xmls, obj);
        }
        public static string SerializeXML(Object obj, Type[] extraTypes)
        {
            XmlSerializer xmls = AllocSerializer(obj.GetType(), extraTypes);
            return SerializeXML(xmls, obj);
        }
        private static string SerializeXML(XmlSerializer xmls, Object obj)
        {
            // 4096 is only the starting capacity in characters. The builder grows for larger
            // output.
            StringBuilder outbuf = new StringBuilder(4096); //Pre-allocate 4k
            StringWriter writer = new StringWriter(outbuf);
            xmls.Serialize(writer, obj);
            string xmlString = outbuf.ToString();
            writer.Dispose();
            return xmlString;
        }

        //Deserializes xml string to an object
        public static Object DeserializeXML(string xmlString, Type type)
        {
            // Null or empty input returns null without building a serializer, so callers must
            // expect a null result as well as a deserialized object.
            if (xmlString == null || xmlString == "") { return null; }

            XmlSerializer xmls = AllocSerializer(type, null);

            return DeserializeXML(xmls, xmlString);
        }
        public static Object DeserializeXML(string xmlString, Type type, Type[] extraTypes)
        {
            if (xmlString == null || xmlString == "") { return null; }

            XmlSerializer xmls = AllocSerializer(type, extraTypes);

            return DeserializeXML(xmls, xmlString);
        }
        private static Object DeserializeXML(XmlSerializer xmls, string xmlString)
        {
            StringReader reader = new StringReader(xmlString);

            Object obj = xmls.Deserialize(reader);
            reader.Dispose();
            
            return obj;
        }

        // Serializes an object as xml to file
        public static void SerializeXMLFile(string fileName, Object obj)
        {
            XmlSerializer xmls = AllocSerializer(obj.GetType(), null);
            SerializeXMLFile(fileName, xmls, obj);
        }
        public static void SerializeXMLFile(string fileName, Object obj, Type[] extraTypes)
        {
            XmlSerializer xmls = AllocSerializer(obj.GetType(), extraTypes);
            SerializeXMLFile(fileName, xmls, obj);
        }
        private static void SerializeXMLFile(string fileName, XmlSerializer xmls, Object obj)
        {
            // This StreamWriter constructor creates the file or overwrites an existing one.
            TextWriter textWriter = new StreamWriter(fileName);

            xmls.Serialize(textWriter, obj);

            textWriter.Flush();
            textWriter.Close();
            textWriter.Dispose();
        }

        //Deserializes xml file to an object
        public static Object DeserializeXMLFile(string fileName, Type type)
        {
            XmlSerializer xmls = AllocSerializer(type, null);
            return DeserializeXMLFile(fileName, xmls);
        }
        public static Object DeserializeXMLFile(string fileName, Type type, Type[] extraTypes)
        {
            XmlSerializer xmls = AllocSerializer(type, extraTypes);
            return DeserializeXMLFile(fileName, xmls);
        }
        private static Object DeserializeXMLFile(string fileName, XmlSerializer xmls)
        {
            // FileMode.Open requires the file to exist. FileShare.Read lets other readers open it
            // while this one reads.
            FileStream fs = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.Read);

            Object obj = xmls.Deserialize(fs);
            fs.Close();
            fs.Dispose();

            return obj;
        }

        // Serializes an object as xml to a stream
        public static void SerializeXMLStream(System.IO.Stream stream, Object obj)
        {
            XmlSerializer xmls = AllocSerializer(obj.GetType(), null);
            SerializeXMLStream(stream, xmls, obj);
        }
        public static void SerializeXMLStream(System.IO.Stream stream, Object obj, Type[] extraTypes)
        {
            XmlSerializer xmls = AllocSerializer(obj.GetType(), extraTypes);
            SerializeXMLStream(stream, xmls, obj);
        }
        private static void SerializeXMLStream(System.IO.Stream stream, XmlSerializer xmls, Object obj)
        {
            // Closing this writer also closes the caller's stream, so the stream cannot be used
            // after the call returns.
            TextWriter textWriter = new StreamWriter(stream);

            xmls.Serialize(textWriter, obj);

            textWriter.Flush();
            textWriter.Close();
            textWriter.Dispose();
        }

        //Deserializes an xml stream to an object
        public static Object DeserializeXMLStream(System.IO.Stream stream, Type type)
        {
            XmlSerializer xmls = AllocSerializer(type, null);
            return DeserializeXMLStream(stream, xmls);
        }
        public static Object DeserializeXMLStream(System.IO.Stream stream, Type type, Type[] extraTypes)
        {
            XmlSerializer xmls = AllocSerializer(type, extraTypes);
            return DeserializeXMLStream(stream, xmls);
        }
        private static Object DeserializeXMLStream(System.IO.Stream stream, XmlSerializer xmls)
        {
            Object obj = xmls.Deserialize(stream);
            // The stream the caller passed in is closed here, even though this method did not open
            // it.
            stream.Close();
            stream.Dispose();

            return obj;
        }
        #endregion
    }
    /// <summary>
    /// Array plus cursor. Writes copy bytes at Position and then advance it, and reads do the same.
    /// The base class does no bounds growth, so running past the array's end makes Buffer.BlockCopy
    /// throw.
    /// </summary>
    public class CustomBinaryBuffer
    {
        public byte[] m_buffer;
        protected int m_index;
        public int Capacity { get { return m_buffer.Length; } }
        public int Position { get { return m_index; } set { m_index = value; } }
        public byte[] Data { get { return m_buffer; } }

        /// <summary>
        /// Only rewinds the cursor. The old bytes stay in the array and are overwritten by the next
        /// writes.
        /// </summary>
        public void Clear()
        {
            m_index = 0;
        }

        /// <summary>
        /// True once the cursor reaches or passes the array length.
        /// </summary>
        public bool Completed { get { return m_index >= m_buffer.Length; } }

        public CustomBinaryBuffer(int size)
            : this(new byte[size])
        { 
        }

        /// <summary>
        /// Stores the caller's array reference itself, so writes land in that array.
        /// </summary>
        public CustomBinaryBuffer(byte[] buffer)
        {
            m_buffer = buffer;
        }

        /// <summary>
        /// Copies the int through m_int32 in machine byte order and advances 4 bytes. There is no
        /// swap on write, so byte order is handled at read time.
        /// </summary>
        virtual public void Write(int value)
        {
            m_int32[0] = value;
            Buffer.BlockCopy(m_int32, 0, m_buffer, m_index, sizeof(Int32));
            m_index += sizeof(Int32);
        }

        virtual public void Write(byte[] values)
        {
            Buffer.BlockCopy(values, 0, m_buffer, m_index, values.Length);
            m_index += values.Length;
        }

        /// <summary>
        /// Copies the first length bytes of values, which lets a caller write part of a larger
        /// array.
        /// </summary>
        virtual public void Write(byte[] values, int length)
        {
            Buffer.BlockCopy(values, 0, m_buffer, m_index, length);
            m_index += length;
        }

        /// <summary>
        /// Takes two bytes per element. For example, 3 ushorts copy 6 bytes and move the cursor by
        /// 6.
        /// </summary>
        virtual public void Write(ushort[] values)
        {
            Buffer.BlockCopy(values, 0, m_buffer, m_index, values.Length * 2);
            m_index += values.Length * 2;
        }

        virtual public void Write(float value)
        {
            m_float[0] = value;
            Buffer.BlockCopy(m_float, 0, m_buffer, m_index, sizeof(float));
            m_index += sizeof(float);
        }

        virtual public void Write(byte value)
        {
            m_buffer[m_index] = (byte)value;
            m_index++;
        }

        virtual public void Write(sbyte value)
        {
            // Stores the two's-complement bit pattern, so -1 is written as 0xFF. ReadSByte casts
            // it back.
            m_buffer[m_index] = (byte)value;
            m_index++;
        }

        virtual public void Write(ushort value)
        {
            m_ushort[0] = (ushort)value;
            Buffer.BlockCopy(m_ushort, 0, m_buffer, m_index, sizeof(ushort));
            m_index += sizeof(ushort);
        }

        virtual public void Write(short value)
        {
            m_short[0] = (short)value;
            Buffer.BlockCopy(m_short, 0, m_buffer, m_index, sizeof(short));
            m_index += sizeof(short);
        }

        virtual public void Write(uint value)
        {
            m_uint32[0] = (uint)value;
            Buffer.BlockCopy(m_uint32, 0, m_buffer, m_index, sizeof(uint));
            m_index += sizeof(uint);
        }


        /// <summary>
        /// Writes 12 bytes in X, Y, Z order, which is the order ReadVector3 expects.
        /// </summary>
        virtual public void Write(Vector3 value)
        {
            Write(value.X);
            Write(value.Y);
            Write(value.Z);
        }
        /// <summary>
        /// Each component goes to whichever Write overload matches its type, and virtual dispatch
        /// picks a subclass override if there is one.
        /// </summary>
        virtual public void Write(Primitive.Vector3b value)
        {
            Write(value.X);
            Write(value.Y);
            Write(value.Z);
        }

        /// <summary>
        /// Packs the float into 16-bit half precision and writes its 2-byte PackedValue, so values
        /// outside the half range or needing more precision come back changed.
        /// </summary>
        virtual public void Write_HalfSingle(float value)
        {

            HalfSingle f = new HalfSingle(value);
            Write(f.PackedValue);
        }

        /// <summary>
        /// Writes 6 bytes, 2 per component, which Read_HalfSingleVector3 reads back.
        /// </summary>
        virtual public void Write_HalfSingleVector3(Vector3 value)
        {
            Write_HalfSingle(value.X);
            Write_HalfSingle(value.Y);
            Write_HalfSingle(value.Z);
        }

        virtual public void Write(Primitive.Vector3i value)
        {
            Write(value.X);
            Write(value.Y);
            Write(value.Z);
        }

        virtual public void Write(long value)
        {
            m_long[0] = value;
            Buffer.BlockCopy(m_long, 0, m_buffer, m_index, sizeof(long));
            m_index += sizeof(long);
        }

        virtual public void Write(ulong value)
        {
            m_ulong[0] = value;
            Buffer.BlockCopy(m_ulong, 0, m_buffer, m_index, sizeof(ulong));
            m_index += sizeof(ulong);
        }

        /// <summary>
        /// One-element scratch arrays give Buffer.BlockCopy a primitive array to copy to and from.
        /// They are shared by every call on this instance.
        /// </summary>
        int[] m_int32 = new int[1];
        uint[] m_uint32 = new uint[1];
        float[] m_float = new float[1];
        ushort[] m_ushort = new ushort[1];
        short[] m_short = new short[1];
        long[] m_long = new long[1];
        ulong[] m_ulong = new ulong[1];

        /// <summary>
        /// Reverses bytes in place in m_buffer at the cursor without moving it. The stored data
        /// changes, so reading the same spot again with a swap turns it back.
        /// </summary>
        void Swap2()
        {
            byte b = m_buffer[m_index];
            m_buffer[m_index] = m_buffer[m_index + 1];
            m_buffer[m_index + 1] = b;
        }

        /// <summary>
        /// Reverses 4 bytes: 01 02 03 04 becomes 04 03 02 01.
        /// </summary>
        void Swap4()
        {
            byte b = m_buffer[m_index];
            m_buffer[m_index] = m_buffer[m_index + 3];
            m_buffer[m_index + 3] = b;
            b = m_buffer[m_index + 1];
            m_buffer[m_index + 1] = m_buffer[m_index + 2];
            m_buffer[m_index + 2] = b;
        }

        /// <summary>
        /// Reverses 8 bytes by swapping the pairs 0-7, 1-6, 2-5 and 3-4.
        /// </summary>
        void Swap8()
        {
            byte b = m_buffer[m_index];
            m_buffer[m_index] = m_buffer[m_index + 7];
            m_buffer[m_index + 7] = b;
            b = m_buffer[m_index + 1];
            m_buffer[m_index + 1] = m_buffer[m_index + 6];
            m_buffer[m_index + 6] = b;
            b = m_buffer[m_index + 2];
            m_buffer[m_index + 2] = m_buffer[m_index + 5];
            m_buffer[m_index + 5] = b;
            b = m_buffer[m_index + 3];
            m_buffer[m_index + 3] = m_buffer[m_index + 4];
            m_buffer[m_index + 4] = b;
        }

        /// <summary>
        /// Swapping before the copy lets the native-order BlockCopy produce the value in this
        /// machine's order.
        /// </summary>
        public Int32 ReadInt32(bool swapBytes)
        {
            if (swapBytes) { Swap4(); }
            Buffer.BlockCopy(m_buffer, m_index, m_int32, 0, sizeof(Int32));
            m_index += sizeof(Int32);
            return m_int32[0];
        }

        public UInt32 ReadUInt32(bool swapBytes)
        {
            if (swapBytes) { Swap4(); }
            Buffer.BlockCopy(m_buffer, m_index, m_uint32, 0, sizeof(UInt32));
            m_index += sizeof(UInt32);
            return m_uint32[0];
        }

        public float ReadFloat(bool swapBytes)
        {
            if (swapBytes) { Swap4(); }
            Buffer.BlockCopy(m_buffer, m_index, m_float, 0, sizeof(float));
            m_index += sizeof(float);
            return m_float[0];
        }

        public void ReadBytes(byte[] dest, int length)
        {
            Buffer.BlockCopy(m_buffer, m_index, dest, 0, length);
            m_index += length;
        }

        /// <summary>
        /// Unlike the scalar reads, swapping happens after the copy and only in dest, so m_buffer
        /// stays unchanged. length counts ushorts, not bytes.
        /// </summary>
        public void ReadUShorts(ushort[] dest, int length, bool byteSwap)
        {
            Buffer.BlockCopy(m_buffer, m_index, dest, 0, length * 2);
            m_index += length * 2;

            if (byteSwap)
            {
                for (int i = 0; i < length; i++)
                {
                    // Moves the low byte up and the high byte down, for example 0x1234 becomes
                    // 0x3412.
                    dest[i] = (ushort)(((dest[i] & 0x00FF) << 8) + ((dest[i] & 0xFF00) >> 8));
                }
            }
        }

        public byte ReadByte() { return m_buffer[m_index++]; }

        public sbyte ReadSByte() { return (sbyte)m_buffer[m_index++]; }

        /// <summary>
        /// Returns a newly allocated array of count bytes taken from the cursor. A count of 0
        /// returns an empty array and leaves the cursor where it is.
        /// </summary>
        public byte[] ReadBytes(int count)
        {
            byte[] array = new byte[count];
            Buffer.BlockCopy(m_buffer, m_index, array, 0, count);
            m_index += count;

            return array;
        }

        public UInt16 ReadUshort(bool swapBytes)
        {
            if (swapBytes) { Swap2(); }
            Buffer.BlockCopy(m_buffer, m_index, m_ushort, 0, sizeof(UInt16));
            m_index += sizeof(UInt16);
            return m_ushort[0];
        }

        public Int16 ReadShort(bool swapBytes)
        {
            if (swapBytes) { Swap2(); }
            Buffer.BlockCopy(m_buffer, m_index, m_short, 0, sizeof(Int16));
            m_index += sizeof(Int16);
            return m_short[0];
        }

        public Vector3 ReadVector3(bool swapBytes)
        {
            float x = ReadFloat(swapBytes);
            float y = ReadFloat(swapBytes);
            float z = ReadFloat(swapBytes);

            return new Vector3(x, y, z);
        }

        /// <summary>
        /// Reads the 2-byte packed value, swapped if asked, and widens it to a float.
        /// </summary>
        public float Read_HalfSingle(bool swapBytes)
        {
            ushort userPackedValue = ReadUshort(swapBytes);

            HalfSingle hs = new HalfSingle();
            hs.PackedValue = userPackedValue;

            return hs.ToSingle();
        }

        public Vector3 Read_HalfSingleVector3(bool swapBytes)
        {
            float x = Read_HalfSingle(swapBytes);
            float y = Read_HalfSingle(swapBytes);
            float z = Read_HalfSingle(swapBytes);

            return new Vector3(x, y, z);
        }

        /// <summary>
        /// Reads 12 bytes, three ints in X, Y, Z order.
        /// </summary>
        public Primitive.Vector3i ReadVector3i(bool byteSwap)
        {
            int x = ReadInt32(byteSwap);
            int y = ReadInt32(byteSwap);
            int z = ReadInt32(byteSwap);

            return new Primitive.Vector3i(x, y, z);
        }

        public Primitive.Vector3b ReadVector3b()
        {
            byte x = ReadByte();
            byte y = ReadByte();
            byte z = ReadByte();

            return new Primitive.Vector3b(x, y, z);
        }

        /// <summary>
        /// Swaps all 8 bytes in place before the copy when the byte order differs.
        /// </summary>
        public Int64 ReadLong(bool swapBytes)
        {
            if (swapBytes) { Swap8(); }
            Buffer.BlockCopy(m_buffer, m_index, m_long, 0, sizeof(Int64));
            m_index += sizeof(Int64);
            return m_long[0];
        }

        public UInt64 ReadULong(bool swapBytes)
        {
            if (swapBytes) { Swap8(); }
            Buffer.BlockCopy(m_buffer, m_index, m_ulong, 0, sizeof(UInt64));
            m_index += sizeof(UInt64);
            return m_ulong[0];
        }

        /// <summary>
        /// Sends the bytes from offset up to the cursor. For example, offset 4 with the cursor at
        /// 20 writes 16 bytes starting at index 4.
        /// </summary>
        public void WriteToStream(System.IO.Stream stream, int offset)
        {
            stream.Write(m_buffer, offset, m_index - offset);
        }

        /// <summary>
        /// Fills from the cursor without moving it; reads repeat until length bytes arrive or the
        /// stream ends.
        /// </summary>
        public void ReadFromStream(System.IO.Stream stream, int length)
        {
            int read = 0;
            while (read < length)
            {
                int n = stream.Read(m_buffer, m_index + read, length - read);
                // A return of 0 ends the loop early. The unread part of the range keeps its old
                // bytes, and the count actually read is not reported to the caller.
                if (n <= 0) { break; }
                read += n;
            }
        }
    }

    /// <summary>
    /// Growable variant. Each write override reserves room before calling the base write.
    /// </summary>
    public class DynamicCustomBinaryBuffer : CustomBinaryBuffer
    {
        public DynamicCustomBinaryBuffer(int size)
            : this(new byte[size])
        {
        }

        public DynamicCustomBinaryBuffer(byte[] buffer) : base(buffer) { }

        /// <summary>
        /// Grows by writeAmount or by 256, whichever is larger. For a 4-byte array with the cursor
        /// at 4, a 2-byte write makes the array 260 bytes, and a 1000-byte write makes it 1004.
        /// </summary>
        protected void TestSize(int writeAmount)
        {
            if (m_index + writeAmount > m_buffer.Length)
            {
                byte[] t = new byte[m_buffer.Length + Math.Max(writeAmount, 256)];
                // Copies the old contents so earlier writes survive. After m_buffer is replaced,
                // an array obtained earlier from Data or passed to the constructor no longer
                // receives writes.
                Array.Copy(m_buffer, t, m_buffer.Length);
                m_buffer = t;
            }
        }

        override public void Write(int value)
        {
            TestSize(4);
            base.Write(value);
        }

        override public void Write(byte[] values)
        {
            TestSize(values.Length);
            base.Write(values);
        }

        override public void Write(byte[] values, int length)
        {
            TestSize(length);
            base.Write(values, length);
        }

        override public void Write(ushort[] values)
        {
            TestSize(values.Length * 2);
            base.Write(values);
        }

        override public void Write(float value)
        {
            TestSize(4);
            base.Write(value);
        }

        override public void Write(byte value)
        {
            TestSize(1);
            base.Write(value);
        }

        override public void Write(sbyte value)
        {
            TestSize(1);
            base.Write(value);
        }

        override public void Write(ushort value)
        {
            TestSize(2);
            base.Write(value);
        }

        override public void Write(short value)
        {
            TestSize(2);
            base.Write(value);
        }

        override public void Write(uint value)
        {
            TestSize(sizeof(uint));
            base.Write(value);
        }

        override public void Write(Vector3 value)
        {
            // Reserves all 12 bytes up front. The per-float Write overrides that base.Write
            // reaches through virtual dispatch then find room without growing again.
            TestSize(sizeof(float) * 3);
            base.Write(value);
        }

        override public void Write(Primitive.Vector3i value)
        {
            TestSize(sizeof(int) * 3);
            base.Write(value);
        }

        override public void Write(Primitive.Vector3b value)
        {
            TestSize(3);
            base.Write(value);
        }

        override public void Write(long value)
        {
            TestSize(8);
            base.Write(value);
        }

        override public void Write(ulong value)
        {
            TestSize(8);
            base.Write(value);
        }

        /// <summary>
        /// Reserves 6 bytes. Write_HalfSingle has no override, but its Write(ushort) call
        /// dispatches to the override above, which also checks the size.
        /// </summary>
        override public void Write_HalfSingleVector3(Vector3 value)
        {
            TestSize(3 * 2);
            base.Write_HalfSingleVector3(value);
        }
    }
}
