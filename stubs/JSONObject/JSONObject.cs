// Stand-in for the JSONObject library (missing from the files): a small working JSON parser and printer written from the game's calls.
// Numbers are read as float (n, f) but kept as double, so whole numbers print back exactly; a missing field reads as a NULL object.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

public class JSONObject : IEnumerable<KeyValuePair<string, JSONObject>>
{
    public enum Type { NULL, STRING, NUMBER, OBJECT, ARRAY, BOOL }

    public readonly List<JSONObject> list = new List<JSONObject>();
    public readonly List<string> keys = new List<string>();
    private double number;

    public JSONObject()
    {
    }

    public JSONObject(Type type)
    {
        this.type = type;
    }

    public JSONObject(int value) : this((double)value)
    {
    }

    public JSONObject(float value) : this((double)value)
    {
    }

    private JSONObject(double value)
    {
        type = Type.NUMBER;
        number = value;
    }

    public JSONObject(string json)
    {
        try
        {
            int i = 0;
            Read(this, json, ref i);
            SkipSpace(json, ref i);
            if (i != json.Length)
            {
                throw new FormatException();
            }
        }
        catch (Exception)
        {
            type = Type.NULL;
            list.Clear();
            keys.Clear();
            str = null;
            b = false;
            number = 0;
        }
    }

    public Type type { get; private set; }
    public string str { get; private set; }
    public bool b { get; private set; }
    public float n { get { return (float)number; } }
    public float f { get { return (float)number; } }
    public int Count { get { return list.Count; } }
    public bool IsNull { get { return type == Type.NULL; } }
    public bool IsNumber { get { return type == Type.NUMBER; } }
    public bool IsString { get { return type == Type.STRING; } }
    public bool IsArray { get { return type == Type.ARRAY; } }
    public bool IsObject { get { return type == Type.OBJECT; } }

    public static JSONObject arr { get { return new JSONObject(Type.ARRAY); } }

    public static JSONObject CreateStringObject(string value)
    {
        return value == null ? new JSONObject() : new JSONObject(Type.STRING) { str = value };
    }

    public void Add(int value)
    {
        Add(new JSONObject(value));
    }

    public void Add(string value)
    {
        Add(CreateStringObject(value));
    }

    public void Add(JSONObject value)
    {
        // Adding to an object keeps it an object, keyed by the item's position as text; the
        // JSONObject library turns it into an array instead.
        if (type == Type.OBJECT)
        {
            keys.Add(list.Count.ToString(CultureInfo.InvariantCulture));
        }
        else
        {
            type = Type.ARRAY;
        }
        // A null value is stored here as a NULL element, whereas the library skips it.
        list.Add(value ?? new JSONObject());
    }

    public void AddField(string name, int value)
    {
        AddField(name, new JSONObject(value));
    }

    public void AddField(string name, float value)
    {
        AddField(name, new JSONObject(value));
    }

    public void AddField(string name, bool value)
    {
        AddField(name, new JSONObject(Type.BOOL) { b = value });
    }

    public void AddField(string name, string value)
    {
        AddField(name, CreateStringObject(value));
    }

    public void AddField(string name, JSONObject value)
    {
        if (type == Type.ARRAY)
        {
            for (int i = 0; i < list.Count; i++)
            {
                keys.Add(i.ToString(CultureInfo.InvariantCulture));
            }
        }
        type = Type.OBJECT;
        keys.Add(name);
        // A null value becomes a NULL field here instead of being skipped, as the library does.
        list.Add(value ?? new JSONObject());
    }

    public void AddFieldIfNotEmpty(string name, JSONObject value)
    {
        if (value != null && !value.IsNull && !((value.IsObject || value.IsArray) && value.Count == 0))
        {
            AddField(name, value);
        }
    }

    /// <summary>
    /// On an array or a scalar this gives a new NULL object too, where the library gives null.
    /// </summary>
    public JSONObject GetField(string name)
    {
        int i = IsObject ? keys.IndexOf(name) : -1;
        return i >= 0 ? list[i] : new JSONObject();
    }

    public bool HasField(string name)
    {
        return IsObject && keys.Contains(name);
    }

    public bool HasFields(string[] names)
    {
        return Array.TrueForAll(names, HasField);
    }

    /// <summary>
    /// Every field with this name is removed, whereas the library removes only the first match.
    /// </summary>
    public void RemoveField(string name)
    {
        for (int i = keys.Count - 1; i >= 0; i--)
        {
            if (keys[i] == name)
            {
                keys.RemoveAt(i);
                list.RemoveAt(i);
            }
        }
    }

    public bool GetBool(string name, bool defaultValue)
    {
        JSONObject field = GetField(name);
        return field.type == Type.BOOL ? field.b : defaultValue;
    }

    public T GetEnum<T>(string name, T defaultValue) where T : struct
    {
        T value;
        JSONObject field = GetField(name);
        return field.IsString && Enum.TryParse(field.str, out value) ? value : defaultValue;
    }

