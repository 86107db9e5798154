// Stand-in for Mirror's NetworkWriter and NetworkReader: a little-endian byte buffer (not Mirror's code).
using System;
using System.IO;
using System.Text;

namespace Mirror
{
    public class NetworkWriter
    {
        byte[] buffer = new byte[64];
        int position;

        public int Position
        {
            get => position;
            set { if (value < 0 || value > buffer.Length) throw new ArgumentOutOfRangeException(nameof(value)); position = value; }
        }

        void Ensure(int more)
        {
            if (position + more <= buffer.Length) return;
            Array.Resize(ref buffer, Math.Max(buffer.Length * 2, position + more));
        }

        void Put(ulong bits, int size)
        {
            Ensure(size);
            for (int i = 0; i < size; i++) buffer[position++] = (byte)(bits >> (8 * i));
        }

        public void WriteByte(byte value) => Put(value, 1);
        public void WriteBool(bool value) => Put(value ? 1UL : 0UL, 1);
        public void WriteInt(int value) => Put((uint)value, 4);
        public void WriteFloat(float value) => Put((uint)BitConverter.SingleToInt32Bits(value), 4);

        public void WriteBytes(byte[] data, int offset, int count)
        {
            Ensure(count);
            Array.Copy(data, offset, buffer, position, count);
            position += count;
        }

        /// <summary>
        /// Strings are written as a 4-byte length (-1 for null) followed by the UTF-8 bytes. Mirror
        /// writes a 2-byte length plus one (0 for null), so these bytes do not match Mirror's
        /// format.
        /// </summary>
        public void WriteString(string value)
        {
            if (value == null) { WriteInt(-1); return; }
            byte[] bytes = Encoding.UTF8.GetBytes(value);
            WriteInt(bytes.Length);
            WriteBytes(bytes, 0, bytes.Length);
        }

        /// <summary>
        /// Only these primitive types and string have writers here, and any other type throws.
        /// Mirror also writes Unity types such as Vector3, as well as types it generates writers
        /// for.
        /// </summary>
        public void Write<T>(T value)
        {
            object o = value;
            Type t = typeof(T);
            if (t == typeof(string)) WriteString((string)o);
            else if (t == typeof(int)) WriteInt((int)o);
            else if (t == typeof(float)) WriteFloat((float)o);
            else if (t == typeof(bool)) WriteBool((bool)o);
            else if (t == typeof(byte)) WriteByte((byte)o);
            else if (t == typeof(sbyte)) Put((byte)(sbyte)o, 1);
            else if (t == typeof(short)) Put((ushort)(short)o, 2);
            else if (t == typeof(ushort)) Put((ushort)o, 2);
            else if (t == typeof(char)) Put((char)o, 2);
            else if (t == typeof(uint)) Put((uint)o, 4);
            else if (t == typeof(long)) Put((ulong)(long)o, 8);
            else if (t == typeof(ulong)) Put((ulong)o, 8);
            else if (t == typeof(double)) Put((ulong)BitConverter.DoubleToInt64Bits((double)o), 8);
            else throw new InvalidOperationException($"NetworkWriter.Write<{t.FullName}>: no writer for this type");
        }

        public byte[] ToArray()
        {
            var copy = new byte[position];
            Array.Copy(buffer, copy, position);
            return copy;
        }


        public override string ToString() => $"[{BitConverter.ToString(buffer, 0, position)} @ {position}]";
    }

    public class NetworkReader
    {
        readonly ArraySegment<byte> data;

        public NetworkReader(byte[] bytes) : this(new ArraySegment<byte>(bytes)) { }
        public NetworkReader(ArraySegment<byte> segment) { data = segment; }

        int position;
        public int Position
        {
            get => position;
            set { if (value < 0 || value > data.Count) throw new ArgumentOutOfRangeException(nameof(value)); position = value; }
        }
        public int Remaining => data.Count - Position;

        void Need(int size)
        {
            if (size > Remaining) throw new EndOfStreamException($"NetworkReader: {size} bytes wanted at position {Position}, {Remaining} left");
        }

        ulong Take(int size)
        {
            Need(size);
            ulong bits = 0;
            for (int i = 0; i < size; i++) bits |= (ulong)data.Array[data.Offset + position++] << (8 * i);
            return bits;
        }

        public byte ReadByte() => (byte)Take(1);
        public bool ReadBool() => Take(1) != 0;
        public int ReadInt() => (int)(uint)Take(4);
        public float ReadFloat() => BitConverter.Int32BitsToSingle((int)(uint)Take(4));

        public byte[] ReadBytes(int count)
        {
            if (count < 0) throw new InvalidDataException($"NetworkReader: negative byte count {count}");
            Need(count);
            var bytes = new byte[count];
            Array.Copy(data.Array, data.Offset + Position, bytes, 0, count);
            Position += count;
            return bytes;
        }

        public string ReadString()
        {
            int length = ReadInt();
            if (length == -1) return null;
            return Encoding.UTF8.GetString(ReadBytes(length));
        }

        public T Read<T>()
        {
            Type t = typeof(T);
            object o;
            if (t == typeof(string)) o = ReadString();
            else if (t == typeof(int)) o = ReadInt();
            else if (t == typeof(float)) o = ReadFloat();
            else if (t == typeof(bool)) o = ReadBool();
            else if (t == typeof(byte)) o = ReadByte();
            else if (t == typeof(sbyte)) o = (sbyte)(byte)Take(1);
            else if (t == typeof(short)) o = (short)(ushort)Take(2);
            else if (t == typeof(ushort)) o = (ushort)Take(2);
            else if (t == typeof(char)) o = (char)Take(2);
            else if (t == typeof(uint)) o = (uint)Take(4);
            else if (t == typeof(long)) o = (long)Take(8);
            else if (t == typeof(ulong)) o = Take(8);
            else if (t == typeof(double)) o = BitConverter.Int64BitsToDouble((long)Take(8));
            else throw new InvalidOperationException($"NetworkReader.Read<{t.FullName}>: no reader for this type");
            return (T)o;
        }
    }
}
