// Stand-in for the MyJson helper: a small JSON tree with a parser and writer.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

public class MyJson
{
    public interface IJsonNode
    {
        IJsonNode Get(string key);
        int AsInt();
        string AsString();
        IDictionary<string, IJsonNode> asDict();
    }

    public abstract class JsonNode : IJsonNode
    {
        public virtual IJsonNode Get(string key) => null;
        public virtual int AsInt() => throw new InvalidCastException("not a number: " + this);
        public virtual string AsString() => ToString();
        public virtual IDictionary<string, IJsonNode> asDict() => throw new InvalidCastException("not an object: " + this);
    }

    public class JsonNode_Null : JsonNode
    {
        public override string AsString() => null;
        public override string ToString() => "null";
    }

    public class JsonNode_ValueBool : JsonNode
    {
        public readonly bool value;
        public JsonNode_ValueBool(bool value) { this.value = value; }
        public override string ToString() => value ? "true" : "false";
    }

    public class JsonNode_ValueString : JsonNode
    {
        public readonly string value;
        public JsonNode_ValueString(string value) { this.value = value ?? ""; }
        public override int AsInt() => int.Parse(value, CultureInfo.InvariantCulture);
        public override string AsString() => value;
        public override string ToString() { var sb = new StringBuilder(); Quote(sb, value); return sb.ToString(); }
    }

    public class JsonNode_ValueNumber : JsonNode
    {
        public readonly double value;
        readonly string text;
        public JsonNode_ValueNumber(double value) : this(value, null) { }
        internal JsonNode_ValueNumber(double value, string text) { this.value = value; this.text = text; }
        public override int AsInt() => (int)value;
        public override string ToString()
        {
            if (text != null) return text;
            if (value == Math.Floor(value) && Math.Abs(value) < 1e15) return ((long)value).ToString(CultureInfo.InvariantCulture);
            return value.ToString("R", CultureInfo.InvariantCulture);
        }
    }

    public class JsonNode_Object : Dictionary<string, IJsonNode>, IJsonNode
    {
        public IJsonNode Get(string key) => TryGetValue(key, out var v) ? v : null;
        public int AsInt() => throw new InvalidCastException("not a number: " + this);
        public string AsString() => ToString();
        public IDictionary<string, IJsonNode> asDict() => this;
        public override string ToString()
        {
            var sb = new StringBuilder("{");
            foreach (var kv in this)
            {
                if (sb.Length > 1) sb.Append(',');
                Quote(sb, kv.Key);
                sb.Append(':').Append(kv.Value == null ? "null" : kv.Value.ToString());
            }
            return sb.Append('}').ToString();
        }
    }

    public class JsonNode_Array : List<IJsonNode>, IJsonNode
    {
        public void AddArrayValue(IJsonNode node) => Add(node);
        public IJsonNode Get(string key) => null;
        public int AsInt() => throw new InvalidCastException("not a number: " + this);
        public string AsString() => ToString();
        public IDictionary<string, IJsonNode> asDict() => throw new InvalidCastException("not an object: " + this);
        public override string ToString() =>
            "[" + string.Join(",", ConvertAll(n => n == null ? "null" : n.ToString())) + "]";
    }

    internal static void Quote(StringBuilder sb, string s)
    {
        sb.Append('"');
        foreach (char c in s)
        {
            switch (c)
            {
                case '"': sb.Append("\\\""); break;
                case '\\': sb.Append("\\\\"); break;
                case '\n': sb.Append("\\n"); break;
                case '\r': sb.Append("\\r"); break;
                case '\t': sb.Append("\\t"); break;
                case '\b': sb.Append("\\b"); break;
                case '\f': sb.Append("\\f"); break;
                default:
                    if (c < ' ') sb.Append("\\u").Append(((int)c).ToString("x4"));
                    else sb.Append(c);
                    break;
            }
        }
        sb.Append('"');
    }

