// The host example: plays AutoCAD's part for the plug-ins and no more (it is not AutoCAD).
// It loads plug-in assemblies, runs their IExtensionApplication.Initialize, builds the ribbon, opens a
// drawing, runs commands and Lisp calls by their registered names, feeds prompt answers from standard
// input, prints what the editor writes, what is sent to the command line and the ribbon tabs' state,
// and saves the drawing.
// It evaluates no Lisp.
//
// mono AcadHost.exe PLUGIN.dll [PLUGIN.dll…] [--ribbon-tab NAME]… [--dwg FILE.json] [--save FILE.json]
//                   [--command NAME]… [--lisp "(NAME ARG…)"]…
using System.Globalization;
using System.Reflection;
using System.Text;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Ribbon;
using Autodesk.AutoCAD.Runtime;
using Autodesk.Windows;

namespace AcadHost
{
    public static class Program
    {
        private static readonly Dictionary<string, MethodInfo> commands = new Dictionary<string, MethodInfo>(StringComparer.OrdinalIgnoreCase);
        private static readonly Dictionary<string, MethodInfo> lispFunctions = new Dictionary<string, MethodInfo>(StringComparer.OrdinalIgnoreCase);
        private static readonly Dictionary<Tuple<Type, Document>, object> instances = new Dictionary<Tuple<Type, Document>, object>();

        public static int Main(string[] args)
        {
            var plugins = new List<string>();
            var tabs = new List<RibbonTab>();
            var calls = new List<Tuple<bool, string>>();
            string dwg = null, save = null;
            for (int i = 0; i < args.Length; i++)
            {
                switch (args[i])
                {
                    case "--ribbon-tab": tabs.Add(new RibbonTab { Id = args[++i], AutomationName = args[i], Title = args[i] }); break;
                    case "--dwg": dwg = args[++i]; break;
                    case "--save": save = args[++i]; break;
                    case "--command": calls.Add(Tuple.Create(false, args[++i])); break;
                    case "--lisp": calls.Add(Tuple.Create(true, args[++i])); break;
                    default: plugins.Add(args[i]); break;
                }
            }
            if (Console.IsInputRedirected)
            {
                string line;
                while ((line = Console.In.ReadLine()) != null) Editor.Answers.Enqueue(line);
            }
            try
            {
                Autodesk.AutoCAD.ApplicationServices.Core.Application.InvokeHandler = InvokeLisp;
                HostApplicationServices.ApplicationLoading += path => { if (path.EndsWith(".dll", StringComparison.OrdinalIgnoreCase)) Load(path); };
                foreach (var plugin in plugins) Load(Path.GetFullPath(plugin));
                RibbonServices.CreateRibbonPaletteSet(tabs);
                var dm = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager;
                var doc = dwg == null ? dm.Add("") : dm.Open(Path.GetFullPath(dwg));
                foreach (var call in calls)
                {
                    if (call.Item1) Console.WriteLine(Format(CallLisp(call.Item2)));
                    else RunCommand(call.Item2);
                }
                foreach (var tab in tabs) Console.WriteLine($"ribbon tab {tab.AutomationName}: {(tab.IsVisible ? "visible" : "hidden")}{(tab.IsActive ? ", active" : "")}");
                if (save != null) dm.MdiActiveDocument.Database.SaveAs(Path.GetFullPath(save), DwgVersion.Current);
                return 0;
            }
            catch (System.Exception e)
            {
                var inner = e is TargetInvocationException && e.InnerException != null ? e.InnerException : e;
                Console.WriteLine($"error: {inner.GetType().Name}: {inner.Message}");
                return 1;
            }
        }

        /// <summary>Loads a plug-in, registers its commands and Lisp functions and runs its Initialize.</summary>
        public static void Load(string path)
        {
            var asm = Assembly.LoadFrom(path);
            Type[] types;
            try { types = asm.GetTypes(); }
            catch (ReflectionTypeLoadException e) { types = e.Types.Where(t => t != null).ToArray(); }
            // Every type is scanned for command and Lisp attributes. AutoCAD, when an assembly
            // declares CommandClass attributes, looks only in those classes.
            foreach (var method in types.SelectMany(t => SafeMethods(t)))
            {
                // A method whose signature names a type that can't load here (WPF under Mono) is passed over.
                try
                {
                    foreach (var cmd in method.GetCustomAttributes<CommandMethodAttribute>()) commands[cmd.GlobalName] = method;
                    foreach (var fn in method.GetCustomAttributes<LispFunctionAttribute>()) lispFunctions[fn.GlobalName] = method;
                }
                catch (System.Exception) { }
            }
            var declared = asm.GetCustomAttributes<ExtensionApplicationAttribute>().Select(a => a.Type).ToList();
            var apps = declared.Count > 0 ? declared
                : types.Where(t => !t.IsAbstract && t.GetInterfaces().Contains(typeof(IExtensionApplication))).ToList();
            foreach (var app in apps) ((IExtensionApplication)Activator.CreateInstance(app)).Initialize();
        }

