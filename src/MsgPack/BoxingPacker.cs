/*
 * Converts object graphs to MessagePack and back without a schema. Pack dispatches on runtime
 * type: nil, eleven primitive types, string, byte[], IDictionary and arrays, recursing into
 * containers and throwing NotSupportedException for anything else. Unpack reads one complete value
 * per call from a MsgPackReader and recurses for arrays and maps. It yields boxed numbers,
 * booleans, byte[] for raw data, object[] and Dictionary<object, object>.
 */
using System;
using System.IO;
using System.Reflection;
using System.Collections;
using System.Collections.Generic;


namespace MsgPack
{

/// <summary>
/// Packs nulls, boxed primitives, strings, byte arrays, dictionaries and arrays; unpacks into boxed numbers, byte arrays,
/// object arrays and Dictionary&lt;object, object&gt;.
/// </summary>
public class BoxingPacker
{
    /// <summary>
    /// Holds the open definition KeyValuePair&lt;,&gt;, so an element type such as
    /// KeyValuePair&lt;string, int&gt; also matches the check in Pack.
    /// </summary>
    private static Type KeyValuePairDefinitionType;
    
       static BoxingPacker () 
       {
            KeyValuePairDefinitionType = typeof(KeyValuePair<object, object>).GetGenericTypeDefinition();
       }

	public void Pack(Stream strm, object o)
	{
		var writer = new MsgPackWriter(strm);
		Pack(writer, o);
	}

	public byte[] Pack(object o)
	{
		byte[] buf;
		// ToArray returns exactly the bytes written by Pack, independent of the stream's capacity.
		using (var strm = new MemoryStream()) {
			Pack(strm, o);
			buf = strm.ToArray();
		}
		return buf;
	}

	void Pack(MsgPackWriter writer, object o)
	{
        if (o == null) {
            writer.WriteNil();
            return;
        }
        
        var t = o.GetType();
        
        // Char, IntPtr and UIntPtr are primitive types but are not listed, so they reach the
        // NotSupportedException.
        if (t.IsPrimitive)
        {
            if (t.Equals(typeof(Int32)))
            {
                writer.Write((Int32)o);
            }
            else if (t.Equals(typeof(UInt32)))
            {
                writer.Write((UInt32)o);
            }
            else if (t.Equals(typeof(Single)))
            {
                writer.Write((Single)o);
            }
            else if (t.Equals(typeof(Double)))
            {
                writer.Write((Double)o);
            }
            else if (t.Equals(typeof(Int64)))
            {
                writer.Write((Int64)o);
            }
            else if (t.Equals(typeof(UInt64)))
            {
                writer.Write((UInt64)o);
            }
            else if (t.Equals(typeof(Boolean)))
            {
                writer.Write((Boolean)o);
            }
            else if (t.Equals(typeof(Byte)))
            {
                writer.Write((Byte)o);
            }
            else if (t.Equals(typeof(SByte)))
            {
                writer.Write((SByte)o);
            }
            else if (t.Equals(typeof(Int16)))
            {
                writer.Write((Int16)o);
            }
            else if (t.Equals(typeof(UInt16)))
            {
                writer.Write((UInt16)o);
            }
            else
            {
                throw new NotSupportedException();
            }            
            return;
        }
        
        if (o is string) {
            writer.Write((string)o);
            return;
        }

        // Tested before the array branch so that a byte[] is packed as raw data rather than as an
        // array of small integers.
        if (o is byte[]) {
            writer.Write((byte[])o);
            return;
        }

		// Writes a map header of dict.Count, then a key and a value for each entry, in the
		// dictionary's enumeration order.
		var dict = o as IDictionary;
        if (dict != null) {
            writer.WriteMapHeader(dict.Count);
            foreach (DictionaryEntry de in dict) {
                Pack(writer, de.Key);
                Pack(writer, de.Value);
            }
            return;
        }
        
        if (t.IsArray) {
            var arr = (Array)o;
            var et = t.GetElementType();
            // For example, a KeyValuePair<string, int>[] of length 2 writes map header 2 followed
            // by key, value, key, value, read through reflection.
            if ( et.IsGenericType && et.GetGenericTypeDefinition().Equals(KeyValuePairDefinitionType)){
                var kp = et.GetProperty("Key");
                var vp = et.GetProperty("Value");
                writer.WriteMapHeader(arr.Length);
                for (int i = 0; i < arr.Length; i++) {
                    object item = (object)arr.GetValue(i);
                    Pack(writer, kp.GetValue(item, null));
                    Pack(writer, vp.GetValue(item, null));
                }
            } else {
                writer.WriteArrayHeader(arr.Length);
                for (int i = 0; i < arr.Length; i++) {
                    Pack(writer, arr.GetValue(i));
                }
            }
            return;
        }
        // Types such as List<T> are neither IDictionary nor arrays, so they end here.
        throw new NotSupportedException();
	}


