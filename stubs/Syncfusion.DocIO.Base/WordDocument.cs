// Stand-in for Syncfusion.DocIO (package not served: paid licence). Plain stand-in: a Word document
// opened from a file holds the file's bytes for the rich text box preview; nothing is parsed.
using System;
using System.IO;

namespace Syncfusion.DocIO.DLS
{
    public class WordDocument : IDisposable
    {
        public WordDocument() { }

        public WordDocument(string fileName) => Content = File.ReadAllBytes(fileName);

        public byte[] Content { get; private set; } = new byte[0];

        public void Dispose() => Content = new byte[0];
    }
}