        private static IEnumerable<MethodInfo> SafeMethods(Type t)
        {
            try { return t.GetMethods(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static | BindingFlags.DeclaredOnly); }
            catch (System.Exception) { return Enumerable.Empty<MethodInfo>(); }
        }

        /// <summary>Runs a registered command, then the sent strings that name registered commands.</summary>
        public static void RunCommand(string name)
        {
            var doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            if (!commands.TryGetValue(name, out var method))
            {
                doc.RaiseUnknownCommand(name);
                // AutoCAD follows this message with a hint to press F1 for help; this host prints
                // only the first sentence.
                Console.WriteLine($"Unknown command \"{name.ToUpperInvariant()}\".");
                return;
            }
            int sent = doc.SentStrings.Count;
            doc.RaiseCommandWillStart(name);
            method.Invoke(Target(method, doc), null);
            // Only a sent string whose first word names a registered .NET command is run, right
            // after the current command returns; any other text is just printed. AutoCAD instead
            // executes sent text as typed input, built-in commands included.
            foreach (var text in doc.SentStrings.Skip(sent).ToList())
            {
                Console.WriteLine($"command line: {text.TrimEnd()}");
                var next = text.Trim().Split(' ', '\n')[0].TrimStart('_', '.', '-');
                if (commands.ContainsKey(next)) RunCommand(next);
            }
        }

        /// <summary>Calls a registered Lisp function with the arguments of a call written as "(NAME ARG…)".</summary>
        public static object CallLisp(string call)
        {
            var items = ParseList(call.Trim(), out var name);
            if (!lispFunctions.TryGetValue(name, out var method)) throw new System.Exception($"no function definition: {name.ToUpperInvariant()}");
            var doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            var args = items.Count == 0 ? null : new ResultBuffer(items.ToArray());
            return method.Invoke(Target(method, doc), new object[] { args });
        }

        /// <summary>Application.Invoke: calls the registered Lisp function the buffer's first value names.</summary>
        private static ResultBuffer InvokeLisp(ResultBuffer args)
        {
            var items = args.AsArray();
            var name = (string)items[0].Value;
            if (!lispFunctions.TryGetValue(name, out var method)) throw new Autodesk.AutoCAD.Runtime.Exception(ErrorStatus.InvalidInput, $"no function definition: {name}");
            var doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            var result = method.Invoke(Target(method, doc), new object[] { items.Length > 1 ? new ResultBuffer(items.Skip(1).ToArray()) : null });
            switch (result)
            {
                case null: return null;
                case ResultBuffer rb: return rb;
                case bool b: return new ResultBuffer(new TypedValue((int)(b ? LispDataType.T_atom : LispDataType.Nil)));
                case double d: return new ResultBuffer(new TypedValue((int)LispDataType.Double, d));
                case short s: return new ResultBuffer(new TypedValue((int)LispDataType.Int16, s));
                case int n: return new ResultBuffer(new TypedValue((int)LispDataType.Int32, n));
                default: return new ResultBuffer(new TypedValue((int)LispDataType.Text, result.ToString()));
            }
        }

        private static object Target(MethodInfo method, Document doc)
        {
            if (method.IsStatic) return null;
            var key = Tuple.Create(method.DeclaringType, doc);
            if (!instances.TryGetValue(key, out var instance)) instances[key] = instance = Activator.CreateInstance(method.DeclaringType, true);
            return instance;
        }