    // FNV-1a over the printed text: the same content gives the same number on every run and machine.
    public uint Hash()
    {
        uint hash = 2166136261;
        foreach (byte x in Encoding.UTF8.GetBytes(ToString()))
        {
            hash = unchecked((hash ^ x) * 16777619);
        }
        return hash;
    }

    public IEnumerator<KeyValuePair<string, JSONObject>> GetEnumerator()
    {
        for (int i = 0; i < list.Count; i++)
        {
            yield return new KeyValuePair<string, JSONObject>(IsObject ? keys[i] : i.ToString(CultureInfo.InvariantCulture), list[i]);
        }
    }

    IEnumerator IEnumerable.GetEnumerator()
    {
        return GetEnumerator();
    }

    public override string ToString()
    {
        StringBuilder sb = new StringBuilder();
        Print(sb);
        return sb.ToString();
    }

    private void Print(StringBuilder sb)
    {
        switch (type)
        {
            case Type.STRING:
                Quote(sb, str);
                break;
            case Type.NUMBER:
                float single = (float)number;
                sb.Append(Math.Floor(number) == number && Math.Abs(number) < 1e15 ? ((long)number).ToString(CultureInfo.InvariantCulture)
                    : single == number ? single.ToString("R", CultureInfo.InvariantCulture) : number.ToString("R", CultureInfo.InvariantCulture));
                break;
            case Type.BOOL:
                sb.Append(b ? "true" : "false");
                break;
            case Type.OBJECT:
            case Type.ARRAY:
                sb.Append(IsObject ? '{' : '[');
                for (int i = 0; i < list.Count; i++)
                {
                    if (i > 0)
                    {
                        sb.Append(',');
                    }
                    if (IsObject)
                    {
                        Quote(sb, keys[i]);
                        sb.Append(':');
                    }
                    list[i].Print(sb);
                }
                sb.Append(IsObject ? '}' : ']');
                break;
            default:
                sb.Append("null");
                break;
        }
    }

    private static void Quote(StringBuilder sb, string s)
    {
        sb.Append('"');
        foreach (char c in s)
        {
            int k = "\"\\\b\t\n\f\r".IndexOf(c);
            if (k >= 0)
            {
                sb.Append('\\').Append("\"\\btnfr"[k]);
            }
            else if (c < ' ')
            {
                sb.Append("\\u").Append(((int)c).ToString("x4", CultureInfo.InvariantCulture));
            }
            else
            {
                sb.Append(c);
            }
        }
        sb.Append('"');
    }

    private static void SkipSpace(string s, ref int i)
    {
        while (i < s.Length && char.IsWhiteSpace(s[i]))
        {
            i++;
        }
    }

    // Reads one value at s[i] into o; throws on malformed text (the constructor then leaves a NULL object).
    private static void Read(JSONObject o, string s, ref int i)
    {
        SkipSpace(s, ref i);
        char c = s[i];
        if (c == '{' || c == '[')
        {
            o.type = c == '{' ? Type.OBJECT : Type.ARRAY;
            char close = c == '{' ? '}' : ']';
            i++;
            SkipSpace(s, ref i);
            if (s[i] == close)
            {
                i++;
                return;
            }
            while (true)
            {
                if (o.IsObject)
                {
                    SkipSpace(s, ref i);
                    if (s[i] != '"')
                    {
                        throw new FormatException();
                    }
                    o.keys.Add(ReadString(s, ref i));
                    SkipSpace(s, ref i);
                    if (s[i++] != ':')
                    {
                        throw new FormatException();
                    }
                }
                JSONObject value = new JSONObject();
                Read(value, s, ref i);
                o.list.Add(value);
                SkipSpace(s, ref i);
                c = s[i++];
                if (c == close)
                {
                    return;
                }
                if (c != ',')
                {
                    throw new FormatException();
                }
            }
        }
        if (c == '"')
        {
            o.type = Type.STRING;
            o.str = ReadString(s, ref i);
            return;
        }
        int start = i;
        while (i < s.Length && ",:]}".IndexOf(s[i]) < 0 && !char.IsWhiteSpace(s[i]))
        {
            i++;
        }
        string token = s.Substring(start, i - start);
        if (token == "true" || token == "false")
        {
            o.type = Type.BOOL;
            o.b = token == "true";
        }
        else if (token != "null")
        {
            o.number = double.Parse(token, NumberStyles.Float, CultureInfo.InvariantCulture);
            o.type = Type.NUMBER;
        }
    }

    private static string ReadString(string s, ref int i)
    {
        StringBuilder sb = new StringBuilder();
        for (i++; s[i] != '"'; i++)
        {
            char c = s[i];
            if (c != '\\')
            {
                sb.Append(c);
                continue;
            }
            c = s[++i];
            if (c == 'u')
            {
                sb.Append((char)int.Parse(s.Substring(i + 1, 4), NumberStyles.HexNumber, CultureInfo.InvariantCulture));
                i += 4;
                continue;
            }
            int k = "btnfr".IndexOf(c);
            sb.Append(k >= 0 ? "\b\t\n\f\r"[k] : c);
        }
        i++;
        return sb.ToString();
    }
}