    public static IJsonNode Parse(string json)
    {
        int pos = 0;
        IJsonNode node = ParseValue(json, ref pos);
        SkipSpace(json, ref pos);
        if (pos < json.Length) throw Error(json, pos);
        return node;
    }

    static FormatException Error(string s, int pos) =>
        new FormatException("bad JSON at " + pos + (pos < s.Length ? " near '" + s[pos] + "'" : " (end of text)"));

    static void SkipSpace(string s, ref int pos)
    {
        while (pos < s.Length && char.IsWhiteSpace(s[pos])) pos++;
    }

    static void Expect(string s, ref int pos, char c)
    {
        SkipSpace(s, ref pos);
        if (pos >= s.Length || s[pos] != c) throw Error(s, pos);
        pos++;
    }

    static IJsonNode ParseValue(string s, ref int pos)
    {
        SkipSpace(s, ref pos);
        if (pos >= s.Length) throw Error(s, pos);
        char c = s[pos];
        if (c == '{')
        {
            var obj = new JsonNode_Object();
            pos++;
            SkipSpace(s, ref pos);
            if (pos < s.Length && s[pos] == '}') { pos++; return obj; }
            while (true)
            {
                SkipSpace(s, ref pos);
                if (pos >= s.Length || s[pos] != '"') throw Error(s, pos);
                string key = ParseString(s, ref pos);
                Expect(s, ref pos, ':');
                obj[key] = ParseValue(s, ref pos);
                SkipSpace(s, ref pos);
                if (pos < s.Length && s[pos] == ',') { pos++; continue; }
                Expect(s, ref pos, '}');
                return obj;
            }
        }
        if (c == '[')
        {
            var arr = new JsonNode_Array();
            pos++;
            SkipSpace(s, ref pos);
            if (pos < s.Length && s[pos] == ']') { pos++; return arr; }
            while (true)
            {
                arr.Add(ParseValue(s, ref pos));
                SkipSpace(s, ref pos);
                if (pos < s.Length && s[pos] == ',') { pos++; continue; }
                Expect(s, ref pos, ']');
                return arr;
            }
        }
        if (c == '"') return new JsonNode_ValueString(ParseString(s, ref pos));
        if (Word(s, ref pos, "true")) return new JsonNode_ValueBool(true);
        if (Word(s, ref pos, "false")) return new JsonNode_ValueBool(false);
        if (Word(s, ref pos, "null")) return new JsonNode_Null();
        int start = pos;
        if (pos < s.Length && s[pos] == '-') pos++;
        while (pos < s.Length && (char.IsDigit(s[pos]) || "+-.eE".IndexOf(s[pos]) >= 0)) pos++;
        string text = s.Substring(start, pos - start);
        if (!double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out double d) || !char.IsDigit(text[text.Length - 1]))
            throw Error(s, start);
        return new JsonNode_ValueNumber(d, text);
    }

    static bool Word(string s, ref int pos, string word)
    {
        if (string.CompareOrdinal(s, pos, word, 0, word.Length) != 0) return false;
        pos += word.Length;
        return true;
    }

    static string ParseString(string s, ref int pos)
    {
        var sb = new StringBuilder();
        pos++;
        while (pos < s.Length)
        {
            char c = s[pos++];
            if (c == '"') return sb.ToString();
            if (c != '\\') { sb.Append(c); continue; }
            if (pos >= s.Length) break;
            char e = s[pos++];
            switch (e)
            {
                case 'n': sb.Append('\n'); break;
                case 'r': sb.Append('\r'); break;
                case 't': sb.Append('\t'); break;
                case 'b': sb.Append('\b'); break;
                case 'f': sb.Append('\f'); break;
                case 'u':
                    if (pos + 4 > s.Length) throw Error(s, pos);
                    sb.Append((char)int.Parse(s.Substring(pos, 4), NumberStyles.HexNumber));
                    pos += 4;
                    break;
                default: sb.Append(e); break;
            }
        }
        throw Error(s, pos);
    }
}