        /// <summary>Reads "(NAME ARG…)": strings, integers, reals, nil, T and nested lists.</summary>
        private static List<TypedValue> ParseList(string text, out string name)
        {
            int pos = 0;
            var tokens = new List<string>();
            while (pos < text.Length)
            {
                char c = text[pos];
                if (char.IsWhiteSpace(c)) { pos++; continue; }
                if (c == '(' || c == ')') { tokens.Add(c.ToString()); pos++; continue; }
                var sb = new StringBuilder();
                if (c == '"')
                {
                    sb.Append('"');
                    // A backslash keeps the next character as it is, so \n gives the letter n,
                    // unlike AutoLISP, where it is a newline.
                    for (pos++; pos < text.Length && text[pos] != '"'; pos++) sb.Append(text[pos] == '\\' ? text[++pos] : text[pos]);
                    pos++;
                }
                else
                    for (; pos < text.Length && !char.IsWhiteSpace(text[pos]) && text[pos] != '(' && text[pos] != ')'; pos++) sb.Append(text[pos]);
                tokens.Add(sb.ToString());
            }
            if (tokens.Count < 3 || tokens[0] != "(" || tokens[tokens.Count - 1] != ")") throw new System.Exception($"malformed Lisp call: {text}");
            name = tokens[1];
            var values = new List<TypedValue>();
            foreach (var token in tokens.Skip(2).Take(tokens.Count - 3))
            {
                if (token == "(") values.Add(new TypedValue((int)LispDataType.ListBegin));
                else if (token == ")") values.Add(new TypedValue((int)LispDataType.ListEnd));
                else if (token.StartsWith("\"")) values.Add(new TypedValue((int)LispDataType.Text, token.Substring(1)));
                else if (token.Equals("nil", StringComparison.OrdinalIgnoreCase)) values.Add(new TypedValue((int)LispDataType.Nil));
                else if (token.Equals("T", StringComparison.OrdinalIgnoreCase)) values.Add(new TypedValue((int)LispDataType.T_atom));
                // An entity name is written as its hex handle in angle brackets: <2A>.
                else if (token.Length > 2 && token[0] == '<' && token[token.Length - 1] == '>' && long.TryParse(token.Substring(1, token.Length - 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out var h))
                    values.Add(new TypedValue((int)LispDataType.ObjectId, Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Database.GetObjectId(false, new Handle(h), 0)));
                else if (int.TryParse(token, NumberStyles.Integer, CultureInfo.InvariantCulture, out var n))
                    values.Add(n >= short.MinValue && n <= short.MaxValue ? new TypedValue((int)LispDataType.Int16, (short)n) : new TypedValue((int)LispDataType.Int32, n));
                else if (double.TryParse(token, NumberStyles.Float, CultureInfo.InvariantCulture, out var d)) values.Add(new TypedValue((int)LispDataType.Double, d));
                else throw new System.Exception($"unsupported Lisp value: {token}");
                // A list of two or three numbers reaches .NET as a point, as AutoCAD hands it on.
                int end = values.Count - 1, count = end - values.FindLastIndex(v => v.TypeCode == (short)LispDataType.ListBegin) - 1;
                if (token == ")" && (count == 2 || count == 3) && values.Skip(end - count).Take(count).All(v => v.Value is short || v.Value is int || v.Value is double))
                {
                    var xyz = values.Skip(end - count).Take(count).Select(v => Convert.ToDouble(v.Value)).ToArray();
                    values.RemoveRange(end - count - 1, count + 2);
                    values.Add(count == 2 ? new TypedValue((int)LispDataType.Point2d, new Point2d(xyz[0], xyz[1])) : new TypedValue((int)LispDataType.Point3d, new Point3d(xyz[0], xyz[1], xyz[2])));
                }
            }
            return values;
        }

        /// <summary>Writes a returned value as Lisp prints it: a one-value buffer as that value.</summary>
        public static string Format(object value)
        {
            switch (value)
            {
                case null: return "nil";
                case ResultBuffer rb:
                    var items = rb.AsArray();
                    return items.Length == 1 ? Format(items[0]) : "(" + string.Join(" ", items.Select(v => Format(v))) + ")";
                case TypedValue tv when tv.TypeCode == (short)LispDataType.Nil: return "nil";
                case TypedValue tv when tv.TypeCode == (short)LispDataType.T_atom: return "T";
                case TypedValue tv: return Format(tv.Value);
                // Strings are quoted without escaping inner quotes or backslashes, which AutoLISP
                // escapes when it prints a string.
                case string s: return "\"" + s + "\"";
                case Point2d p: return Format(new ResultBuffer(new TypedValue(0, p.X), new TypedValue(0, p.Y)).AsArray());
                case Point3d p: return Format(new ResultBuffer(new TypedValue(0, p.X), new TypedValue(0, p.Y), new TypedValue(0, p.Z)).AsArray());
                case TypedValue[] list: return "(" + string.Join(" ", list.Select(v => Format(v))) + ")";
                // A real is printed through invariant ToString, so 1.0 gives 1, where AutoLISP
                // prints 1.0.
                case IFormattable f: return f.ToString(null, CultureInfo.InvariantCulture);
                default: return value.ToString();
            }
        }
    }
}
