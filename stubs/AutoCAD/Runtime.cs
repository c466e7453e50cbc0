// Stand-in for the AutoCAD .NET runtime types (Autodesk.AutoCAD.Runtime): not the real API,
// only what the plug-ins call, so that they compile and run under stubs/AcadHost.
namespace Autodesk.AutoCAD.Runtime
{
    public interface IExtensionApplication
    {
        void Initialize();
        void Terminate();
    }

    [AttributeUsage(AttributeTargets.Assembly)]
    public sealed class ExtensionApplicationAttribute : Attribute
    {
        public ExtensionApplicationAttribute(Type type) { Type = type; }
        public Type Type { get; }
    }

    [AttributeUsage(AttributeTargets.Method)]
    public sealed class LispFunctionAttribute : Attribute
    {
        public LispFunctionAttribute(string globalName) { GlobalName = globalName; }
        public string GlobalName { get; }
    }

    [Flags]
    public enum CommandFlags { Modal = 0, Transparent = 1, UsePickSet = 2, Redraw = 4, NoPerspective = 8, NoMultiple = 16, NoTileMode = 32, NoPaperSpace = 64, NoOem = 256, Undefined = 512, InProgress = 1024, Defun = 2048, NoNewStack = 65536, NoInternalLock = 131072, DocReadLock = 524288, DocExclusiveLock = 1048576, Session = 2097152, Interruptible = 4194304, NoHistory = 8388608, NoUndoMarker = 16777216, NoBlockEditor = 33554432, NoActionRecording = 67108864, ActionMacro = 134217728, NoInferConstraint = 1073741824 }

    [AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
    public sealed class CommandMethodAttribute : Attribute
    {
        public CommandMethodAttribute(string globalName) : this(null, globalName, CommandFlags.Modal) { }
        public CommandMethodAttribute(string globalName, CommandFlags flags) : this(null, globalName, flags) { }
        public CommandMethodAttribute(string groupName, string globalName, CommandFlags flags) : this(groupName, globalName, null, flags) { }
        public CommandMethodAttribute(string groupName, string globalName, string localizedNameId, CommandFlags flags)
        {
            GroupName = groupName; GlobalName = globalName; LocalizedNameId = localizedNameId; Flags = flags;
        }
        public string GroupName { get; }
        public string GlobalName { get; }
        public string LocalizedNameId { get; }
        public CommandFlags Flags { get; }
    }

    /// <summary>Type codes of the values a Lisp function takes and returns.</summary>
    public enum LispDataType
    {
        None = 5000, Double = 5001, Point2d = 5002, Int16 = 5003, Angle = 5004, Text = 5005, ObjectId = 5006,
        SelectionSet = 5007, Orientation = 5008, Point3d = 5009, Int32 = 5010, Void = 5014, ListBegin = 5016,
        ListEnd = 5017, DottedPair = 5018, Nil = 5019, DxfCode = 5020, T_atom = 5021
    }

    public enum AngularUnitFormat { Degrees = 0, DegreesMinutesSeconds = 1, Gradians = 2, Radians = 3, SurveyorUnits = 4 }

    /// <summary>Angles to and from text (radians inside; the text in the unit format asked for).</summary>
    public static partial class Converter
    {
        public static string AngleToString(double value, AngularUnitFormat format, int precision)
        {
            var ci = System.Globalization.CultureInfo.InvariantCulture;
            double degrees = value * 180 / Math.PI;
            switch (format)
            {
                case AngularUnitFormat.Radians: return value.ToString("F" + precision, ci) + "r";
                case AngularUnitFormat.Gradians: return (value * 200 / Math.PI).ToString("F" + precision, ci) + "g";
                case AngularUnitFormat.DegreesMinutesSeconds:
                    int d = (int)Math.Floor(degrees), m = (int)Math.Floor((degrees - d) * 60);
                    double s = ((degrees - d) * 60 - m) * 60;
                    return precision <= 0 ? $"{d}d" : precision <= 2 ? $"{d}d{m}'" : $"{d}d{m}'{s.ToString("F" + Math.Max(0, precision - 4), ci)}\"";
                // SurveyorUnits also falls to this branch and comes out as plain decimal degrees
                // in this stub, unlike AutoCAD, which writes a bearing from north or south towards
                // east or west.
                default: return degrees.ToString("F" + precision, ci);
            }
        }

        /// <summary>Reads degrees ("45", "45d30'15\""), radians ("0.78r") or grads ("50g").</summary>
        public static double StringToAngle(string value)
        {
            var ci = System.Globalization.CultureInfo.InvariantCulture;
            var t = value.Trim().ToLowerInvariant();
            if (t.EndsWith("r")) return double.Parse(t.TrimEnd('r'), ci);
            if (t.EndsWith("g")) return double.Parse(t.TrimEnd('g'), ci) * Math.PI / 200;
            var parts = t.Split(new[] { 'd', '\'', '"' }, StringSplitOptions.RemoveEmptyEntries);
            double deg = 0;
            for (int i = 0; i < parts.Length; i++) deg += double.Parse(parts[i], ci) / Math.Pow(60, i);
            return deg * Math.PI / 180;
        }
    }

    public enum ErrorStatus { OK = 0, NotImplementedYet = 2, NotApplicable = 3, InvalidInput = 5, OutOfRange = 13, InvalidIndex = 23, InvalidExtents = 33, NoDatabase = 49, KeyNotFound = 52, DuplicateRecordName = 55, NullObjectId = 89, WrongObjectType = 90, WasErased = 91, UserBreak = 107, FilerError = 146, AlreadyInDb = 202, RegisteredApplicationIdNotFound = 208, OnLockedLayer = 289, PointNotOnEntity = 445, InvalidDxfCode = 27, NoActiveTransactions = 127 }

    public class Exception : System.Exception
    {
        public Exception() { }
        /// <summary>
        /// The message here is the bare status name, such as "KeyNotFound", whereas AutoCAD's
        /// runtime exceptions show the status with an e prefix, such as "eKeyNotFound".
        /// </summary>
        public Exception(ErrorStatus errorStatus) : base(errorStatus.ToString()) { ErrorStatus = errorStatus; }
        public Exception(ErrorStatus errorStatus, string message) : base(message) { ErrorStatus = errorStatus; }
        public ErrorStatus ErrorStatus { get; }
    }
}
