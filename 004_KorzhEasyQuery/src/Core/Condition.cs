/*
 * A condition of a query: either a simple condition (attribute expression, operator, value
 * expressions) or a group of conditions joined by a linking type. Changes are reported to the query
 * unless the condition is in update mode or is silent (extra conditions). Conditions are written to
 * JSON and XML and read back against the query's model.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Linq;
using EasyData;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Korzh.EasyQuery
{
    public enum ConditionTag { Simple = 1, Group = 2 }

    public enum ChangeType { ConditionsChanged, TestToggled, ExpressionChanged, OperatorChanged, LinkingChanged }

    public class ConditionsChangeEventArgs : EventArgs
    {
        public ConditionsChangeEventArgs(Condition condition, ChangeType changeType)
        {
            Condition = condition;
            ChangeType = changeType;
        }
        public Condition Condition { get; }
        public ChangeType ChangeType { get; }
        public static ConditionsChangeEventArgs Default { get; } = new ConditionsChangeEventArgs(null, ChangeType.ConditionsChanged);
    }

    public delegate void ConditionsChangedEventHandler(object sender, ConditionsChangeEventArgs e);

    public class Condition
    {
        /// <summary>
        /// How the conditions of a group are joined. The pairs name the same joining:
        /// All/And (AND), Any/Or (OR), None/OrNot (NOT (.. OR ..)), NotAll/AndNot (NOT (.. AND ..)).
        /// </summary>
        public enum LinkType { All = 0, And = 0, AndAll = 0, Any = 1, Or = 1, None = 2, OrNot = 2, NotAll = 3, AndNot = 3 }

        internal bool _isRoot;
        internal bool _isSilent;
        private int _updateCount;
        private bool _changedInUpdate;
        private Operator _operator;

        /// <summary>
        /// The query is fixed at construction and supplies the model, the factories for child
        /// conditions and the change event; the tag cannot change later, so a simple condition
        /// never becomes a group.
        /// </summary>
        public Condition(Query query, ConditionTag tag)
        {
            Query = query;
            Tag = tag;
            Conditions = new ConditionList(this);
            Expressions = new ExpressionList(this);
        }

        public Query Query { get; }
        public DataModel Model => Query?.Model;
        public ConditionTag Tag { get; }
        public bool IsGroup => Tag == ConditionTag.Group;
        public bool IsRoot => _isRoot;
        public Condition Parent { get; internal set; }
        public ConditionList Conditions { get; }
        public ExpressionList Expressions { get; }

        /// <summary>
        /// Groups start with All, which joins their conditions with AND.
        /// </summary>
        private LinkType _linking = LinkType.All;
        public LinkType Linking {
            get => _linking;
            // The change is reported only when the value really differs, so assigning the current
            // linking again raises no event.
            set { if (_linking != value) { _linking = value; Changed(this, ChangeType.LinkingChanged); } }
        }

        public string LinkingStr => LinkTypeToStr(Linking);

        /// <summary>
        /// Aliases share numeric values, so And, AndAll, Or, OrNot and AndNot come out as All, Any,
        /// None or NotAll; this string is what ToXml writes and StrToLinkType reads back.
        /// </summary>
        public static string LinkTypeToStr(LinkType linkType)
        {
            switch (linkType) {
                case LinkType.Any: return "Any";
                case LinkType.None: return "None";
                case LinkType.NotAll: return "NotAll";
                default: return "All";
            }
        }

        /// <summary>
        /// Matching ignores case and Enum.TryParse also accepts numeric text, so "2" gives None;
        /// null or unknown text falls back to All.
        /// </summary>
        public static LinkType StrToLinkType(string s)
        {
            // The group row offers "not all" with a space.
            return Enum.TryParse<LinkType>(s?.Replace(" ", ""), true, out var result) ? result : LinkType.All;
        }

        /// <summary>
        /// A disabled condition is left out of GetText and is written as "enabled": false, since
        /// only the non-default value is stored.
        /// </summary>
        private bool _isEnabled = true;
        public bool IsEnabled {
            get => _isEnabled;
            set { if (_isEnabled != value) { _isEnabled = value; Changed(this, ChangeType.TestToggled); } }
        }

        public bool IsInJoin { get; set; }
        public bool IsParameterized { get; set; }

        /// <summary>A group holds no conditions; a simple condition has no base expression.</summary>
        public bool IsEmpty => IsGroup ? Conditions.Count == 0 : BaseExpr == null;

        /// <summary>True when this condition, or for a group any condition inside, is enabled.</summary>
        public bool HasEnabled => IsEnabled && (!IsGroup || Conditions.Any(c => c.HasEnabled));

        /// <summary>A simple condition over an aggregate goes to HAVING.</summary>
        public bool IsHaving => !IsGroup && BaseExpr is AggrFuncExpr;

        /// <summary>
        /// The position in the parent's list, or -1 for a condition that has no parent.
        /// </summary>
        public int Index => Parent?.Conditions.IndexOf(this) ?? -1;

        /// <summary>
        /// Counts parents up to the top, so the root is level 0 and its direct children are level
        /// 1.
        /// </summary>
        public int Level => Parent == null ? 0 : Parent.Level + 1;

        /// <summary>Number path from the root, e.g. "2.1"; empty for the root.</summary>
        public string FullNum {
            get {
                if (Parent == null) return "";
                var parentNum = Parent.FullNum;
                var num = (Index + 1).ToString();
                return parentNum == "" ? num : parentNum + "." + num;
            }
        }

        public EqExpression BaseExpr {
            get => Expressions.Count > 0 ? Expressions[0] : null;
            // Slot 0 always holds the attribute expression; the value expressions follow it, one
            // per operand of the operator.
            set {
                if (Expressions.Count == 0) Expressions.Add(value); else Expressions[0] = value;
                // Without an operator the attribute's first operation is taken, as CreateSimpleCondition(attrId) does.
                if (_operator == null && value?.Attribute != null) Operator = value.Attribute.Operations.FirstOrDefault();
            }
        }

        public EntityAttr BaseAttr => BaseExpr?.Attribute;

        /// <summary>
        /// Setting an operator sizes the value slots to its operands. Slots that exist keep their
        /// expressions; new ones get constants of the operand's type (the attribute's type when the
        /// operand has none) holding the operand's default value.
        /// </summary>
        public Operator Operator {
            // LoadFromJson and LoadFromXml assign the backing field directly, so loaded
            // expressions keep their slots and no OperatorChanged is raised while loading.
            get => _operator;
            set {
                _operator = value;
                if (value != null) {
                    // Slot 0 plus one slot per operand; for an operator with two operands needed
                    // is 3, so [attr] grows to [attr, const, const] and [attr, a, b, c] shrinks to
                    // [attr, a, b].
                    int needed = value.Operands.Count + 1;
                    while (Expressions.Count > needed && Expressions.Count > 1) Expressions.RemoveAt(Expressions.Count - 1);
                    for (int i = 1; i < needed; i++) {
                        var operand = value.GetOperand(i);
                        // Picks the type for a new constant: the operand's own type, else the base
                        // expression's type, else Unknown when there is no base expression.
                        var dataType = operand.DataType == DataType.Unknown ? (BaseExpr?.DataType ?? DataType.Unknown) : operand.DataType;
                        if (i < Expressions.Count) {
                            // Existing constants keep their value, and only their kind is switched
                            // to the one the new operand expects.
                            if (Expressions[i] is ConstExpr c && c.Kind != operand.Kind) c.Kind = operand.Kind;
                        }
                        else {
                            var expr = new ConstExpr(Model, dataType, operand.Kind, operand.DefaultValue);
                            // A null placeholder fills slot 0 when there is no base expression, so
                            // the new constant lands at index i and not at 0.
                            if (Expressions.Count == 0) Expressions.Add(null);
                            Expressions.Add(expr);
                        }
                    }
                }
                // Raised even when value is null or unchanged, unlike Linking and IsEnabled.
                Changed(this, ChangeType.OperatorChanged);
            }
        }

        /// <summary>
        /// Falls back to a fresh operand of the model when no operator is set, so callers always
        /// get an object.
        /// </summary>
        public Operand DefaultOperand => Operator?.DefaultOperand ?? new Operand(Model);

        /// <summary>
        /// Pads with null slots up to index, so a value can be set before the operator has created
        /// its slots; ContainsGhosts then treats those nulls as ghosts.
        /// </summary>
        public void SetValueExpr(int index, EqExpression expr)
        {
            while (Expressions.Count <= index) Expressions.Add(null);
            Expressions[index] = expr;
        }

        #region Update mode and change notification
        /// <summary>
        /// Calls nest; each BeginUpdate needs a matching EndUpdate before deferred changes are
        /// reported.
        /// </summary>
        public void BeginUpdate() => _updateCount++;

        public void EndUpdate()
        {
            // Extra EndUpdate calls are ignored, so the counter never goes below zero.
            if (_updateCount > 0) _updateCount--;
            if (_updateCount == 0 && _changedInUpdate) {
                _changedInUpdate = false;
                // Whatever kind of change happened inside the update, a single ConditionsChanged
                // is reported for it.
                Changed(this, ChangeType.ConditionsChanged);
            }
        }

        /// <summary>Reports a change up to the query. Inside update mode (of this or a parent group)
        /// the report waits for the outermost EndUpdate; silent groups never report.</summary>
        public void Changed(object sender, ChangeType changeType)
        {
            // The flag is stored on the nearest ancestor in update mode; when that ancestor ends
            // its update, its own Changed climbs further and can be deferred again by an outer
            // group.
            for (var c = this; c != null; c = c.Parent) {
                if (c._isSilent) return;
                if (c._updateCount > 0) { c._changedInUpdate = true; return; }
            }
            Query?.OnConditionsChanged(new ConditionsChangeEventArgs(this, changeType));
        }
        #endregion

        #region Tree operations
        /// <summary>Calls the action for each condition below this group; with deep also inside sub-groups.</summary>
        public void Scan(Action<Condition> action, bool deep)
        {
            // Iterates a copy, so the action may add, remove or move conditions without breaking
            // the loop.
            foreach (var cond in Conditions.ToList()) {
                action(cond);
                if (deep && cond.IsGroup) cond.Scan(action, true);
            }
        }

        /// <summary>
        /// Searches depth first in list order and returns the first simple condition whose
        /// attribute equals attr, or null.
        /// </summary>
        public Condition FindCondByAttr(EntityAttr attr)
        {
            foreach (var cond in Conditions) {
                if (cond.IsGroup) {
                    var found = cond.FindCondByAttr(attr);
                    if (found != null) return found;
                }
                else if (cond.BaseAttr == attr) return cond;
            }
            return null;
        }

        /// <summary>Finds the first simple condition with a missing or ghost attribute, a ghost value
        /// attribute or no operator.</summary>
        public bool ContainsGhosts(out Condition ghost)
        {
            // Only value slots (index 1 and up) are checked for null, because slot 0 is tested
            // through BaseAttr.
            foreach (var cond in Conditions) {
                if (cond.IsGroup) {
                    if (cond.ContainsGhosts(out ghost)) return true;
                }
                else if (cond.BaseAttr == null || cond.BaseAttr.IsGhost || cond.Operator == null
                    || cond.Expressions.Skip(1).Any(e => e == null || (e.Attribute != null && e.Attribute.IsGhost))) {
                    ghost = cond;
                    return true;
                }
            }
            ghost = null;
            return false;
        }

        public Condition AddConditionGroup(LinkType linking = LinkType.All)
        {
            // Linking is set before the group is added, while it has no parent yet; adding it then
            // reports one ConditionsChanged through this condition.
            var group = Query.CreateConditionGroup();
            group.Linking = linking;
            Conditions.Add(group);
            return group;
        }

        public Condition Clone()
        {
            // Copies through a JSON round trip, so the copy has no parent and takes nothing that
            // ToJson does not write, such as the root or silent flags.
            var result = IsGroup ? Query.CreateConditionGroup() : Query.CreateSimpleCondition();
            result.LoadFromJson(ToJson());
            return result;
        }

        public void MoveUp()
        {
            // Index is -1 without a parent and 0 at the top, so both cases do nothing.
            int i = Index;
            if (i > 0) Parent.Conditions.Move(i, i - 1);
        }

        public void MoveDown()
        {
            int i = Index;
            // The i >= 0 test keeps Parent from being touched for a parentless condition.
            if (i >= 0 && i < Parent.Conditions.Count - 1) Parent.Conditions.Move(i, i + 1);
        }

        /// <summary>Right: moves the condition into a new group at its place. Left: moves it out of
        /// its group, right after that group (a group left empty is removed).</summary>
        public void ShiftLevel(bool right)
        {
            // The root has no parent, so it cannot be shifted either way.
            var parent = Parent;
            if (parent == null) return;
            // The index is read before removal, because Index is -1 once the condition has left
            // its parent.
            int index = Index;
            if (right) {
                var group = Query.CreateConditionGroup();
                // The new group copies the parent's linking, so the condition joins its siblings
                // as before while it is the group's only member.
                group.Linking = parent.Linking;
                parent.Conditions.Remove(this);
                parent.Conditions.Insert(index, group);
                group.Conditions.Add(this);
            }
            else if (parent.Parent != null) {
                // Example: root [A, G[B]] and B shifted left gives [A, G, B]; G is then empty, so
                // it is removed, leaving [A, B].
                var grand = parent.Parent;
                parent.Conditions.Remove(this);
                // parent.Index is read after this condition was removed from parent, which does
                // not change where the parent stands in grand.
                grand.Conditions.Insert(parent.Index + 1, this);
                if (parent.Conditions.Count == 0) grand.Conditions.Remove(parent);
            }
        }
        #endregion

        public string GetText(QueryTextFormats formats)
        {
            if (IsGroup) {
                // Disabled conditions and groups that produce no text are dropped before joining.
                var parts = Conditions.Where(c => c.IsEnabled).Select(c => c.GetText(formats)).Where(t => t.Length > 0).ToList();
                if (parts.Count == 0) return "";
                // Any and None join with or; All and NotAll join with and.
                var op = Linking == LinkType.Any || Linking == LinkType.None ? " or " : " and ";
                var text = string.Join(op, parts);
                if (Linking == LinkType.None || Linking == LinkType.NotAll) text = "not (" + text + ")";
                else if (!IsRoot && parts.Count > 1) text = "(" + text + ")";
                return text;
            }
            // An incomplete simple condition gives no text, so its group skips it.
            if (Operator == null || BaseExpr == null) return "";
            var result = new StringBuilder();
            var df = new DisplayFormatParser();
            df.Start(Operator.DisplayFormat);
            while (df.Next()) {
                // Tokens are separated by single spaces; an empty operand still gets a space
                // before the next token.
                if (result.Length > 0) result.Append(' ');
                if (df.Token == DisplayFormatParser.TokenType.Operand) {
                    // ExprNum counts from 1, so operand 1 is the attribute at slot 0; numbers
                    // outside the slots give empty text.
                    var expr = df.ExprNum > 0 && df.ExprNum <= Expressions.Count ? Expressions[df.ExprNum - 1] : null;
                    // The attribute text is written bare and value texts are wrapped in single
                    // quotes.
                    result.Append(expr == null ? "" : df.ExprNum == 1 ? expr.Text : "'" + expr.Text + "'");
                }
                else result.Append(df.TokenText);
            }
            return result.ToString();
        }

        #region JSON and XML
        public JObject ToJson()
        {
            // Tag is always written, so a reader can choose between a group and a simple condition
            // before loading.
            var obj = new JObject { ["tag"] = (int)Tag };
            if (!IsEnabled) obj["enabled"] = false;
            if (IsGroup) {
                obj["linking"] = (int)Linking;
                obj["conds"] = new JArray(Conditions.Select(c => c.ToJson()));
            }
            else {
                obj["op"] = Operator?.Id;
                if (IsInJoin) obj["inJoin"] = true;
                if (IsParameterized) obj["param"] = true;
                // Null slots are written as JSON null so that the later expressions keep their
                // positions.
                obj["exprs"] = new JArray(Expressions.Select(e => (JToken)e?.ToJson() ?? JValue.CreateNull()));
            }
            return obj;
        }

        public void LoadFromJson(JObject obj)
        {
            // Update mode folds every change made while loading into one ConditionsChanged at the
            // end; finally restores the counter even when loading throws.
            BeginUpdate();
            try {
                IsEnabled = (bool?)obj["enabled"] ?? true;
                if (IsGroup) {
                    Linking = (LinkType)((int?)obj["linking"] ?? 0);
                    Conditions.Clear();
                    foreach (JObject child in (obj["conds"] as JArray) ?? new JArray()) {
                        // A child without a tag is read as a simple condition.
                        var tag = (ConditionTag)((int?)child["tag"] ?? 1);
                        var cond = tag == ConditionTag.Group ? Query.CreateConditionGroup() : Query.CreateSimpleCondition();
                        // The child is added before it is loaded, so it already has its parent and
                        // its own change reports are deferred by this group's update.
                        Conditions.Add(cond);
                        cond.LoadFromJson(child);
                    }
                }
                else {
                    IsInJoin = (bool?)obj["inJoin"] ?? false;
                    IsParameterized = (bool?)obj["param"] ?? false;
                    Expressions.Clear();
                    foreach (var token in (obj["exprs"] as JArray) ?? new JArray())
                        Expressions.Add(token is JObject e ? EqExpression.FromJson(Model, e) : null);
                    var opId = (string)obj["op"];
                    _operator = string.IsNullOrEmpty(opId) ? null : Model.Operators.FindById(opId);
                }
            }
            finally {
                EndUpdate();
            }
        }

        public async Task WriteToJsonAsync(JsonWriter writer, CancellationToken ct = default)
        {
            await ToJson().WriteToAsync(writer, ct).ConfigureAwait(false);
        }

        /// <summary>Reads the condition object the reader is on; the reader stays on its end.</summary>
        public async Task ReadFromJsonAsync(JsonReader reader, CancellationToken ct = default)
        {
            // Fails fast when the reader is not on an object, naming the JSON path in the error.
            if (reader.TokenType != JsonToken.StartObject)
                throw new BadJsonFormatException(reader.Path);
            var obj = (JObject)await JToken.ReadFromAsync(reader, ct).ConfigureAwait(false);
            LoadFromJson(obj);
        }

        public XElement ToXml()
        {
            // The root is written as Conditions and every other condition as Condition; children
            // are read back only from Condition elements.
            var el = new XElement(IsRoot ? "Conditions" : "Condition", new XAttribute("tag", (int)Tag));
            if (!IsEnabled) el.Add(new XAttribute("enabled", false));
            if (IsGroup) {
                // Unlike JSON, XML stores the linking by name, read back by StrToLinkType.
                el.Add(new XAttribute("linking", LinkingStr));
                foreach (var c in Conditions) el.Add(c.ToXml());
            }
            else {
                el.Add(new XAttribute("op", Operator?.Id ?? ""));
                if (IsInJoin) el.Add(new XAttribute("inJoin", true));
                if (IsParameterized) el.Add(new XAttribute("param", true));
                // Empty slots become an Expr element with no attributes, which LoadFromXml turns
                // back into null.
                foreach (var e in Expressions) el.Add(e?.ToXml() ?? new XElement("Expr"));
            }
            return el;
        }

        public void LoadFromXml(XElement el)
        {
            BeginUpdate();
            try {
                IsEnabled = (bool?)el.Attribute("enabled") ?? true;
                if (IsGroup) {
                    Linking = StrToLinkType((string)el.Attribute("linking"));
                    Conditions.Clear();
                    foreach (var child in el.Elements("Condition")) {
                        var tag = (ConditionTag)((int?)child.Attribute("tag") ?? 1);
                        var cond = tag == ConditionTag.Group ? Query.CreateConditionGroup() : Query.CreateSimpleCondition();
                        Conditions.Add(cond);
                        cond.LoadFromXml(child);
                    }
                }
                else {
                    IsInJoin = (bool?)el.Attribute("inJoin") ?? false;
                    IsParameterized = (bool?)el.Attribute("param") ?? false;
                    Expressions.Clear();
                    foreach (var e in el.Elements("Expr"))
                        Expressions.Add(e.HasAttributes ? EqExpression.FromXml(Model, e) : null);
                    var opId = (string)el.Attribute("op");
                    _operator = string.IsNullOrEmpty(opId) ? null : Model.Operators.FindById(opId);
                }
            }
            finally {
                EndUpdate();
            }
        }

        public void SaveToXmlWriter(XmlWriter writer) => ToXml().WriteTo(writer);

        /// <summary>Reads the element the reader is on; the reader is left on its end tag.</summary>
        public void LoadFromXmlReader(XmlReader reader)
        {
            using var sub = reader.ReadSubtree();
            // A fresh subtree reader starts before any node, so it is moved onto the element
            // before XElement.Load reads it.
            sub.MoveToContent();
            LoadFromXml(XElement.Load(sub));
        }
        #endregion

        public override string ToString() => GetText(QueryTextFormats.Default);
    }

    public class ConditionList : Collection<Condition>
    {
        private readonly Condition _owner;

        public ConditionList(Condition owner) { _owner = owner; }

        public void Move(int oldIndex, int newIndex)
        {
            // Works on Items directly, so InsertItem and RemoveItem do not run: Parent stays set
            // and only one change is reported for the move.
            var item = this[oldIndex];
            Items.RemoveAt(oldIndex);
            Items.Insert(newIndex, item);
            _owner.Changed(_owner, ChangeType.ConditionsChanged);
        }

        protected override void InsertItem(int index, Condition item)
        {
            // Parent is set before insertion, so the change report below can already climb through
            // the new child's parent chain.
            item.Parent = _owner;
            base.InsertItem(index, item);
            _owner.Changed(_owner, ChangeType.ConditionsChanged);
        }

        protected override void RemoveItem(int index)
        {
            // The removed condition is detached, so its Index becomes -1 and its later changes no
            // longer reach this query.
            this[index].Parent = null;
            base.RemoveItem(index);
            _owner.Changed(_owner, ChangeType.ConditionsChanged);
        }

        protected override void ClearItems()
        {
            // Clearing an empty list reports nothing, which keeps loaders from raising an event
            // for nothing.
            if (Count == 0) return;
            foreach (var c in this) c.Parent = null;
            base.ClearItems();
            _owner.Changed(_owner, ChangeType.ConditionsChanged);
        }

        protected override void SetItem(int index, Condition item)
        {
            item.Parent = _owner;
            base.SetItem(index, item);
            _owner.Changed(_owner, ChangeType.ConditionsChanged);
        }
    }
}
