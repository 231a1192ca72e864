/*
 * Reads values back from a memory stream in the layout SerializationOutput writes, starting from
 * the stream's beginning. Fixed-size values are read as BitConverter bytes in the machine's byte
 * order, and a short read throws SerializationException. The object overload takes the expected
 * type from the caller and recurses through enums, arrays, lists and [Serializable] types field by
 * field. Reads must therefore follow the exact order and types of the matching writes.
 */
using System;
using System.IO;
using System.Text;
using System.Collections.Generic;
using System.Reflection;

using UnityEngine;

// serializing individual objects from a bytestream
class SerializationInput {
    private MemoryStream stream;

    public SerializationInput(MemoryStream stream_) {
        stream = stream_;
        // Rewinding here lets a stream just filled by SerializationOutput be passed straight in.
        stream.Seek(0, SeekOrigin.Begin);
    }

    public MemoryStream GetStream() {
        return stream;
    }

    public void Serialize(out bool value) {
        // The zero-valued GetBytes call only sizes the buffer, one byte for bool; every
        // fixed-width overload below sizes its buffer the same way.
        byte[] buffer = BitConverter.GetBytes(false);
        if (stream.Read(buffer, 0, buffer.Length) == buffer.Length) {
            value = BitConverter.ToBoolean(buffer, 0);
        } else {
            throw new SerializationException();
        }
    }

    public void Serialize(out byte value) {
        // ReadByte returns -1 at the end of the stream, and that becomes an exception instead of a
        // value.
        int val = stream.ReadByte();
        if (val == -1) {
            throw new SerializationException();
        } else {
            value = (byte) val;
        }
    }

    public void Serialize(out sbyte value) {
        int val = stream.ReadByte();
        if (val == -1) {
            throw new SerializationException();
        } else {
            // The cast keeps the bit pattern, so 0xFF reads as -1, matching the writer's cast.
            value = (sbyte)val;
        }
    }

    public void Serialize(out short value) {
        byte[] buffer = BitConverter.GetBytes((short)0);
        if (stream.Read(buffer, 0, buffer.Length) == buffer.Length) {
            value = BitConverter.ToInt16(buffer, 0);
        } else {
            throw new SerializationException();
        }
    }

	public void Serialize(out UInt16 value) {
		byte[] buffer = BitConverter.GetBytes((UInt16)0);
		if (stream.Read(buffer, 0, buffer.Length) == buffer.Length) {
			value = BitConverter.ToUInt16(buffer,0);
		} else {
			throw new SerializationException();
		}
	}

    public void Serialize(out int value) {
        byte[] buffer = BitConverter.GetBytes(0);
        if (stream.Read(buffer, 0, buffer.Length) == buffer.Length) {
            value = BitConverter.ToInt32(buffer, 0);
        } else {
            throw new SerializationException();
        }
    }

    public void Serialize(out uint value) {
        byte[] buffer = BitConverter.GetBytes((uint)0);
        if (stream.Read(buffer, 0, buffer.Length) == buffer.Length) {
            value = BitConverter.ToUInt32(buffer, 0);
        } else {
            throw new SerializationException();
        }
    }

    public void Serialize(out long value) {
        byte[] buffer = BitConverter.GetBytes((long)0);
        if (stream.Read(buffer, 0, buffer.Length) == buffer.Length) {
            value = BitConverter.ToInt64(buffer, 0);
        } else {
            throw new SerializationException();
        }
    }

    public void Serialize(out ulong value) {
        byte[] buffer = BitConverter.GetBytes((ulong)0);
        if (stream.Read(buffer, 0, buffer.Length) == buffer.Length) {
            value = BitConverter.ToUInt64(buffer, 0);
        } else {
            throw new SerializationException();
        }
    }

    public void Serialize(out float value) {
        byte[] buffer = BitConverter.GetBytes((float)0.0);
        if (stream.Read(buffer, 0, buffer.Length) == buffer.Length) {
            value = BitConverter.ToSingle(buffer, 0);
        } else {
            throw new SerializationException();
        }
    }

    public void Serialize(out double value) {
        byte[] buffer = BitConverter.GetBytes(0.0);
        if (stream.Read(buffer, 0, buffer.Length) == buffer.Length) {
            value = BitConverter.ToDouble(buffer, 0);
        } else {
            throw new SerializationException();
        }
    }

