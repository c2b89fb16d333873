// Stand-in for ToLua's LuaInterface, over MoonSharp.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using MoonSharp.Interpreter;
using MoonSharp.Interpreter.Interop;
using MoonSharp.Interpreter.Interop.BasicDescriptors;
using MoonSharp.Interpreter.Loaders;

namespace LuaInterface
{
    public class LuaException : Exception
    {
        public LuaException(string message, Exception inner = null) : base(message, inner) { }
    }

    public static class Debugger
    {
        public static bool useLog = true;
        public static void Log(object msg) { if (useLog) UnityEngine.Debug.Log(msg); }
        public static void LogError(object msg) { if (useLog) UnityEngine.Debug.LogError(msg); }
    }

    // Conversions shared by every state: C# objects go to Lua as userdata.
    static class LuaConvert
    {
        static readonly HashSet<Type> bound = new HashSet<Type>();

        static LuaConvert()
        {
            UserData.RegistrationPolicy = InteropRegistrationPolicy.Automatic;
            var cc = Script.GlobalOptions.CustomConverters;
            cc.SetScriptToClrCustomConversion(DataType.Function, typeof(LuaFunction), v => new LuaFunction(v, v.Function.OwnerScript));
            cc.SetScriptToClrCustomConversion(DataType.Table, typeof(LuaTable), v => new LuaTable(v.Table));
            cc.SetClrToScriptCustomConversion(typeof(LuaFunction), (s, o) => ((LuaFunction)o).Value);
            cc.SetClrToScriptCustomConversion(typeof(LuaTable), (s, o) => DynValue.NewTable(((LuaTable)o).Table));
        }

        internal static void Init() { }

        internal static DynValue ToLua(Script s, object o)
        {
            if (o == null) return DynValue.Nil;
            if (o is Type t) return UserData.CreateStatic(Bind(t));
            return DynValue.FromObject(s, o);
        }

        // As ToLua's binder: Class.New(...) calls a constructor, and a Lua function becomes the
        // Action or Action<T> that a parameter of the class asks for.
        static Type Bind(Type t)
        {
            lock (bound)
            {
                if (!bound.Add(t)) return t;
                DispatchingUserDataDescriptor d = UserData.RegisterType(t) as DispatchingUserDataDescriptor;
                if (d != null && d.HasMember("__new") && !d.HasMember("New")) d.AddMember("New", d.Members.First(m => m.Key == "__new").Value);
                var cc = Script.GlobalOptions.CustomConverters;
                foreach (MethodBase m in t.GetMethods().Concat<MethodBase>(t.GetConstructors()))
                {
                    foreach (ParameterInfo p in m.GetParameters())
                    {
                        Type type = p.ParameterType;
                        if (type == typeof(Action) || type.IsGenericType && type.GetGenericTypeDefinition() == typeof(Action<>))
                            cc.SetScriptToClrCustomConversion(DataType.Function, type, v => ToAction(type, new LuaFunction(v, v.Function.OwnerScript)));
                    }
                }
                return t;
            }
        }

        static Delegate ToAction(Type type, LuaFunction f)
        {
            if (type == typeof(Action)) return (Action)(() => f.Call());
            return (Delegate)typeof(LuaConvert).GetMethod("ToAction1", BindingFlags.NonPublic | BindingFlags.Static)
                .MakeGenericMethod(type.GetGenericArguments()).Invoke(null, new object[] { f });
        }

        static Action<T> ToAction1<T>(LuaFunction f) { return a => f.Call(a); }

        internal static object ToClr(Script s, DynValue v)
        {
            switch (v.Type)
            {
                case DataType.Nil:
                case DataType.Void: return null;
                case DataType.Function:
                case DataType.ClrFunction: return new LuaFunction(v, s);
                case DataType.Table: return new LuaTable(v.Table);
                case DataType.UserData: return v.UserData.Object;
                default: return v.ToObject();
            }
        }

        internal static T Guard<T>(Func<T> f)
        {
            try { return f(); }
            catch (LuaException) { throw; }
            catch (InterpreterException e) { throw new LuaException(e.DecoratedMessage ?? e.Message, e); }
            catch (Exception e) { throw new LuaException(e.Message, e); }
        }
    }

    public class LuaState : IDisposable
    {
        readonly List<string> searchPaths = new List<string>();
        public Script Script { get; private set; }

        public LuaState()
        {
            LuaConvert.Init();
            Script = new Script(CoreModules.Preset_Complete);
            Script.Options.DebugPrint = s => Debugger.Log(s);
            Script.Globals["typeof"] = (Func<DynValue, DynValue>)(c => UserData.Create(c.UserData.Descriptor.Type));
            Script.Options.ScriptLoader = new FileSystemScriptLoader { IgnoreLuaPathGlobal = true, ModulePaths = new string[0] };
        }

