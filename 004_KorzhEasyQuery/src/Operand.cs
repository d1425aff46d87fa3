/*
 * Holds one operand of a query condition: its data type, kind, value editor and default value,
 * which it writes to and reads from a JSON object. OperandList collects operands for a model,
 * builds them from a JSON array by letting each Operand parse its own object, and numbers each one
 * as it is inserted. Every operand holds a DataModel, which is used to register editors, look them
 * up by id when reading, and convert default values on reading and writing. The model must be
 * present before Editor is assigned or JSON is read or written.
 */
using System;
using System.Collections.ObjectModel;
using System.Threading;
using System.Threading.Tasks;
using EasyData;
using Newtonsoft.Json;

namespace Korzh.EasyQuery {

	public class Operand {

		private ValueEditor _editor;
		/// <summary>
		/// Null means no explicit default was set, so DefaultValue falls back to the editor's
		/// default and the JSON "val" property is left out.
		/// </summary>
		internal string _defaultValue = null;
		/// <summary>
		/// One-based position given by OperandList on insertion, used only to build a fallback name
		/// in ToString.
		/// </summary>
		protected internal int index;
		public Operand(DataModel model, DataType dataType, DataKind kind, ValueEditor editor) {
			Model = model;
			DataType =  dataType;
			Kind = kind;
			_editor = editor;
		}

		/// <summary>
		/// Shares the same model and editor instance as the source and copies the raw explicit
		/// default, not the computed DefaultValue.
		/// </summary>
		public Operand(Operand source) {
			Model = source.Model;
			DataType = source.DataType;
			Kind = source.Kind;
			_editor = source.Editor;
			_defaultValue = source._defaultValue;
		}
		public Operand(DataModel model) : this(model, DataType.Unknown, DataKind.Scalar, null) { }

		public string Name { get; set; }

		public DataType DataType { get; set; }

		public DataKind Kind { get; set; }

		public ValueEditor Editor { 
			get {
				return _editor; 
			}
			set { 
                // Registers an editor in the model when no editor with the same Id is there yet,
                // so a later lookup by id during JSON reading can find it; a duplicate Id keeps
                // the model's existing editor.
                if (value != null && Model.Editors.FindById(value.Id) == null)
				    Model.Editors.Add(value);
                _editor = value;
			}
		}

        /// <summary>
        /// Not recommended to use it. Internal use only.
        /// </summary>
        /// <param name="editor"></param>
        public void SetEditorWithoutChecking(ValueEditor editor)
        {
            _editor = editor;
        }

		public string DefaultValue {
			get {
				// An explicit default wins, then the editor's default, otherwise an empty string;
				// for example, with no explicit value and no editor the result is "".
				string result = "";
				if (_defaultValue != null) {
					result = _defaultValue;
				} else if (Editor != null) {
					result = Editor.DefaultValue;
				}

                return result;
			}
			set {
				_defaultValue = value;
			} 
		}

		public string DefaultText {
			get {
				// Whenever an editor is set, its DefaultText is returned even if an explicit
				// default value exists; DefaultValue is used only when there is no editor.
				string result = DefaultValue;
				if (Editor != null) {
					result = Editor.DefaultText;
				}
				return result;
			}
		}

        public async Task WriteToJsonAsync(JsonWriter writer, CancellationToken ct = default)
        {
            await writer.WriteStartObjectAsync(ct).ConfigureAwait(false);
            await writer.WritePropertyNameAsync("dtype", ct).ConfigureAwait(false);
            await writer.WriteValueAsync(DataType, ct).ConfigureAwait(false);
            await writer.WritePropertyNameAsync("kind", ct).ConfigureAwait(false);
            await writer.WriteValueAsync(Kind, ct).ConfigureAwait(false);

            // Only the explicit default is written, never the editor-derived fallback.
            if (_defaultValue != null) {
                await writer.WritePropertyNameAsync("val", ct).ConfigureAwait(false);
                await writer.WriteValueAsync(Model.FixDefaultValues(_defaultValue), ct).ConfigureAwait(false);
            }
            if (Editor != null) {
                await writer.WritePropertyNameAsync("editor", ct).ConfigureAwait(false);
                await writer.WriteValueAsync(Editor.Id, ct).ConfigureAwait(false);
            }
            await writer.WriteEndObjectAsync(ct).ConfigureAwait(false);

        }

