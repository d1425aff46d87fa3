/*
 * Expressions of conditions and columns: an attribute reference, a constant (or list of
 * constants), an aggregate function over another expression and a reference to a parent query's
 * column. Each is written to JSON and XML under a class tag, and read back through the creators
 * registered for the tags (the DB part adds its own).
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Xml.Linq;
using EasyData;
using Newtonsoft.Json.Linq;

namespace Korzh.EasyQuery
{
    public interface IExpressionCreator
    {
        /// <summary>Creates an empty expression for the class tag, or null for tags it does not know.</summary>
        EqExpression Create(DataModel model, string tag);
    }

    public abstract class EqExpression
    {
        /// <summary>
        /// Static, so one list of creators serves every model and every thread; each access to it
        /// takes a lock on the list.
        /// </summary>
        private static readonly List<IExpressionCreator> _creators = new List<IExpressionCreator>();

        /// <summary>
        /// Allows one creator per concrete type: a second instance of a type already listed is
        /// ignored. A new type goes to the front, so it is asked before earlier creators and can
        /// take over tags they also handle.
        /// </summary>
        public static void RegisterCreator(IExpressionCreator creator)
        {
            lock (_creators) {
                if (!_creators.Any(c => c.GetType() == creator.GetType()))
                    _creators.Insert(0, creator);
            }
        }

        public static EqExpression Create(DataModel model, string tag)
        {
            lock (_creators) {
                // Creators are asked in list order, newest type first, and the first non-null
                // result wins. If every creator returns null, including for a null tag, a
                // QueryException is thrown.
                foreach (var creator in _creators) {
                    var expr = creator.Create(model, tag);
                    if (expr != null) return expr;
                }
            }
            throw new QueryException($"Unknown expression class '{tag}'");
        }

        protected EqExpression(DataModel model) { Model = model; }

        public DataModel Model { get; protected set; }
        public abstract string Tag { get; }
        public virtual DataKind Kind { get; set; } = DataKind.Scalar;
        public virtual DataType DataType { get; set; } = DataType.Unknown;
        private string _value = "";
        /// <summary>
        /// Fires OnChanged only when the value really differs, so setting the same string twice
        /// notifies the holder once.
        /// </summary>
        public virtual string Value { get => _value; set { if (_value != value) { _value = value; OnChanged(); } } }
        private string _text;
        /// <summary>
        /// While no text is set, Text returns Value. Setting Text back to null restores that
        /// fallback.
        /// </summary>
        public virtual string Text { get => _text ?? Value; set { if (_text != value) { _text = value; OnChanged(); } } }

        /// <summary>Set by the holder (condition, column, aggregate) to hear of this expression's changes.</summary>
        internal Action Owner;
        /// <summary>
        /// Does nothing until a holder has set Owner.
        /// </summary>
        protected void OnChanged() => Owner?.Invoke();
        /// <summary>The attribute this expression is based on, if any.</summary>
        public virtual EntityAttr Attribute => null;
        public virtual bool HasSubQuery => false;

        /// <summary>
        /// Text is stored explicitly, equal to value when no text is passed, so a later change of
        /// Value no longer shows through Text. Each of the two assignments can fire OnChanged on
        /// its own.
        /// </summary>
        public void SetContent(string value, string text = null)
        {
            Value = value;
            Text = text ?? value;
        }

        /// <summary>
        /// Copies by a JSON round trip, so the copy has only what WriteJsonProps writes and no
        /// Owner. An attribute expression looks its attribute up again by id.
        /// </summary>
        public virtual EqExpression Clone() => FromJson(Model, ToJson());

        #region JSON / XML
        public JObject ToJson()
        {
            // The tag is written before the subclass properties, and FromJson reads it back to
            // choose the class.
            var obj = new JObject { ["tag"] = Tag };
            WriteJsonProps(obj);
            return obj;
        }

        protected virtual void WriteJsonProps(JObject obj) { }
        protected virtual void ReadJsonProps(JObject obj) { }

        public static EqExpression FromJson(DataModel model, JObject obj)
        {
            var expr = Create(model, (string)obj["tag"]);
            // Create throws for an unknown tag before ReadJsonProps runs, so a partly read
            // expression is never returned.
            expr.ReadJsonProps(obj);
            return expr;
        }

        /// <summary>XML keeps the same properties as attributes of an Expr element.</summary>
        public XElement ToXml()
        {
            var el = new XElement("Expr");
            // Scalar properties become XML attributes holding their text, which the casts in
            // ReadJsonProps turn back into numbers or flags. An object property, such as an
            // aggregate's "arg", becomes a child element named after the property and wrapping the
            // nested expression's own Expr element.
            foreach (var prop in ToJson().Properties())
                el.Add(prop.Value.Type == JTokenType.Object
                    ? (object)new XElement(prop.Name, FromJson(Model, (JObject)prop.Value).ToXml())
                    : new XAttribute(prop.Name, prop.Value.ToString()));
            return el;
        }

        public static EqExpression FromXml(DataModel model, XElement el)
        {
            var obj = new JObject();
            foreach (var attr in el.Attributes()) obj[attr.Name.LocalName] = attr.Value;
            // Reverses ToXml: a child element is read only if it wraps an Expr element. Other
            // children are skipped.
            foreach (var child in el.Elements()) {
                var inner = child.Element("Expr");
                if (inner != null) obj[child.Name.LocalName] = FromXml(model, inner).ToJson();
            }
            return FromJson(model, obj);
        }
        #endregion

        public override string ToString() => Text;
    }

    public class EntityAttrExpr : EqExpression
    {
        private EntityAttr _attr;

        public EntityAttrExpr(DataModel model) : base(model) { }

        public EntityAttrExpr(DataModel model, EntityAttr attr) : base(model) { SetAttribute(attr); }

        public override string Tag => "ENTATTR";
        public override EntityAttr Attribute => _attr;
        public bool IsParentExpr { get; set; }

        /// <summary>Writing an attribute id takes that attribute (a ghost for an unknown id).</summary>
        public override string Value {
            get => base.Value;
            // Does nothing when the id already names the current attribute. An id the model lacks
            // gets a ghost attribute, so the id survives until it is validated or cleaned up.
            set { if (value != _attr?.Id) SetAttribute(Model.FindEntityAttr(value) ?? Model.CreateGhostAttribute(value)); }
        }

        public void SetAttribute(EntityAttr attr)
        {
            _attr = attr;
            // Passing null clears the attribute but leaves the previous Value, Text and DataType
            // in place. With an attribute, base.Value is set directly, which skips the lookup in
            // the overriding setter.
            if (attr != null) {
                base.Value = attr.Id;
                base.Text = attr.Caption;
                base.DataType = attr.DataType;
            }
        }

        /// <summary>
        /// Read from the attribute on every call, so a later change to the attribute's type shows
        /// here.
        /// </summary>
        public override DataType DataType { get => _attr?.DataType ?? base.DataType; set => base.DataType = value; }

        protected override void WriteJsonProps(JObject obj)
        {
            // With no attribute, the id last held in Value is written instead.
            obj["id"] = _attr?.Id ?? Value;
            if (IsParentExpr) obj["parent"] = true;
        }

        protected override void ReadJsonProps(JObject obj)
        {
            var id = (string)obj["id"];
            // The parent flag is written only when true, so a missing flag reads as false.
            IsParentExpr = (bool?)obj["parent"] ?? false;
            // A missing id is read as null. FindEntityAttr returns null for it, so a ghost with a
            // null id is created.
            SetAttribute(Model.FindEntityAttr(id) ?? Model.CreateGhostAttribute(id));
        }
    }

    public class ConstExpr : EqExpression
    {
        public ConstExpr(DataModel model) : base(model) { }

        public ConstExpr(DataModel model, DataType dataType) : this(model, dataType, DataKind.Scalar, "") { }

        public ConstExpr(DataModel model, DataType dataType, string value) : this(model, dataType, DataKind.Scalar, value) { }

        public ConstExpr(DataModel model, DataType dataType, DataKind kind, string value) : base(model)
        {
            DataType = dataType;
            Kind = kind;
            // A null value is stored as an empty string.
            Value = value ?? "";
        }

        public override string Tag => "CONST";

        protected override void WriteJsonProps(JObject obj)
        {
            obj["dtype"] = (int)DataType;
            obj["kind"] = (int)Kind;
            obj["val"] = Value;
            // Text is written only when it differs from Value. On reading, a missing "txt" makes
            // Text equal to Value again.
            if (Text != Value) obj["txt"] = Text;
        }

        protected override void ReadJsonProps(JObject obj)
        {
            // A missing type or kind falls back to the enum's zero value.
            DataType = (DataType)((int?)obj["dtype"] ?? 0);
            Kind = (DataKind)((int?)obj["kind"] ?? 0);
            // Constants saved with the older macro forms are turned into the ${Name} form as they
            // are read.
            Value = Model.ToNewMacrosFormat((string)obj["val"] ?? "");
            Text = (string)obj["txt"] ?? Value;
        }
    }

    public class AggrFuncExpr : EqExpression
    {
        public AggrFuncExpr(DataModel model) : base(model) { }

        public AggrFuncExpr(DataModel model, string funcId, EqExpression argument) : base(model)
        {
            FuncId = funcId;
            Argument = argument;
        }

        public override string Tag => "AGGRFUNC";

        private string _funcId;
        public string FuncId {
            // The id of the resolved function wins. An id with no matching model function is still
            // kept in _funcId, while Function stays null.
            get => Function?.Id ?? _funcId;
            set { _funcId = value; Function = Model?.AggrFunctions.FindById(value); }
        }
        private AggrFunction _function;
        public AggrFunction Function { get => _function; set { _function = value; OnChanged(); } }
        private EqExpression _argument;
        public EqExpression Argument {
            get => _argument;
            // The argument's own changes are passed on to this expression's holder. Replacing the
            // argument does not itself fire OnChanged.
            set { _argument = value; if (value != null) value.Owner = OnChanged; }
        }
        public override EntityAttr Attribute => Argument?.Attribute;

        public override DataType DataType {
            // AVG's result type is Float, so AVG gives Float for any argument. SUM's is Unknown,
            // so SUM over an Int32 attribute gives Int32. Assigned types are ignored.
            get => Function != null && Function.ResultType != DataType.Unknown ? Function.ResultType : (Argument?.DataType ?? DataType.Unknown);
            set { }
        }

        public override string Text {
            // Built from the function caption and the argument text, for example "Sum of" and
            // "Amount" give "Sum of Amount". Setting it has no effect.
            get => (Function?.Caption ?? FuncId) + " " + Argument?.Text;
            set { }
        }

        /// <summary>
        /// Also derived, as function id plus the argument's value in parentheses. The setter is
        /// ignored, so SetContent does nothing here.
        /// </summary>
        public override string Value { get => FuncId + "(" + Argument?.Value + ")"; set { } }

        protected override void WriteJsonProps(JObject obj)
        {
            obj["func"] = FuncId;
            if (Argument != null) obj["arg"] = Argument.ToJson();
        }

        protected override void ReadJsonProps(JObject obj)
        {
            FuncId = (string)obj["func"];
            // With no "arg" object, Argument stays null and the Value reads "SUM()".
            if (obj["arg"] is JObject arg) Argument = FromJson(Model, arg);
        }
    }

    public class ParentColumnExpr : EqExpression
    {
        public ParentColumnExpr(DataModel model) : base(model) { }
        /// <summary>
        /// ColumnId and Value are kept equal, both here and when read from JSON.
        /// </summary>
        public ParentColumnExpr(DataModel model, string columnId) : base(model) { ColumnId = columnId; Value = columnId; }

        public override string Tag => "PARENTCOL";
        public string ColumnId { get; set; }
        public string Name { get; set; } = "";

        protected override void WriteJsonProps(JObject obj)
        {
            obj["col"] = ColumnId;
            obj["name"] = Name;
        }

        protected override void ReadJsonProps(JObject obj)
        {
            ColumnId = Value = (string)obj["col"];
            Name = (string)obj["name"] ?? "";
        }
    }

    public class BasicExpressionsCreator : IExpressionCreator
    {
        public EqExpression Create(DataModel model, string tag)
        {
            // Unknown tags return null, so EqExpression.Create goes on to the next creator.
            switch (tag) {
                case "ENTATTR": return new EntityAttrExpr(model);
                case "CONST": return new ConstExpr(model);
                case "AGGRFUNC": return new AggrFuncExpr(model);
                case "PARENTCOL": return new ParentColumnExpr(model);
                default: return null;
            }
        }
    }

    /// <summary>The expressions of a condition: [0] the base attribute, [1..] the values.</summary>
    public class ExpressionList : Collection<EqExpression>
    {
        private readonly Condition _owner;
        internal ExpressionList(Condition owner) { _owner = owner; }

        /// <summary>Lets the expression report its own changes (value, text) to the condition.</summary>
        private EqExpression Own(EqExpression item)
        {
            // Replaces any earlier Owner, so an expression placed in this list reports its changes
            // to this condition only.
            if (item != null) item.Owner = () => _owner.Changed(this, ChangeType.ExpressionChanged);
            return item;
        }

        /// <summary>
        /// Inserting only attaches the owner. Replacing an item also raises Changed at once.
        /// </summary>
        protected override void InsertItem(int index, EqExpression item) => base.InsertItem(index, Own(item));

        protected override void SetItem(int index, EqExpression item)
        {
            base.SetItem(index, Own(item));
            _owner.Changed(this, ChangeType.ExpressionChanged);
        }
    }

    /// <summary>Splits an operator's display format such as "{expr1} [[is between]] {expr2} [[and]] {expr3}"
    /// into operand, operator and text tokens. The first [[...]] part is the operator, later ones are text.</summary>
    public class DisplayFormatParser
    {
        public enum TokenType { None, Operator, Operand, Text }

        private string _format = "";
        private int _pos;
        private bool _operatorSeen;

        public TokenType Token { get; private set; }
        public string TokenText { get; private set; } = "";
        /// <summary>1-based expression number of an operand token.</summary>
        public int ExprNum { get; private set; }

        /// <summary>
        /// Must be called before Next. The format starts empty, so Next on a parser that was never
        /// started returns false.
        /// </summary>
        public void Start(string format)
        {
            _format = format ?? "";
            _pos = 0;
            _operatorSeen = false;
            Token = TokenType.None;
        }

        /// <summary>
        /// For "{expr1} [[is between]] {expr2} [[and]] {expr3}", the tokens are: Operand 1,
        /// Operator "is between", Operand 2, Text "and", Operand 3. Spaces between tokens are
        /// skipped.
        /// </summary>
        public bool Next()
        {
            while (_pos < _format.Length && _format[_pos] == ' ') _pos++;
            if (_pos >= _format.Length) { Token = TokenType.None; return false; }
            if (_format[_pos] == '{') {
                int end = _format.IndexOf('}', _pos);
                // A '{' with no closing '}' is not an operand and falls through to the text
                // handling below.
                if (end > _pos) {
                    TokenText = _format.Substring(_pos + 1, end - _pos - 1);
                    _pos = end + 1;
                    Token = TokenType.Operand;
                    // The number comes from removing "expr", so "{expr2}" gives 2. A name that is
                    // not numeric, such as "{const}", gives 0.
                    ExprNum = int.TryParse(TokenText.Replace("expr", ""), out var n) ? n : 0;
                    return true;
                }
            }
            if (string.CompareOrdinal(_format, _pos, "[[", 0, 2) == 0) {
                int end = _format.IndexOf("]]", _pos + 2, StringComparison.Ordinal);
                // An unclosed "[[" takes the rest of the format as its text.
                if (end < 0) end = _format.Length;
                TokenText = _format.Substring(_pos + 2, end - _pos - 2);
                _pos = Math.Min(_format.Length, end + 2);
                Token = _operatorSeen ? TokenType.Text : TokenType.Operator;
                _operatorSeen = true;
                return true;
            }
            // The search starts one past the current position, so a lone '{' or '[' standing here
            // becomes part of the text. The text runs up to the next '{' or '['.
            int next = _format.IndexOfAny(new[] { '{', '[' }, _pos + 1);
            if (next < 0) next = _format.Length;
            TokenText = _format.Substring(_pos, next - _pos).Trim();
            _pos = next;
            Token = TokenType.Text;
            return true;
        }
    }
}
