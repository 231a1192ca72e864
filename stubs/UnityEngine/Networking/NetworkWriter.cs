// Stand-in for UnityEngine.Networking.NetworkWriter/NetworkReader (UNET, not the real library):
// little-endian primitives, packed integers (7 bits per byte, high bit = more follows) and
// length-prefixed UTF-8 strings, into and out of a byte buffer.
using System;
using System.IO;
using System.Text;

namespace UnityEngine.Networking
{
	public class NetworkWriter
	{
		readonly MemoryStream stream = new MemoryStream();
		readonly BinaryWriter writer;

		public NetworkWriter() { writer = new BinaryWriter(stream); }

		public byte[] ToArray() { return stream.ToArray(); }

		public void Write(byte value) { writer.Write(value); }
		public void Write(bool value) { writer.Write(value); }
		public void Write(short value) { writer.Write(value); }
		public void Write(ushort value) { writer.Write(value); }
		public void Write(int value) { writer.Write(value); }
		public void Write(uint value) { writer.Write(value); }
		public void Write(long value) { writer.Write(value); }
		public void Write(ulong value) { writer.Write(value); }
		public void Write(float value) { writer.Write(value); }
		public void Write(double value) { writer.Write(value); }
		public void Write(Vector3 value) { writer.Write(value.x); writer.Write(value.y); writer.Write(value.z); }

		/// <summary>A null string is written like an empty one.</summary>
		public void Write(string value)
		{
			// A string's byte count is written here as a packed integer, unlike UNET, which writes
			// it as a 16-bit count.
			byte[] bytes = Encoding.UTF8.GetBytes(value ?? "");
			WritePackedUInt32((uint)bytes.Length);
			writer.Write(bytes);
		}

		public void WritePackedUInt32(uint value) { WritePackedUInt64(value); }
		/// <summary>
		/// This uses seven bits per byte, low group first, with the high bit meaning more follows,
		/// so 300 gives 0xAC then 0x02. UNET packs differently, in one byte for values up to 240,
		/// so these bytes do not match the engine's.
		/// </summary>
		public void WritePackedUInt64(ulong value)
		{
			while (value >= 0x80)
			{
				writer.Write((byte)(value | 0x80));
				value >>= 7;
			}
			writer.Write((byte)value);
		}
	}

	public class NetworkReader
	{
		readonly BinaryReader reader;

		public NetworkReader(byte[] buffer) { reader = new BinaryReader(new MemoryStream(buffer)); }

		public byte ReadByte() { return reader.ReadByte(); }
		public bool ReadBoolean() { return reader.ReadBoolean(); }
		public short ReadInt16() { return reader.ReadInt16(); }
		public ushort ReadUInt16() { return reader.ReadUInt16(); }
		public int ReadInt32() { return reader.ReadInt32(); }
		public uint ReadUInt32() { return reader.ReadUInt32(); }
		public long ReadInt64() { return reader.ReadInt64(); }
		public ulong ReadUInt64() { return reader.ReadUInt64(); }
		public float ReadSingle() { return reader.ReadSingle(); }
		public double ReadDouble() { return reader.ReadDouble(); }
		public Vector3 ReadVector3() { return new Vector3(reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle()); }
		public string ReadString() { return Encoding.UTF8.GetString(reader.ReadBytes((int)ReadPackedUInt32())); }

		public uint ReadPackedUInt32()
		{
			ulong value = ReadPackedUInt64();
			if (value > uint.MaxValue) throw new IndexOutOfRangeException("ReadPackedUInt32() failure: " + value);
			return (uint)value;
		}
		public ulong ReadPackedUInt64()
		{
			ulong value = 0;
			for (int shift = 0; ; shift += 7)
			{
				byte b = reader.ReadByte();
				value |= (ulong)(b & 0x7F) << shift;
				if ((b & 0x80) == 0) return value;
			}
		}
	}
}
