/*
 * Writes values into its own growing memory stream in the layout SerializationInput reads, using
 * BitConverter bytes in the machine's byte order. The object overload picks a branch from the
 * value's runtime type and writes a presence flag first. It then recurses through enums, arrays,
 * lists and [Serializable] types, so the reader must ask for the same types in the same order.
 */
using System;
using System.IO;
using System.Text;
using System.Collections.Generic;
using System.Reflection;

using UnityEngine;

// serializing individual objects into a bytestream

class SerializationOutput {
    private MemoryStream stream;
    
    public SerializationOutput() {
        stream = new MemoryStream();

	}
    /// <summary>
    /// The stream's position is left at the end of the written data; SerializationInput rewinds it.
    /// </summary>
    public MemoryStream GetStream() {
        return stream;
    }
	
	public void Serialize(bool value) {
		byte [] buffer = BitConverter.GetBytes(value);
		stream.Write(buffer, 0, buffer.Length);
	}

	public void Serialize(byte value) {
		stream.WriteByte(value);
	}
	
	/// <summary>
	/// The cast keeps the bit pattern, so -1 is written as 0xFF.
	/// </summary>
	public void Serialize(sbyte value) {
		stream.WriteByte((byte)value);
	}
	
	public void Serialize(short value) {
		byte [] buffer = BitConverter.GetBytes(value);
		stream.Write(buffer, 0, buffer.Length);
	}
	
	public void Serialize(UInt16 value) {
		byte [] buffer = BitConverter.GetBytes(value);
		stream.Write(buffer, 0, buffer.Length);		
	}
	
	public void Serialize(int value) {
		byte [] buffer = BitConverter.GetBytes(value);
		stream.Write(buffer, 0, buffer.Length);
	}
	
	public void Serialize(uint value) {
		byte [] buffer = BitConverter.GetBytes(value);
		stream.Write(buffer, 0, buffer.Length);
	}
	
	public void Serialize(long value) {
		byte [] buffer = BitConverter.GetBytes(value);
		stream.Write(buffer, 0, buffer.Length);                        		
	}
	
	public void Serialize(ulong value) {
		byte [] buffer = BitConverter.GetBytes(value);
		stream.Write(buffer, 0, buffer.Length);
	}
	
	public void Serialize(float value) {
		byte [] buffer = BitConverter.GetBytes(value);
		stream.Write(buffer, 0, buffer.Length);
	}
	
	public void Serialize(double value) {
		byte [] buffer = BitConverter.GetBytes(value);
		stream.Write(buffer, 0, buffer.Length);
	}
	
	public void Serialize(string s) {
		byte[] strBytes = Encoding.UTF8.GetBytes(s);
        // The length goes out as two bytes; lengths above 32767 wrap to a negative short but keep
        // the same bytes, which the reader takes as unsigned.
        Serialize((short)strBytes.Length);
        stream.Write(strBytes, 0, strBytes.Length);
    }
    public void Serialize(object o) {
        // The flag is one byte, and a null value writes nothing more.
        Serialize(o != null);
        if (o != null) {
            if (o.GetType() == typeof(bool))
            {
                Serialize((bool)o);
            } else if (o.GetType() == typeof(byte))
            {
                Serialize((byte)o);
            } else if (o.GetType() == typeof(sbyte))
            {
                Serialize((sbyte)o);
            } else if (o.GetType() == typeof(short))
            {
                Serialize((short)o);
			} else if(o.GetType() == typeof(UInt16)) {
				Serialize((UInt16)o);
			} else if (o.GetType() == typeof(int))
			{
                Serialize((int)o);
            } else if (o.GetType() == typeof(uint))
            {
                Serialize((uint)o);
            } else if (o.GetType() == typeof(long))
            {
                Serialize((long)o);
            } else if (o.GetType() == typeof(ulong))
            {
                Serialize((ulong)o);
            } else if (o.GetType() == typeof(float))
            {
                Serialize((float)o);
            } else if (o.GetType() == typeof(double))
            {
                Serialize((double)o);
            } else if (o.GetType() == typeof(string))
			{
                Serialize((string)o);
            } else if (o.GetType().IsEnum) {
                // The boxed underlying value passes back through this overload and writes a second
                // presence flag before the number, as the reader expects.
                Serialize(Convert.ChangeType(o, Enum.GetUnderlyingType(o.GetType())));
            } else if (o.GetType().IsArray) {
                Array typedObject = o as Array;
                // The count is cast to ushort, and each element then goes through this overload
                // with its own flag.
                Serialize((ushort)typedObject.Length);
                foreach (object element in typedObject) {
                    Serialize(element);
                }
            } else if (o.GetType().IsGenericType && o.GetType().GetGenericTypeDefinition() == typeof(List<>)) {
                System.Collections.IList typedObject = o as System.Collections.IList;
                Serialize((ushort)typedObject.Count);
                foreach (object element in typedObject) {
                    Serialize(element);
                }
            } else if (o.GetType().GetCustomAttributes(typeof(SerializableAttribute), false).Length > 0) {
                // Only classes get a type id from the registry, which the reader uses to choose
                // the concrete type; a struct is written as its fields only.
                if (!o.GetType().IsValueType) {
                    ushort id = SerializableTypeRegistry.GetIdByType(o.GetType());
                    Serialize(id);
                }
                // beware: there are no guarantees as to the order in which GetFields enumerates
                foreach (FieldInfo info in o.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public)) {
                    if (Attribute.GetCustomAttribute(info, typeof(NonSerializedAttribute)) == null) {
                        Serialize(info.GetValue(o));
                    }
                }
                // beware: there are no guarantees as to the order in which GetFields enumerates
                foreach (FieldInfo info in o.GetType().GetFields(BindingFlags.Instance | BindingFlags.NonPublic)) {
                    if (Attribute.GetCustomAttribute(info, typeof(SerializeField)) != null) {
                        Serialize(info.GetValue(o));
                    }
                }
            } else {
                // A type that matches no branch stops serialization with an exception after the
                // value is logged.
                Debug.LogError("Serialization Exception: " + o);
                throw new SerializationException();
            }
        }
    }
	/// <summary>
	/// Raw arrays take an int length prefix and no presence flag; the overload is chosen at compile
	/// time, so a byte[] passed as object takes the array branch instead.
	/// </summary>
	public void Serialize(byte[] buffer) {
		int bufferLength = buffer.Length;
		Serialize(bufferLength);

		stream.Write(buffer, 0, buffer.Length);
	}
}