	/// <summary>
	/// Strings carry a two-byte length and then UTF-8 bytes; the writer's short and this ushort
	/// share the same two bytes, so a 40000-byte string reads back as 40000, and zero length gives
	/// an empty string.
	/// </summary>
	public void Serialize(out string value) {
        ushort strLen = 0;
        Serialize(out strLen);
        byte[] buffer = new byte[strLen];
        if (stream.Read(buffer, 0, buffer.Length) == buffer.Length) {
            value = Encoding.UTF8.GetString(buffer);
        } else {
            throw new SerializationException();
        }
    }
    /// <summary>
    /// Every value starts with a one-byte presence flag; when it is false nothing else is read and
    /// o stays null, even for a value type.
    /// </summary>
    public void Serialize(out object o, Type type = null) {
        o = null;
        bool notNull;
        Serialize(out notNull);
        if (notNull) {
            if (type == typeof(bool)) {
                bool value;
                Serialize(out value);
                o = value;
            } else if (type == typeof(byte)) {
                byte value;
                Serialize(out value);
                o = value;
            } else if (type == typeof(sbyte)) {
                sbyte value;
                Serialize(out value);
                o = value;
            } else if (type == typeof(short)) {
                short value;
                Serialize(out value);
                o = value;
			} else if(type == typeof(UInt16)) {
				UInt16 value;
				Serialize(out value);
				o = value;
			} else if (type == typeof(int)) {
                int value;
                Serialize(out value);
                o = value;
            } else if (type == typeof(uint)) {
                uint value;
                Serialize(out value);
                o = value;
            } else if (type == typeof(long)) {
                long value;
                Serialize(out value);
                o = value;
            } else if (type == typeof(ulong)) {
                ulong value;
                Serialize(out value);
                o = value;
            } else if (type == typeof(float)) {
                float value;
                Serialize(out value);
                o = value;
            } else if (type == typeof(double)) {
                double value;
                Serialize(out value);
                o = value;
            } else if (type == typeof(string)) {
                string value;
                Serialize(out value);
                o = value;
            } else if (type.IsEnum) {
                object value;
                Serialize(out value, Enum.GetUnderlyingType(type));
                o = Enum.ToObject(type, value);
            } else if (type.IsArray) {
                // Arrays and lists carry a ushort count, which caps them at 65535 elements, and
                // each element has its own presence flag.
                ushort size;
				Serialize (out size);
                o = Array.CreateInstance(type.GetElementType(), (int)size);

                Array typedObject = o as Array;
                for (int i = 0; i < size; i++) {
					object element;
					Serialize (out element, type.GetElementType ());
                    typedObject.SetValue(element, i);
                }
            } else if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>)) {
                ushort size;
                Serialize(out size);
                o = Activator.CreateInstance(typeof(List<>).MakeGenericType(new Type[] { type.GetGenericArguments()[0] }));

                System.Collections.IList typedObject = o as System.Collections.IList;
                for( int i=0; i<size; i++) {
                    object element;
                    Serialize(out element, type.GetGenericArguments()[0]);
                    typedObject.Add(element);
                }
            } else if (type.GetCustomAttributes(typeof(SerializableAttribute), false).Length > 0) {
				// Reference types carry a ushort type id that replaces the declared type, so the
				// registry decides the concrete type created; structs carry no id. Activator needs
				// a public parameterless constructor.
				if (!type.IsValueType) {
                    ushort id;
                    Serialize(out id);
                    type = SerializableTypeRegistry.GetTypeById(id);
                }
                o = Activator.CreateInstance(type);

                // beware: there are no guarantees as to the order in which GetFields enumerates
                foreach (FieldInfo info in type.GetFields(BindingFlags.Instance | BindingFlags.Public)) {
                    if (Attribute.GetCustomAttribute(info, typeof(NonSerializedAttribute)) == null) {
                        object value;
                        Serialize(out value, info.FieldType);
                        // For a struct, o holds a boxed copy, so SetValue updates that box, and
                        // the box is what is returned.
                        info.SetValue(o, value);
                    }
                }

                // beware: there are no guarantees as to the order in which GetFields enumerates
                foreach (FieldInfo info in type.GetFields(BindingFlags.Instance | BindingFlags.NonPublic)) {
                    if (Attribute.GetCustomAttribute(info, typeof(SerializeField)) != null) {
                        object value;
                        Serialize(out value, info.FieldType);
                        info.SetValue(o, value);
                    }
                }
            } else {
				// Reached for any type that matches no branch above.
				Debug.LogError ("Serialization Exception o:" + o + " Type : " + type);
                throw new SerializationException();
            }
        }
    }

    /// <summary>
    /// Convenience form that returns the boxed value; the caller casts it to the requested type
    /// unless it is null.
    /// </summary>
    public object Serialize(Type type) {
        object ret;
        Serialize(out ret, type);
        return ret;
    }
	
	/// <summary>
	/// Raw byte arrays use an int length and no presence flag, unlike a byte[] read through the
	/// object overload, which has a ushort count and a flag per element; a negative length makes
	/// the allocation throw OverflowException.
	/// </summary>
	public void Serialize(out byte[] buffer) {
		int bufferLength = 0;
		Serialize(out bufferLength);
		
		buffer = new byte[bufferLength];
		
		if (stream.Read(buffer, 0, buffer.Length) != buffer.Length) {
			throw new SerializationException();
		}
	}

}
