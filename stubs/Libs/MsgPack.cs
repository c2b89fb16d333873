// Stand-in for MsgPack.Cli's object model, read with NuGet MessagePack.
using System;
using System.Buffers;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using MessagePack;

namespace MsgPack
{
    public class MessagePackObjectDictionary : Dictionary<MessagePackObject, MessagePackObject> { }

    public struct UnpackingResult<T>
    {
        public T Value;
        public int ReadCount;
    }

    public static class Unpacking
    {
        public static UnpackingResult<MessagePackObject> UnpackObject(byte[] bytes)
        {
            var reader = new MessagePackReader(new ReadOnlyMemory<byte>(bytes));
            var value = Read(ref reader);
            return new UnpackingResult<MessagePackObject> { Value = value, ReadCount = (int)reader.Consumed };
        }

        static MessagePackObject Read(ref MessagePackReader r)
        {
            switch (r.NextMessagePackType)
            {
                case MessagePackType.Nil: r.ReadNil(); return MessagePackObject.Nil;
                case MessagePackType.Boolean: return r.ReadBoolean();
                case MessagePackType.Integer:
                    if (r.NextCode == MessagePackCode.UInt64)
                    {
                        ulong u = r.ReadUInt64();
                        return u <= long.MaxValue ? (long)u : new MessagePackObject(u, true);
                    }
                    return r.ReadInt64();
                case MessagePackType.Float: return r.ReadDouble();
                case MessagePackType.String: return r.ReadString();
                case MessagePackType.Binary: return new MessagePackObject(r.ReadBytes()?.ToArray(), true);
                // Extension data becomes plain bytes and its type code is dropped, whereas
                // MsgPack.Cli keeps both in a MessagePackExtendedTypeObject.
                case MessagePackType.Extension: return new MessagePackObject(r.ReadExtensionFormat().Data.ToArray(), true);
                case MessagePackType.Array:
                    {
                        int n = r.ReadArrayHeader();
                        var list = new List<MessagePackObject>(n);
                        for (int i = 0; i < n; i++) list.Add(Read(ref r));
                        return new MessagePackObject(list, true);
                    }
                case MessagePackType.Map:
                    {
                        int n = r.ReadMapHeader();
                        var dict = new MessagePackObjectDictionary();
                        for (int i = 0; i < n; i++) { var k = Read(ref r); dict[k] = Read(ref r); }
                        return new MessagePackObject(dict, true);
                    }
                default: throw new MessagePackSerializationException("unknown msgpack code " + r.NextCode);
            }
        }
    }

    public readonly struct MessagePackObject : IEquatable<MessagePackObject>
    {
        // null, bool, long, ulong, double, string, byte[], List<MessagePackObject> or MessagePackObjectDictionary
        readonly object value;

        public static readonly MessagePackObject Nil = default;

        internal MessagePackObject(object v, bool _) { value = v; }

        /// <summary>
        /// Only these five implicit conversions exist here; MsgPack.Cli also converts other numeric
        /// types, such as float and uint, implicitly.
        /// </summary>
        public static implicit operator MessagePackObject(string v) => new MessagePackObject(v, true);
        public static implicit operator MessagePackObject(bool v) => new MessagePackObject(v, true);
        public static implicit operator MessagePackObject(int v) => new MessagePackObject((long)v, true);
        public static implicit operator MessagePackObject(long v) => new MessagePackObject(v, true);
        public static implicit operator MessagePackObject(double v) => new MessagePackObject(v, true);

        public bool IsNil => value == null;

        public object ToObject() => value;

        public MessagePackObjectDictionary AsDictionary() =>
            value as MessagePackObjectDictionary ?? throw Bad("dictionary");

        public IList<MessagePackObject> AsList() => value as List<MessagePackObject> ?? throw Bad("list");

        public string AsString()
        {
            if (value == null || value is string) return (string)value;
            if (value is byte[] b) return Encoding.UTF8.GetString(b);
            throw Bad("string");
        }

        public int AsInt32()
        {
            if (value is long l && l >= int.MinValue && l <= int.MaxValue) return (int)l;
            throw Bad("Int32");
        }

        InvalidOperationException Bad(string type) =>
            new InvalidOperationException("Do not convert " + Describe() + " MessagePackObject to " + type + ".");

        string Describe() => value == null ? "nil" : value.GetType().Name;

        bool IsNumber => value is long || value is ulong || value is double;
        double AsDouble() => Convert.ToDouble(value, CultureInfo.InvariantCulture);

        public bool Equals(MessagePackObject other)
        {
            if (value is long a && other.value is long b) return a == b;
            if (IsNumber && other.IsNumber) return AsDouble() == other.AsDouble();
            if (value is byte[] x && other.value is byte[] y) return x.SequenceEqual(y);
            return Equals(value, other.value);
        }

        public override bool Equals(object obj) => obj is MessagePackObject o && Equals(o);

        public override int GetHashCode()
        {
            if (value == null) return 0;
            if (IsNumber) return AsDouble().GetHashCode();
            if (value is byte[] b) return b.Length;
            return value.GetHashCode();
        }

        public static bool operator ==(MessagePackObject a, MessagePackObject b) => a.Equals(b);
        public static bool operator !=(MessagePackObject a, MessagePackObject b) => !a.Equals(b);

        public override string ToString()
        {
            if (value is string s) return s;
            var sb = new StringBuilder();
            WriteJson(sb);
            return sb.ToString();
        }

        void WriteJson(StringBuilder sb)
        {
            switch (value)
            {
                case null: sb.Append("null"); break;
                case bool b: sb.Append(b ? "true" : "false"); break;
                case double d: sb.Append(d.ToString("R", CultureInfo.InvariantCulture)); break;
                case string s: Quote(sb, s); break;
                case byte[] bytes: Quote(sb, Encoding.UTF8.GetString(bytes)); break;
                case MessagePackObjectDictionary map:
                    sb.Append('{');
                    bool first = true;
                    foreach (var kv in map)
                    {
                        if (!first) sb.Append(',');
                        first = false;
                        Quote(sb, kv.Key.AsStringOrText());
                        sb.Append(':');
                        kv.Value.WriteJson(sb);
                    }
                    sb.Append('}');
                    break;
                case List<MessagePackObject> list:
                    sb.Append('[');
                    for (int i = 0; i < list.Count; i++) { if (i > 0) sb.Append(','); list[i].WriteJson(sb); }
                    sb.Append(']');
                    break;
                default: sb.Append(Convert.ToString(value, CultureInfo.InvariantCulture)); break;
            }
        }

        string AsStringOrText() => value is byte[] b ? Encoding.UTF8.GetString(b) : ToString();

        static void Quote(StringBuilder sb, string s) => MyJson.Quote(sb, s);
    }
}