	public object Unpack(Stream strm)
	{
		var reader = new MsgPackReader(strm);
		return Unpack(reader);
	}

	public object Unpack(byte[] buf, int offset, int size)
	{
		using (var strm = new MemoryStream(buf, offset, size)) {
			return Unpack(strm);
		}
	}

	public object Unpack(byte[] buf)
	{
		return Unpack(buf, 0, buf.Length);
	}

	public object Unpack(MsgPackReader reader)
	{
		// Read returning false means no value is left to read.
		if (!reader.Read())
			throw new FormatException();

		switch (reader.Type) {

			case TypePrefixes.Nil:
				return null;

			case TypePrefixes.PositiveFixNum:
			case TypePrefixes.NegativeFixNum:
			case TypePrefixes.Int8:
			case TypePrefixes.Int16:
			case TypePrefixes.Int32:
				return reader.ValueSigned;

			case TypePrefixes.Int64:
				return reader.ValueSigned64;

			case TypePrefixes.UInt8:
			case TypePrefixes.UInt16:
			case TypePrefixes.UInt32:
				return reader.ValueUnsigned;

			case TypePrefixes.UInt64:
				return reader.ValueUnsigned64;

			case TypePrefixes.True:
				return true;

			case TypePrefixes.False:
				return false;

			case TypePrefixes.Float:
				return reader.ValueFloat;

			case TypePrefixes.Double:
				return reader.ValueDouble;

			// Packed strings also come back through this path as byte[], not as string.
			case TypePrefixes.FixRaw:
			case TypePrefixes.Raw16:
			case TypePrefixes.Raw32:
				return ReadRaw(reader);

			case TypePrefixes.FixArray:
			case TypePrefixes.Array16:
			case TypePrefixes.Array32:
				// Length is the element count, and each element is read by a recursive call that
				// consumes from the same reader.
				long count = reader.Length;
				var array = new List<object>();
				for (long i = 0; i < count; ++i)
					array.Add(Unpack(reader));
				return array.ToArray();

			case TypePrefixes.FixMap:
			case TypePrefixes.Map16:
			case TypePrefixes.Map32:
				// Dictionary.Add throws on a duplicate key, and on a nil key because Unpack
				// returns null for nil.
				var dict = new Dictionary<object, object>();
				long from = reader.Length;
				for (long idx = 0; idx < from; ++idx) {
					var kobj = Unpack(reader);
					var vobj = Unpack(reader);
					dict.Add(kobj, vobj);
				}
				return dict;
		}

		// Any type prefix not handled above is rejected.
		throw new FormatException();
	}

	private static byte[] ReadRaw(MsgPackReader reader)
	{
		long remaining = reader.Length;
		using (var buffer = new MemoryStream()) {
			// The buffer is capped at 8192 bytes. For 20000 bytes with full reads, the chunks are
			// 8192, 8192 and 3616. A length of 0 gives an empty buffer, skips the loop and returns
			// an empty array.
			var chunk = new byte[(int)Math.Min(remaining, 8192L)];
			while (remaining > 0) {
				int read = reader.ReadValueRaw(chunk, 0, (int)Math.Min(remaining, (long)chunk.Length));
				// A read of zero bytes or fewer before the declared length is reached means the
				// data is truncated.
				if (read <= 0)
					throw new FormatException();
				buffer.Write(chunk, 0, read);
				remaining -= read;
			}
			return buffer.ToArray();
		}
	}

}

}
