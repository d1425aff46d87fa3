/*
 * Saving and loading a data model as JSON: entities with their attributes, the value editors and
 * the operators each attribute offers (by id; the model's default operators are added first).
 * The XML form is the same content converted element for element.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using EasyData;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Korzh.EasyQuery
{
    public partial class DataModel
    {
        /// <summary>
        /// Builds the JSON in a fixed order: the scalar keys first, then every editor through
        /// EditorToJson, then the whole entity tree through recursive EntityToJson calls from
        /// EntityRoot. WriteJsonProps runs last, so a subclass sees the finished object and can add
        /// keys to it or replace existing ones.
        /// </summary>
        public JObject ToJson()
        {
            var obj = new JObject {
                ["id"] = Id, ["name"] = Name, ["desc"] = Description,
                ["editors"] = new JArray(Editors.Select(EditorToJson)),
                ["entroot"] = EntityToJson(EntityRoot)
            };
            WriteJsonProps(obj);
            return obj;
        }

        public void LoadFromJson(JObject obj)
        {
            // Clear runs first, so nothing from an earlier load survives. Default operators are
            // then added before any attribute is read.
            Clear();
            AddDefaultOperators();
            // A missing key gives null from the indexer, and the ?? turns it into an empty string,
            // so these three properties never end up null.
            Id = (string)obj["id"] ?? "";
            Name = (string)obj["name"] ?? "";
            Description = (string)obj["desc"] ?? "";
            // Editors must all be in Model.Editors before any entity loads, because
            // EntityAttr.LoadFromJson finds its "edtr" id with Editors.FindById. If "editors" is
            // missing, an empty array is used. An element that is not an object throws on the
            // JObject cast.
            foreach (JObject e in (obj["editors"] as JArray) ?? new JArray())
                Editors.Add(EditorFromJson(e));
            ReadJsonProps(obj);
            // Lookup ids are gathered during the recursive load and set only once the whole tree
            // exists. This lets an attribute point to one that is loaded after it, in a later
            // entity or deeper in the tree.
            var lookups = new List<(EntityAttr, string)>();
            if (obj["entroot"] is JObject root) LoadEntity(EntityRoot, root, lookups);
            foreach (var (attr, id) in lookups) attr.LookupAttr = FindEntityAttr(id);
            // The change notification fires once, after editors, subclass parts, entities and
            // lookups are all in place.
            FireModelChanged();
        }

        /// <summary>Hooks for subclasses to store their own parts (e.g. tables and links).</summary>
        protected virtual void WriteJsonProps(JObject obj) { }
        protected virtual void ReadJsonProps(JObject obj) { }

        /// <summary>
        /// Recurses into each sub-entity. Each attribute writes itself through EntityAttr.ToJson,
        /// which also calls that attribute's own WriteJsonProps hook.
        /// </summary>
        private JObject EntityToJson(Entity entity)
        {
            var obj = new JObject {
                ["id"] = entity.Id, ["name"] = entity.Name, ["desc"] = entity.Description,
                ["uic"] = entity.UseInConditions, ["uir"] = entity.UseInResult, ["uis"] = entity.UseInSorting,
                ["attrs"] = new JArray(entity.Attributes.Select(a => a.ToJson())),
                ["ents"] = new JArray(entity.SubEntities.Select(EntityToJson))
            };
            return obj;
        }

        /// <summary>
        /// Fills an entity already created by the caller and then recurses into its sub-entities.
        /// The same lookups list is passed down every level, so DataModel.LoadFromJson can resolve
        /// all of them in one pass. Missing "uic", "uir" and "uis" flags default to true. A missing
        /// "id" leaves Id null, because it has no fallback.
        /// </summary>
        private void LoadEntity(Entity entity, JObject obj, List<(EntityAttr, string)> lookups)
        {
            entity.Id = (string)obj["id"];
            entity.Name = (string)obj["name"] ?? "";
            entity.Description = (string)obj["desc"] ?? "";
            entity.UseInConditions = (bool?)obj["uic"] ?? true;
            entity.UseInResult = (bool?)obj["uir"] ?? true;
            entity.UseInSorting = (bool?)obj["uis"] ?? true;
            foreach (JObject a in (obj["attrs"] as JArray) ?? new JArray()) {
                // Each attribute is fully loaded before it is added to the entity. Its operators
                // and editor are resolved against the model while it loads.
                var attr = CreateEntityAttr(entity);
                attr.LoadFromJson(a);
                entity.Attributes.Add(attr);
                if (a["lookup"] != null) lookups.Add((attr, (string)a["lookup"]));
            }
            foreach (JObject e in (obj["ents"] as JArray) ?? new JArray()) {
                // The sub-entity is loaded, including its own children, before it is attached to
                // its parent.
                var sub = CreateEntity(entity);
                LoadEntity(sub, e, lookups);
                entity.SubEntities.Add(sub);
            }
        }

        /// <summary>
        /// Every editor gets "tag", "id" and "defval". Only the three list kinds add extra keys.
        /// Any other editor type is written with just the common keys.
        /// </summary>
        private static JObject EditorToJson(ValueEditor editor)
        {
            var obj = new JObject { ["tag"] = editor.Tag, ["id"] = editor.Id, ["defval"] = editor.DefaultValue };
            switch (editor) {
                case ConstListValueEditor c:
                    obj["values"] = new JArray(c.Values.Select(v => new JObject { ["id"] = v.Id, ["text"] = v.Text }));
                    break;
                case SqlListValueEditor s:
                    obj["sql"] = s.SQL;
                    break;
                case CustomListValueEditor l:
                    obj["listName"] = l.ListName;
                    obj["listType"] = l.ListType;
                    break;
            }
            return obj;
        }

        /// <summary>
        /// The tag picks the class to create. A missing or unknown tag falls through to
        /// TextValueEditor. For example, {"tag":"CUSTOMLIST","id":"e1","listName":"Colors"} becomes
        /// a CustomListValueEditor with listType "LIST", because that key is absent.
        /// </summary>
        private static ValueEditor EditorFromJson(JObject obj)
        {
            var id = (string)obj["id"];
            ValueEditor editor;
            switch ((string)obj["tag"]) {
                case "CONSTLIST":
                    var c = new ConstListValueEditor(id);
                    // Each item adds one id and text pair. Missing "values" gives an empty list.
                    foreach (JObject v in (obj["values"] as JArray) ?? new JArray()) c.Values.Add((string)v["id"], (string)v["text"]);
                    editor = c;
                    break;
                case "SQLLIST": editor = new SqlListValueEditor(id, (string)obj["sql"]); break;
                case "CUSTOMLIST": editor = new CustomListValueEditor(id, (string)obj["listName"], (string)obj["listType"] ?? "LIST"); break;
                case "CUSTOM": editor = new CustomValueEditor(id); break;
                case "LIST": editor = new ListValueEditor(id); break;
                default: editor = new TextValueEditor(id); break;
            }
            editor.DefaultValue = (string)obj["defval"] ?? "";
            return editor;
        }

        /// <summary>
        /// The inner using disposes the JsonTextWriter before sw.ToString() is read, so all written
        /// text is flushed by then. No Formatting is set, so the output has no indentation.
        /// </summary>
        public async Task<string> SaveToJsonStringAsync(CancellationToken ct = default)
        {
            using var sw = new StringWriter();
            using (var writer = new JsonTextWriter(sw))
                await ToJson().WriteToAsync(writer, ct).ConfigureAwait(false);
            return sw.ToString();
        }

        public async Task LoadFromJsonStringAsync(string json, CancellationToken ct = default)
        {
            using var reader = new JsonTextReader(new StringReader(json));
            // The root token must be a JSON object. Any other root, such as an array, makes the
            // JObject cast throw.
            LoadFromJson((JObject)await JToken.ReadFromAsync(reader, ct).ConfigureAwait(false));
        }

        public async Task LoadFromJsonStreamAsync(Stream stream, CancellationToken ct = default)
        {
            using var reader = new JsonTextReader(new StreamReader(stream));
            LoadFromJson((JObject)await JToken.ReadFromAsync(reader, ct).ConfigureAwait(false));
        }

        public async Task LoadFromJsonFileAsync(string path, CancellationToken ct = default)
        {
            using var stream = File.OpenRead(path);
            await LoadFromJsonStreamAsync(stream, ct).ConfigureAwait(false);
            // FilePath is set only after the load succeeds. An exception leaves the previous path
            // unchanged.
            FilePath = path;
        }

        /// <summary>Loads a model saved as XML: a DataModel element holding the JSON content as elements.</summary>
        public void LoadFromXmlFile(string path)
        {
            var root = XDocument.Load(path).Root;
            // omitRootObject is true, so the DataModel root element is dropped and the JSON has
            // the same shape ToJson produces.
            var json = JsonConvert.SerializeXNode(root, Newtonsoft.Json.Formatting.None, true);
            LoadFromJson(JObject.Parse(json));
            FilePath = path;
        }

        public void SaveToXmlFile(string path)
        {
            // The third argument writes json:Array attributes on arrays. SerializeXNode reads
            // these back, so an array with a single element loads again as an array and not as an
            // object.
            var doc = JsonConvert.DeserializeXNode(ToJson().ToString(), "DataModel", true);
            doc.Save(path);
            FilePath = path;
        }
    }

    public partial class EntityAttr
    {
        /// <summary>
        /// Enums are written as their int values. Operators, the default editor and the lookup
        /// attribute are stored only by id. "edtr" and "lookup" are left out entirely when they are
        /// null.
        /// </summary>
        public JObject ToJson()
        {
            var obj = new JObject {
                ["id"] = Id, ["cptn"] = Caption, ["desc"] = Description, ["kind"] = (int)Kind, ["dtype"] = (int)DataType,
                ["size"] = Size, ["idx"] = Index, ["expr"] = Expr, ["dfmt"] = DisplayFormat, ["prop"] = PropName,
                ["nullable"] = IsNullable, ["quoted"] = IsQuoted,
                ["uic"] = UseInConditions, ["uir"] = UseInResult, ["uis"] = UseInSorting,
                ["ops"] = new JArray(Operations.Select(o => o.Id))
            };
            if (DefaultEditor != null) obj["edtr"] = DefaultEditor.Id;
            if (LookupAttr != null) obj["lookup"] = LookupAttr.Id;
            WriteJsonProps(obj);
            return obj;
        }

        /// <summary>
        /// Needs Model.Editors already filled when "edtr" is present, which DataModel.LoadFromJson
        /// does by loading editors first. "lookup" is not read here; LoadEntity collects it for
        /// later resolution. With no "edtr" key, _defaultEditor keeps whatever value it had.
        /// </summary>
        public void LoadFromJson(JObject obj)
        {
            Id = (string)obj["id"];
            Caption = (string)obj["cptn"] ?? "";
            Description = (string)obj["desc"] ?? "";
            // A missing kind or data type becomes enum value 0.
            Kind = (EntityAttrKind)((int?)obj["kind"] ?? 0);
            DataType = (DataType)((int?)obj["dtype"] ?? 0);
            Size = (int?)obj["size"] ?? 0;
            // A missing index becomes int.MaxValue.
            Index = (int?)obj["idx"] ?? int.MaxValue;
            Expr = (string)obj["expr"] ?? "";
            DisplayFormat = (string)obj["dfmt"] ?? "";
            // This is the only string here with no fallback, so a missing "prop" leaves PropName
            // null.
            PropName = (string)obj["prop"];
            IsNullable = (bool?)obj["nullable"] ?? true;
            IsQuoted = (bool?)obj["quoted"] ?? false;
            UseInConditions = (bool?)obj["uic"] ?? true;
            UseInResult = (bool?)obj["uir"] ?? true;
            UseInSorting = (bool?)obj["uis"] ?? true;
            // Clearing first means that loading into an existing attribute replaces its operator
            // list instead of appending to it.
            Operations.Clear();
            foreach (var op in (obj["ops"] as JArray) ?? new JArray()) Operations.AddByIDs(Model, (string)op);
            if (obj["edtr"] != null) _defaultEditor = Model.Editors.FindById((string)obj["edtr"]);
            ReadJsonProps(obj);
        }

        protected virtual void WriteJsonProps(JObject obj) { }
        protected virtual void ReadJsonProps(JObject obj) { }
    }
}