        public void Start() { }
        /// <summary>
        /// CheckTop and Collect do nothing here; in ToLua, CheckTop throws when values are left on
        /// the Lua stack and Collect frees references whose wrappers were disposed.
        /// </summary>
        public void CheckTop() { }
        public void Collect() { }

        public void AddSearchPath(string dir)
        {
            dir = Path.GetFullPath(dir);
            if (searchPaths.Contains(dir)) return;
            searchPaths.Add(dir);
            ((ScriptLoaderBase)Script.Options.ScriptLoader).ModulePaths = searchPaths.Select(p => Path.Combine(p, "?.lua")).ToArray();
        }

        public void DoFile(string name)
        {
            string file = name.EndsWith(".lua") ? name : name + ".lua";
            string path = File.Exists(file) ? file : searchPaths.Select(p => Path.Combine(p, file)).FirstOrDefault(File.Exists);
            if (path == null) throw new LuaException("cannot open " + name);
            string code = File.ReadAllText(path);
            LuaConvert.Guard(() => Script.DoString(code, null, file));
        }

        public void DoString(string chunk, string chunkName = "LuaState.DoString")
        {
            LuaConvert.Guard(() => Script.DoString(chunk, null, chunkName));
        }

        DynValue Lookup(string dottedName)
        {
            string[] parts = dottedName.Split('.');
            DynValue v = Script.Globals.Get(parts[0]);
            for (int i = 1; i < parts.Length && !v.IsNil(); i++)
                v = v.Type == DataType.Table ? v.Table.Get(parts[i]) : DynValue.Nil;
            return v;
        }

        public LuaFunction GetFunction(string name)
        {
            DynValue v = Lookup(name);
            // A missing name gives null with no log line, whereas ToLua's GetFunction by default
            // also logs that the function does not exist.
            return v.Type == DataType.Function || v.Type == DataType.ClrFunction ? new LuaFunction(v, Script) : null;
        }

        public LuaTable GetTable(string name)
        {
            DynValue v = Lookup(name);
            return v.Type == DataType.Table ? new LuaTable(v.Table) : null;
        }

        // Globals, by dotted name. A System.Type set here exposes its static members.
        public object this[string name]
        {
            get { return LuaConvert.ToClr(Script, Lookup(name)); }
            set
            {
                int dot = name.LastIndexOf('.');
                Table t = Script.Globals;
                if (dot >= 0)
                {
                    DynValue owner = Lookup(name.Substring(0, dot));
                    if (owner.Type != DataType.Table) throw new LuaException("no table " + name.Substring(0, dot));
                    t = owner.Table;
                }
                t.Set(name.Substring(dot + 1), LuaConvert.ToLua(Script, value));
            }
        }

        public object[] Call(string funcName, params object[] args)
        {
            LuaFunction f = GetFunction(funcName);
            return f == null ? null : f.Call(args);
        }

        public void Close() { Dispose(); }
        /// <summary>
        /// Close and Dispose leave the script usable here, unlike ToLua, where they close the Lua
        /// state.
        /// </summary>
        public void Dispose() { }
    }

    public class LuaFunction : IDisposable
    {
        internal readonly DynValue Value;
        readonly Script script;
        bool disposed;

        internal LuaFunction(DynValue fn, Script owner) { Value = fn; script = owner; }

        public object[] Call(params object[] args)
        {
            if (disposed) throw new LuaException("attempt to call a disposed function");
            args = args ?? new object[0];
            return LuaConvert.Guard(() =>
            {
                DynValue r = script.Call(Value, args.Select(a => LuaConvert.ToLua(script, a)).ToArray());
                if (r.Type == DataType.Tuple) return r.Tuple.Select(x => LuaConvert.ToClr(script, x)).ToArray();
                return r.Type == DataType.Void ? new object[0] : new[] { LuaConvert.ToClr(script, r) };
            });
        }

        public object[] Call<T1>(T1 arg1) { return Call(new object[] { arg1 }); }
        public object[] Call<T1, T2>(T1 arg1, T2 arg2) { return Call(new object[] { arg1, arg2 }); }
        /// <summary>
        /// Only sets the flag that makes Call throw, whereas ToLua's Dispose also frees the
        /// registry reference that keeps the function alive.
        /// </summary>
        public void Dispose() { disposed = true; }
    }

    public class LuaTable : IDisposable
    {
        public Table Table { get; private set; }
        public LuaTable(Table table) { Table = table; }

        public object this[string key]
        {
            get { return LuaConvert.ToClr(Table.OwnerScript, Table.Get(key)); }
            set { Table.Set(key, LuaConvert.ToLua(Table.OwnerScript, value)); }
        }

        /// <summary>
        /// Empty here, whereas ToLua's Dispose frees the table's registry reference.
        /// </summary>
        public void Dispose() { }
    }
}
