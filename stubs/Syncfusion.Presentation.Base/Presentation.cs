// Stand-in for Syncfusion.Presentation, PresentationToPdfConverter and OfficeChartToImageConverter
// (packages not served: paid licence). Plain stand-in: a .pptx is opened only to count its slides,
// and the PDF written for it has one blank page per slide (no slide is rendered).
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace Syncfusion.OfficeChart
{
    public interface IOfficeChartToImageConverter { }
}

namespace Syncfusion.OfficeChartToImageConverter
{
    public class ChartToImageConverter : Syncfusion.OfficeChart.IOfficeChartToImageConverter { }
}

namespace Syncfusion.Presentation
{
    public interface IPresentation : IDisposable
    {
        int SlideCount { get; }
        Syncfusion.OfficeChart.IOfficeChartToImageConverter ChartToImageConverter { get; set; }
    }

    public static class Presentation
    {
        /// <summary>
        /// Only the zip entries named like slide parts are counted; no slide content is read.
        /// Syncfusion's Presentation.Open loads the whole presentation.
        /// </summary>
        public static IPresentation Open(string fileName)
        {
            using (var zip = new ZipArchive(File.OpenRead(fileName), ZipArchiveMode.Read))
                return new PresentationFile(zip.Entries.Count(e => Regex.IsMatch(e.FullName, @"^ppt/slides/slide\d+\.xml$")));
        }

        class PresentationFile : IPresentation
        {
            public PresentationFile(int slideCount) { SlideCount = slideCount; }
            public int SlideCount { get; }
            public Syncfusion.OfficeChart.IOfficeChartToImageConverter ChartToImageConverter { get; set; }
            public void Dispose() { }
        }
    }
}

namespace Syncfusion.Pdf
{
    /// <summary>A PDF of blank A4 landscape pages.</summary>
    public class PdfDocument : IDisposable
    {
        public PdfDocument(int pageCount) { PageCount = Math.Max(1, pageCount); }
        public int PageCount { get; }

        public void Save(Stream stream)
        {
            var objects = new List<string>
            {
                "<< /Type /Catalog /Pages 2 0 R >>",
                "<< /Type /Pages /Kids [" + string.Join(" ", Enumerable.Range(0, PageCount).Select(i => (3 + i) + " 0 R")) + "] /Count " + PageCount + " >>"
            };
            for (int i = 0; i < PageCount; i++)
                objects.Add("<< /Type /Page /Parent 2 0 R /MediaBox [0 0 842 595] >>");

            var pdf = new StringBuilder("%PDF-1.4\n");
            var offsets = new List<int>();
            for (int i = 0; i < objects.Count; i++)
            {
                offsets.Add(pdf.Length);
                pdf.Append(i + 1).Append(" 0 obj\n").Append(objects[i]).Append("\nendobj\n");
            }
            int xref = pdf.Length;
            pdf.Append("xref\n0 ").Append(objects.Count + 1).Append("\n0000000000 65535 f \n");
            foreach (var offset in offsets) pdf.Append(offset.ToString("D10")).Append(" 00000 n \n");
            pdf.Append("trailer\n<< /Size ").Append(objects.Count + 1).Append(" /Root 1 0 R >>\nstartxref\n").Append(xref).Append("\n%%EOF\n");
            var bytes = Encoding.ASCII.GetBytes(pdf.ToString());
            stream.Write(bytes, 0, bytes.Length);
        }

        public void Dispose() { }
    }
}

namespace Syncfusion.PresentationToPdfConverter
{
    public static class PresentationToPdfConverter
    {
        /// <summary>
        /// ChartToImageConverter is never read, and each slide becomes a blank page, with at least
        /// one page even when there are no slides. Syncfusion's converter renders every slide into
        /// the PDF.
        /// </summary>
        public static Syncfusion.Pdf.PdfDocument Convert(Syncfusion.Presentation.IPresentation presentation) =>
            new Syncfusion.Pdf.PdfDocument(presentation.SlideCount);
    }
}
