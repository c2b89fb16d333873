// Stand-in for the Unity engine (UnityEngine): AndroidJavaClass / AndroidJavaObject as a device that records each call.
//
// Record lines, in call order:  currentActivity.pay(1.5, Gold, 100 gold)   a call
//                               AndroidJavaObject#3.sign = abc               a field set
//                               new com.x.Y(1, a)                          a constructed object (then named com.x.Y#N)
// Call<string> answers "method(args)", Call<AndroidJavaObject> a new object AndroidJavaObject#N, other types default.
// GetStatic<AndroidJavaObject>("currentActivity") gives one shared object per class; other statics are default unless set.
// With MetaData set, a "metaData" field reads as a bundle whose getInt/getString answer from it (absent: 0 or null).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace UnityEngine
{
    public class AndroidJavaObject : IDisposable
    {
        static readonly List<string> calls = new List<string>();
        static readonly Dictionary<string, Dictionary<string, object>> statics = new Dictionary<string, Dictionary<string, object>>();
        static int count;

        /// <summary>The app's manifest meta-data, key to value, as the host gives it; null for none.</summary>
        public static Dictionary<string, string> MetaData;

        readonly Dictionary<string, object> fields = new Dictionary<string, object>();
        readonly string className, label;

        /// <summary>The calls made so far, as readable lines.</summary>
        public static IReadOnlyList<string> Calls { get { lock (calls) return calls.ToArray(); } }
        public static void ClearCalls()
        {
            lock (calls) { calls.Clear(); statics.Clear(); count = 0; MetaData = null; }
        }

        public AndroidJavaObject(string className, params object[] args)
        {
            this.className = className;
            label = className + "#" + Next();
            Record("new " + className + "(" + Format(args) + ")");
        }
        internal AndroidJavaObject(string className, string label) { this.className = className; this.label = label; }

        static int Next() { lock (calls) return ++count; }
        static void Record(string line) { lock (calls) calls.Add(line); }

        public void Call(string methodName, params object[] args)
        {
            Record(label + "." + methodName + "(" + Format(args) + ")");
        }
        public T Call<T>(string methodName, params object[] args)
        {
            Call(methodName, args);
            if (className == "android.os.Bundle")
            {
                string meta = null;
                if (MetaData != null) MetaData.TryGetValue((string)args[0], out meta);
                return (T)(methodName == "getInt" ? (int.TryParse(meta, out int n) ? n : 0) : (object)meta);
            }
            if (typeof(T) == typeof(string)) return (T)(object)(methodName + "(" + Format(args) + ")");
            if (typeof(T) == typeof(AndroidJavaObject)) return (T)(object)new AndroidJavaObject("AndroidJavaObject", "AndroidJavaObject#" + Next());
            return default(T);
        }
        public void CallStatic(string methodName, params object[] args) { Call(methodName, args); }
        public T CallStatic<T>(string methodName, params object[] args) { return Call<T>(methodName, args); }

        public T Get<T>(string fieldName)
        {
            if (fieldName == "metaData" && MetaData != null) return (T)(object)new AndroidJavaObject("android.os.Bundle", "metaData");
            lock (fields) return fields.TryGetValue(fieldName, out var v) && v is T t ? t : default(T);
        }
        public void Set<T>(string fieldName, T val)
        {
            lock (fields) fields[fieldName] = val;
            Record(label + "." + fieldName + " = " + Format(new object[] { val }));
        }

        public T GetStatic<T>(string fieldName)
        {
            lock (calls)
            {
                if (!statics.TryGetValue(className, out var s)) statics[className] = s = new Dictionary<string, object>();
                if (!s.ContainsKey(fieldName) && fieldName == "currentActivity" && typeof(T) == typeof(AndroidJavaObject))
                    s[fieldName] = new AndroidJavaObject(className, "currentActivity");
                return s.TryGetValue(fieldName, out var v) && v is T t ? t : default(T);
            }
        }
        public void SetStatic<T>(string fieldName, T val)
        {
            lock (calls)
            {
                if (!statics.TryGetValue(className, out var s)) statics[className] = s = new Dictionary<string, object>();
                s[fieldName] = val;
            }
        }

        public override string ToString() { return label; }
        public void Dispose() { }

        static string Format(object[] args)
        {
            return args == null ? "" : string.Join(", ", args.Select(FormatOne));
        }
        static string FormatOne(object a)
        {
            switch (a)
            {
                case null: return "null";
                case bool b: return b ? "true" : "false";
                case string s: return s;
                case IFormattable f: return f.ToString(null, CultureInfo.InvariantCulture);
                case IEnumerable e: return "[" + Format(e.Cast<object>().ToArray()) + "]";
                default: return a.ToString();
            }
        }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className, className) { }
    }
}