        public async Task ReadFromJsonAsync(JsonReader reader, CancellationToken ct = default)
        {
            // The reader must already sit on the operand's StartObject token, unlike OperandList,
            // which advances the reader itself.
            if (reader.TokenType != JsonToken.StartObject)
                throw new BadJsonFormatException(reader.Path);

            while (await reader.ReadAsync(ct).ConfigureAwait(false) && reader.TokenType != JsonToken.EndObject)
            {
                if (reader.TokenType == JsonToken.PropertyName)
                {
                    string propName = reader.Value.ToString();
                    switch (propName)
                    {
                        case "dtype":
                            DataType = (DataType)await reader.ReadAsInt32Async(ct).ConfigureAwait(false);
                            break;
                        case "kind":
                            Kind = (DataKind) await reader.ReadAsInt32Async(ct).ConfigureAwait(false);
                            break;
                        case "val":
                        case "defVal":
                            // Both "val" and "defVal" are accepted as names for the default value.
                            _defaultValue = Model.ToNewMacrosFormat(await reader.ReadAsStringAsync(ct).ConfigureAwait(false));
                            break;
                        case "editor":
                            // Assigns the field directly, so the editor is looked up in the model
                            // by id and is not registered as the Editor setter would do.
                            _editor = Model.Editors.FindById(await reader.ReadAsStringAsync(ct).ConfigureAwait(false));
                            break;
                        default:
                            // Unknown properties are skipped together with their values, so extra
                            // data does not stop parsing.
                            await reader.SkipAsync(ct).ConfigureAwait(false);
                            break;
                    }
                }
                else
                    throw new BadJsonFormatException(reader.Path);
            }

        }

        public DataModel Model { get; private set; }

        public override string ToString()
        {
            if (!string.IsNullOrEmpty(Name))
                return this.Name;
            else
                return "Operand" + index.ToString();
        }
    }

    public class OperandList : Collection<Operand>
    {
        public OperandList(DataModel model) {
            Model = model;
        }

        public DataModel Model { get; private set; }

        public async Task ReadFromJsonAsync(JsonReader reader, CancellationToken ct = default)
        {
            // Advances once before checking, so the reader is expected to sit on the token just
            // before the array, such as its property name.
            await reader.ReadAsync(ct).ConfigureAwait(false);

            if (reader.TokenType != JsonToken.StartArray)
                throw new BadJsonFormatException(reader.Path);

            while (await reader.ReadAsync(ct).ConfigureAwait(false) && reader.TokenType != JsonToken.EndArray)
            {
                if (reader.TokenType == JsonToken.StartObject)
                {
                    var op = new Operand(Model);
                    await op.ReadFromJsonAsync(reader, ct).ConfigureAwait(false);
                    this.Add(op);
                }
                else
                {
                    throw new BadJsonFormatException(reader.Path);
                }
            }
        }

        public async Task WriteToJsonAsync(JsonWriter writer, CancellationToken ct = default) {
            await writer.WriteStartArrayAsync(ct).ConfigureAwait(false);
            foreach (var item in this)
            {
                await item.WriteToJsonAsync(writer, ct).ConfigureAwait(false);
            }
            await writer.WriteEndArrayAsync(ct).ConfigureAwait(false);
        }

        protected override void InsertItem(int index, Operand item) {
            base.InsertItem(index, item);
            // Stores a one-based number; inserting at position 0 gives index 1, so an unnamed
            // operand prints as "Operand1".
            item.index = index + 1;
            Model.EnsureEditorExistance(item.Editor);
        }
    }
}
