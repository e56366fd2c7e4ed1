/*
 * Helpers for reading and writing the game's JSON: field checks, dictionary and set conversion in
 * full or as a diff against a reference, enum and time conversion, and a binary file format. Diffs
 * list only added or changed entries and never mark removals. The binary form is UTF-8 JSON text
 * that is gzip-compressed, byte-reversed and XOR-masked by index, and DecompressBlob undoes these
 * steps in reverse order. LoadTextOrBinaryJson accepts either plain JSON text or that binary form.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Ionic.Zlib;

public class SerializationUtils
{
	public static void EnsureFieldsExist(JSONObject jsonObject, params string[] fields)
	{
		if (!jsonObject.IsObject || !jsonObject.HasFields(fields))
		{
			throw new MessageParsingException();
		}
	}

	/// <summary>
	/// Leaves field unchanged when the key is absent, so callers keep their defaults.
	/// </summary>
	public static void ReadIfExists(JSONObject jsonObject, ref float field, string key)
	{
		if (jsonObject.HasField(key))
		{
			field = jsonObject.GetField(key).n;
		}
	}

	public static void ReadIfExists(JSONObject jsonObject, ref int field, string key)
	{
		if (jsonObject.HasField(key))
		{
			field = (int)jsonObject.GetField(key).n;
		}
	}

	public static JSONObject SerializeDiffFromDictionary<TKey, TValue>(Dictionary<TKey, TValue> source, Dictionary<TKey, TValue> reference) where TValue : ISerializeJSON<TValue>, new()
	{
		JSONObject jSONObject = new JSONObject(JSONObject.Type.OBJECT);
		foreach (KeyValuePair<TKey, TValue> item in source)
		{
			TValue value = default(TValue);
			// Entries that exist in the reference are diffed against it, and new entries are
			// written in full. A result with a null or empty list, such as the empty object
			// SerializeDiff returns for an unchanged entry, is left out.
			JSONObject jSONObject2 = ((reference != null && reference.TryGetValue(item.Key, out value)) ? item.Value.SerializeDiff(value) : item.Value.Serialize());
			if (jSONObject2.list != null && jSONObject2.list.Count > 0)
			{
				jSONObject.AddField(item.Key.ToString(), jSONObject2);
			}
		}
		return jSONObject;
	}

	public static void DeserializeToValueDictionary<TKey, TValue>(JSONObject source, Dictionary<TKey, TValue> target, Func<string, TKey> parseKey, Func<JSONObject, TValue> getElem)
	{
		// target is cleared first, so it ends up holding only the parsed entries, and a JSON null
		// source leaves it empty.
		target.Clear();
		if (source.type == JSONObject.Type.NULL)
		{
			return;
		}
		foreach (KeyValuePair<string, JSONObject> item in source)
		{
			TKey index;
			try
			{
				// Keys that parseKey rejects with ArgumentException, such as unknown enum names
				// from ParseEnumKey, are skipped. Other exceptions propagate.
				index = parseKey(item.Key);
			}
			catch (ArgumentException)
			{
				if (SingletonManager.debug)
				{
					UnityEngine.Debug.LogError("Failed to deserialize " + item + " to " + typeof(TKey));
				}
				continue;
			}
			target[index] = getElem(item.Value);
		}
	}

	public static void DeserializeToDictionary<TKey, TValue>(JSONObject source, Dictionary<TKey, TValue> target, Func<string, TKey> parseKey) where TValue : ISerializeJSON<TValue>, new()
	{
		DeserializeToValueDictionary(source, target, parseKey, delegate(JSONObject elem)
		{
			TValue value = new TValue();
			value.Deserialize(elem);
			return value;
		});
	}

	public static JSONObject SerializeFromValueDictionary<TKey, TValue>(Dictionary<TKey, TValue> source, Func<TValue, JSONObject> serializeElem)
	{
		return SerializeDiffFromValueDictionary(source, null, serializeElem);
	}

	public static JSONObject SerializeDiffFromValueDictionary<TKey, TValue>(Dictionary<TKey, TValue> source, Dictionary<TKey, TValue> reference, Func<TValue, JSONObject> serializeElem)
	{
		JSONObject jSONObject = new JSONObject(JSONObject.Type.OBJECT);
		foreach (KeyValuePair<TKey, TValue> item in source)
		{
			TValue value = default(TValue);
			// An entry is skipped only when the reference has the same key with an Equals value.
			if (reference != null && reference.TryGetValue(item.Key, out value) && item.Value.Equals(value))
			{
				continue;
			}
			jSONObject.AddField(item.Key.ToString(), serializeElem(item.Value));
		}
		return jSONObject;
	}

	public static void DeserializeToSet<TValue>(JSONObject source, HashSet<TValue> target, Func<JSONObject, TValue> getElem)
	{
		target.Clear();
		if (source.type == JSONObject.Type.NULL)
		{
			return;
		}
		foreach (JSONObject item in source.list)
		{
			try
			{
				// A failing element is logged and dropped, and the rest of the list is still read.
				TValue item2 = getElem(item);
				target.Add(item2);
			}
			catch (ArgumentException)
			{
				UnityEngine.Debug.LogError("Failed to deserialize " + item + " to " + typeof(TValue));
			}
		}
	}

	public static JSONObject SerializeDiffFromSet<TValue>(HashSet<TValue> source, HashSet<TValue> reference, Func<TValue, JSONObject> serializeElem)
	{
		HashSet<TValue> hashSet = new HashSet<TValue>(source);
		if (reference != null)
		{
			// Only additions survive: source {1, 2, 3} and reference {2} produce [1, 3].
			hashSet.ExceptWith(reference);
		}
		JSONObject jSONObject = new JSONObject(JSONObject.Type.ARRAY);
		foreach (TValue item in hashSet)
		{
			jSONObject.Add(serializeElem(item));
		}
		return jSONObject;
	}

	public static TEnum ParseEnumKey<TEnum>(string key)
	{
		// Enum.Parse is case-sensitive here and throws ArgumentException for unknown names, which
		// the dictionary and set readers catch.
		return (TEnum)Enum.Parse(typeof(TEnum), key);
	}

	public static string ParseStringKey(string key)
	{
		return key;
	}

	public static TEnum ReadEnum<TEnum>(JSONObject jsonObject)
	{
		return ParseEnumKey<TEnum>(jsonObject.str);
	}

	public static void StoreEnumIfValid<TEnum>(JSONObject jsonObject, ref TEnum target)
	{
		try
		{
			// An unknown name, or a null string, leaves target unchanged, because
			// ArgumentNullException derives from ArgumentException.
			target = ParseEnumKey<TEnum>(jsonObject.str);
		}
		catch (ArgumentException)
		{
		}
	}

	public static JSONObject CreateNameObject<TValue>(TValue value)
	{
		return JSONObject.CreateStringObject(value.ToString());
	}

	public static string WriteUtcTime(DateTime dateTime)
	{
		return dateTime.Ticks.ToString();
	}

	public static DateTime ReadUtcTime(string utcString)
	{
		// A null string means the current time. Otherwise the text is read as the tick count that
		// WriteUtcTime wrote, tagged as UTC.
		return (utcString == null) ? DateTime.UtcNow : new DateTime(long.Parse(utcString), DateTimeKind.Utc);
	}

	public static byte[] CompressBlob(byte[] input)
	{
		MemoryStream memoryStream = new MemoryStream();
		using (GZipStream gZipStream = new GZipStream(memoryStream, CompressionMode.Compress, CompressionLevel.BestSpeed))
		{
			gZipStream.Write(input, 0, input.Length);
		}
		byte[] blob = memoryStream.ToArray();
		ReverseArray(blob);
		for (int i = 0; i < blob.Length; i++)
		{
			// The mask depends only on the index, and applying the same XOR twice restores each
			// byte. That is why DecompressBlob runs this loop first and then reverses the array.
			blob[i] ^= (byte)(i * 7919 >> 4);
		}
		return blob;
	}

	public static byte[] DecompressBlob(byte[] blob)
	{
		// Works in place: the caller's blob array is unmasked and reversed by this call.
		for (int i = 0; i < blob.Length; i++)
		{
			blob[i] ^= (byte)(i * 7919 >> 4);
		}
		ReverseArray(blob);
		GZipStream gZipStream = new GZipStream(new MemoryStream(blob), CompressionMode.Decompress);
		byte[] buffer = new byte[65536];
		List<byte> bytes = new List<byte>();
		try
		{
			int read;
			do
			{
				read = gZipStream.Read(buffer, 0, 65536);
				for (int j = 0; j < read; j++)
				{
					bytes.Add(buffer[j]);
				}
			}
			while (read > 0);
		}
		catch
		{
			// Any decompression error yields an empty array rather than partial data.
			bytes.Clear();
		}
		return bytes.ToArray();
	}

	public static byte[] JsonToBinary(JSONObject jsonObject)
	{
		return CompressBlob(Encoding.UTF8.GetBytes(jsonObject.ToString()));
	}

	public static JSONObject BinaryToJson(byte[] blob)
	{
		try
		{
			return new JSONObject(Encoding.UTF8.GetString(DecompressBlob(blob)));
		}
		catch
		{
			return new JSONObject();
		}
	}

	public static JSONObject LoadTextOrBinaryJson(string path, bool allowText = true)
	{
		string text = File.ReadAllText(path);
		// A file whose first character is '{' is read as text JSON when allowText is set. Text
		// that parses to no fields falls through to binary decoding, and with allowText false such
		// a file gives an empty object.
		if (text.Length > 0 && text[0] == '{')
		{
			if (allowText)
			{
				JSONObject jSONObject = new JSONObject(text);
				if (jSONObject.Count > 0)
				{
					return jSONObject;
				}
			}
			else
			{
				return new JSONObject();
			}
		}
		return BinaryToJson(File.ReadAllBytes(path));
	}

	public static void ReverseArray(byte[] array)
	{
		// Swaps elements from both ends inward; arrays of length 0 or 1 are left unchanged.
		for (int i = 0, j = array.Length - 1; i < j; i++, j--)
		{
			byte b = array[i];
			array[i] = array[j];
			array[j] = b;
		}
	}
}
