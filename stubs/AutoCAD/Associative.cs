// Stand-in for AutoCAD's associative framework (Autodesk.AutoCAD.DatabaseServices): not the real API.
// A network belongs to an object (a space) and holds actions; a variable (a named parameter) holds an
// arithmetic expression (numbers, + - * /, parentheses, the names of the network's other variables)
// and its value.
using System.Globalization;
using Autodesk.AutoCAD.Runtime;

namespace Autodesk.AutoCAD.DatabaseServices
{
    public partial class AssocNetwork : DBObject
    {
        public ObjectId OwningObjectId { get; set; }
        public List<ObjectId> Actions { get; set; } = new List<ObjectId>();

        public ObjectIdCollection GetActions => new ObjectIdCollection(Actions.Where(id => id.IsValid && !id.IsErased).ToArray());

        public void AddAction(ObjectId actionId, bool alsoSetAsDatabaseOwner)
        {
            Actions.Add(actionId);
            // alsoSetAsDatabaseOwner is ignored here, while AutoCAD can make the network the
            // action's database owner.
            if (actionId.Open(OpenMode.ForRead) is AssocVariable v) v.NetworkId = ObjectId;
        }

        /// <summary>The network of an object (a space), made on request.</summary>
        public static ObjectId GetInstanceFromObject(ObjectId owningObjectId, bool createIfDoesNotExist, bool addToTopLevelNetwork, string dictionaryKey)
        {
            var db = owningObjectId.Database;
            var found = db.Objects.Values.OfType<AssocNetwork>().FirstOrDefault(n => !n.IsErased && n.OwningObjectId == owningObjectId);
            if (found != null) return found.ObjectId;
            // addToTopLevelNetwork and dictionaryKey are ignored, so a new network is not added to
            // the database's top-level network as AutoCAD does on request.
            return createIfDoesNotExist ? db.AddDBObject(new AssocNetwork { OwningObjectId = owningObjectId }) : ObjectId.Null;
        }
    }

    public partial class AssocVariable : DBObject
    {
        public string Name { get; set; } = "";
        public string Expression { get; set; } = "";
        public ObjectId NetworkId { get; set; }
        [Newtonsoft.Json.JsonProperty] private TypedValue[] value = new TypedValue[0];

        [Newtonsoft.Json.JsonIgnore]
        public ResultBuffer Value
        {
            get => new ResultBuffer(value);
            set => this.value = value?.AsArray() ?? new TypedValue[0];
        }

        public void SetName(string newName, bool updateReferencingExpressions)
        {
            string old = Name;
            Name = newName;
            if (!updateReferencingExpressions || old.Length == 0) return;
            foreach (var v in Siblings()) v.Expression = System.Text.RegularExpressions.Regex.Replace(v.Expression, $@"\b{System.Text.RegularExpressions.Regex.Escape(old)}\b", newName);
        }

        /// <summary>A name starts with a letter and holds letters, digits and underscores; the expression must evaluate.</summary>
        public ErrorStatus ValidateNameAndExpression(string nameToValidate, string expressionToValidate, ref string errorMessage)
        {
            if (!System.Text.RegularExpressions.Regex.IsMatch(nameToValidate ?? "", @"^[A-Za-z][A-Za-z0-9_]*$")) { errorMessage = $"Invalid name: {nameToValidate}"; return ErrorStatus.InvalidInput; }
            try { Evaluate(expressionToValidate, new HashSet<string> { nameToValidate }); }
            catch (System.Exception e) { errorMessage = e.Message; return ErrorStatus.InvalidInput; }
            errorMessage = "";
            return ErrorStatus.OK;
        }

        public ErrorStatus SetExpression(string newExpression, string evaluatorId, bool checkForCyclicalDependencies, bool updateDependenciesOnReferencedSymbols, ref string errorMessage, bool silentMode)
        {
            // evaluatorId, checkForCyclicalDependencies, updateDependenciesOnReferencedSymbols and
            // silentMode are ignored. Cycles are always rejected through the visiting set, and an
            // invalid expression leaves Expression unchanged.
            try { Evaluate(newExpression, new HashSet<string> { Name }); }
            catch (System.Exception e) { errorMessage = e.Message; return ErrorStatus.InvalidInput; }
            Expression = newExpression;
            errorMessage = "";
            return ErrorStatus.OK;
        }

        public ErrorStatus EvaluateExpression(ref ResultBuffer evaluatedExpressionValue)
        {
            try { evaluatedExpressionValue = new ResultBuffer(new TypedValue((int)DxfCode.Real, Evaluate(Expression, new HashSet<string> { Name }))); }
            catch (System.Exception) { return ErrorStatus.InvalidInput; }
            return ErrorStatus.OK;
        }

        private IEnumerable<AssocVariable> Siblings()
            => NetworkId.IsValid ? ((AssocNetwork)NetworkId.Open(OpenMode.ForRead)).GetActions.Select(id => id.Open(OpenMode.ForRead)).OfType<AssocVariable>().Where(v => v != this) : Enumerable.Empty<AssocVariable>();

        /// <summary>Evaluates an expression; a name stands for that variable's expression (no cycles).</summary>
        private double Evaluate(string text, HashSet<string> visiting)
        {
            int pos = 0;
            double result = Sum(text, ref pos, visiting);
            Skip(text, ref pos);
            if (pos != text.Length) throw new FormatException($"Unexpected '{text.Substring(pos)}' in {text}");
            return result;
        }

        private static void Skip(string t, ref int p) { while (p < t.Length && char.IsWhiteSpace(t[p])) p++; }

        private double Sum(string t, ref int p, HashSet<string> visiting)
        {
            double v = Product(t, ref p, visiting);
            for (Skip(t, ref p); p < t.Length && (t[p] == '+' || t[p] == '-'); Skip(t, ref p))
                v = t[p++] == '+' ? v + Product(t, ref p, visiting) : v - Product(t, ref p, visiting);
            return v;
        }

        private double Product(string t, ref int p, HashSet<string> visiting)
        {
            double v = Factor(t, ref p, visiting);
            for (Skip(t, ref p); p < t.Length && (t[p] == '*' || t[p] == '/'); Skip(t, ref p))
                v = t[p++] == '*' ? v * Factor(t, ref p, visiting) : v / Factor(t, ref p, visiting);
            return v;
        }

        private double Factor(string t, ref int p, HashSet<string> visiting)
        {
            Skip(t, ref p);
            if (p >= t.Length) throw new FormatException($"Incomplete expression: {t}");
            if (t[p] == '-') { p++; return -Factor(t, ref p, visiting); }
            if (t[p] == '(')
            {
                p++;
                double v = Sum(t, ref p, visiting);
                Skip(t, ref p);
                if (p >= t.Length || t[p++] != ')') throw new FormatException($"Missing ')' in {t}");
                return v;
            }
            int start = p;
            if (char.IsLetter(t[p]))
            {
                while (p < t.Length && (char.IsLetterOrDigit(t[p]) || t[p] == '_')) p++;
                string name = t.Substring(start, p - start);
                var other = Siblings().FirstOrDefault(v => v.Name == name) ?? throw new FormatException($"Unknown variable: {name}");
                if (!visiting.Add(name)) throw new FormatException($"Cyclic reference to {name}");
                double value = other.Evaluate(other.Expression, visiting);
                visiting.Remove(name);
                return value;
            }
            while (p < t.Length && (char.IsDigit(t[p]) || t[p] == '.')) p++;
            return double.Parse(t.Substring(start, p - start), CultureInfo.InvariantCulture);
        }
    }
}
