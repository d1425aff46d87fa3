// Stand-in for FastReport (package not served: a commercial report engine). Plain stand-in: the
// template (.frx XML) is loaded and saved as it is, parameters and data are held, and the preview
// shows the report's name and data tables instead of rendered pages.
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using FastReport.Preview;

namespace FastReport
{
    public class Report : IDisposable
    {
        readonly Dictionary<string, object> _parameters = new Dictionary<string, object>();
        readonly List<DataSet> _data = new List<DataSet>();
        byte[] _template = new byte[0];

        /// <summary>The template file or stream last loaded, kept byte for byte.</summary>
        public string FileName { get; set; }
        public PreviewControl Preview { get; set; }
        public IEnumerable<DataSet> RegisteredData => _data;

        public void Load(string fileName)
        {
            _template = File.ReadAllBytes(fileName);
            FileName = fileName;
        }

        public void Load(Stream stream)
        {
            using (var copy = new MemoryStream())
            {
                stream.CopyTo(copy);
                _template = copy.ToArray();
            }
        }

        public void Save(string fileName)
        {
            File.WriteAllBytes(fileName, _template);
            FileName = fileName;
        }

        public void Save(Stream stream) => stream.Write(_template, 0, _template.Length);

        public void LoadFromString(string template) => _template = System.Text.Encoding.UTF8.GetBytes(template ?? "");

        public string SaveToString() => System.Text.Encoding.UTF8.GetString(_template);

        public void SetParameterValue(string complexName, object value) => _parameters[complexName] = value;

        public void RegisterData(DataSet data) => _data.Add(data);

        /// <summary>No pages are rendered: the preview shows the registered data as it is.</summary>
        public bool Prepare() => true;

        public void ShowPrepared() => Preview?.ShowReport(this);

        public void Dispose()
        {
            _parameters.Clear();
            _data.Clear();
            Preview = null;
        }
    }
}
