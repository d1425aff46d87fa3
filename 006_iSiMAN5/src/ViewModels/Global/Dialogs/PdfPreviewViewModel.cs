/*
 * Backs a PDF preview window and carries the user's annotation styles across sessions. The
 * constructor keeps the stream, and once the view is attached it wires the viewer's DocumentLoaded
 * and the window's Closed events, then hands the stream to PdfStream. When a document finishes
 * loading, saved settings are read from an XML file in the data directory and put into the viewer.
 * When the window closes, the viewer's current settings are written back to that file. Both the
 * load and the save path use the same serializer configuration, so both sides skip the same
 * members.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Threading;
using Caliburn.Micro;
using ExtendedXmlSerializer;
using ExtendedXmlSerializer.Configuration;
using iSiMAN5.App;
using iSiMAN5.App.Controls.Dialogs;
using iSiMAN5.App.Localization;
using iSiMAN5.ViewModels.Base;
using iSiMAN5.Views.Global.Dialogs;
using MahApps.Metro.IconPacks;
using CalroNia.Wpf.Tools;
using Syncfusion.Windows.PdfViewer;

namespace iSiMAN5.ViewModels.Global.Dialogs
{
    class PdfPreviewViewModel : WindowViewModelBase
    {
        /// <summary>
        /// Held until the view is attached; PdfStream stays null until then.
        /// </summary>
        readonly Stream _pdfStream;
        public PdfPreviewViewModel(Stream pdfStream)
        {
            Title = LocalizationHelper.GetLocalized("PdfPreview", true);
            _pdfStream = pdfStream;

            // Every other step hangs off this event, because the viewer control exists only once
            // the view is attached.
            ViewAttached += PdfPreviewViewModelViewAttached;

        }

        

        /// <summary>
        /// Built once per instance; the same path serves both loading and saving.
        /// </summary>
        string SettingsPath { get; } = Path.Combine(Program.DataDir, @"PdfViewerSettings.xml");
        /// <summary>
        /// Backing field for PdfStream; it changes only through the deferred assignment in the
        /// attach handler.
        /// </summary>
        Stream _currentPdfStream;
        public Stream PdfStream
        {
            get => _currentPdfStream;
            private set
            {
                if (Equals(_currentPdfStream, value))
                    return;
                _currentPdfStream = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Does nothing unless the attached window is a PdfPreviewView, so a view of any other type
        /// gets no document and no saved settings.
        /// </summary>
        void PdfPreviewViewModelViewAttached(object sender, ViewAttachedEventArgs e)
        {
            if (_window is PdfPreviewView view)
            {
                // Settings are applied on DocumentLoaded rather than here, so they wait until a
                // document is in the viewer.
                view.pdfViewer.DocumentLoaded += PdfViewer_DocumentLoaded;
                view.Closed += PreviewWindowClosed;
                // Background priority makes WPF run this after pending higher-priority work such
                // as layout and rendering, so PdfStream changes only after the view has been set
                // up.
                view.pdfViewer.Dispatcher.BeginInvoke(DispatcherPriority.Background, new System.Action(() =>
                {
                    PdfStream = _pdfStream;
                }));
            }
        }

        void PreviewWindowClosed(object sender, EventArgs e)
        {
            SaveAnnotationDefaults();
        }

        void PdfViewer_DocumentLoaded(object sender, EventArgs args)
        {
            LoadAnnotationDefaults();
        }

        /// <summary>
        /// A missing file leaves the viewer's own defaults in place, and any exception is logged
        /// and swallowed. Deserialization runs before any setting is applied, so a file that cannot
        /// be parsed changes nothing. A failure partway through the loop keeps the entries already
        /// applied.
        /// </summary>
        void LoadAnnotationDefaults()
        {
            try
            {
                if (_window is PdfPreviewView view && File.Exists(SettingsPath))
                {
                    using (var reader = new StreamReader(SettingsPath))
                    {
                        // FontFamily on free-text settings, and Author, Subject and Text on every
                        // annotation type, are excluded. This must match the configuration in
                        // SaveAnnotationDefaults, or the two sides would disagree about the file's
                        // contents.
                        var cfg = new ConfigurationContainer(CustomSerializationExtensions.Default.ToArray());
                        cfg.Type<PdfViewerFreeTextSettings>().Member(x => x.FontFamily)
                           .Ignore();
                        cfg.Type<AnnotationSettings>().Member(x => x.Author)
                           .Ignore()
                           .Member(x => x.Subject)
                           .Ignore()
                           .Member(x => x.Text)
                           .Ignore();
                        var settings = reader.ReadToEnd().ExtendedXMLDeserialize<List<AnnotationSettings>>(cfg);
                        if (settings != null)
                        {
                            // Each entry is matched by its runtime type and replaces the viewer's
                            // whole settings object for that annotation kind. Entries of any other
                            // type are skipped, and if a type appears twice, the later entry wins.
                            foreach (var s in settings)
                            {
                                if (s is PdfViewerLineSettings l)
                                {
                                    // Subject is not in the file, so the viewer's current Subject
                                    // is copied in before the swap; otherwise the loaded object
                                    // would bring its own unstored Subject value.
                                    l.Subject = view.pdfViewer.LineAnnotationSettings.Subject;
                                    view.pdfViewer.LineAnnotationSettings = l;
                                }
                                else if (s is PdfViewerArrowSettings ar)
                                {
                                    ar.Subject = view.pdfViewer.ArrowAnnotationSettings.Subject;
                                    view.pdfViewer.ArrowAnnotationSettings = ar;
                                }
                                else if (s is PdfViewerRectangleSettings re)
                                {
                                    re.Subject = view.pdfViewer.RectangleAnnotationSettings.Subject;
                                    view.pdfViewer.RectangleAnnotationSettings = re;
                                }
                                else if (s is PdfViewerCircleSettings ci)
                                {
                                    ci.Subject = view.pdfViewer.CircleAnnotationSettings.Subject;
                                    view.pdfViewer.CircleAnnotationSettings = ci;
                                }
                                else if (s is PdfViewerPolygonSettings pg)
                                {
                                    pg.Subject = view.pdfViewer.PolygonAnnotationSettings.Subject;
                                    view.pdfViewer.PolygonAnnotationSettings = pg;
                                }
                                else if (s is PdfViewerPolylineSettings pl)
                                {
                                    pl.Subject = view.pdfViewer.PolylineAnnotationSettings.Subject;
                                    view.pdfViewer.PolylineAnnotationSettings = pl;
                                }
                                else if (s is PdfViewerStampSettings st)
                                {
                                    st.Subject = view.pdfViewer.StampAnnotationSettings.Subject;
                                    view.pdfViewer.StampAnnotationSettings = st;
                                }
                                else if (s is PdfViewerInkSettings ink)
                                {
                                    ink.Subject = view.pdfViewer.InkAnnotationSettings.Subject;
                                    view.pdfViewer.InkAnnotationSettings = ink;
                                }
                                else if (s is PdfViewerHighlightSettings hl)
                                {
                                    hl.Subject = view.pdfViewer.HighlightAnnotationSettings.Subject;
                                    view.pdfViewer.HighlightAnnotationSettings = hl;
                                }
                                else if (s is PdfViewerUnderlineSettings und)
                                {
                                    und.Subject = view.pdfViewer.UnderlineAnnotationSettings.Subject;
                                    view.pdfViewer.UnderlineAnnotationSettings = und;
                                }
                                else if (s is PdfViewerStrikethroughSettings str)
                                {
                                    str.Subject = view.pdfViewer.StrikethroughAnnotationSettings.Subject;
                                    view.pdfViewer.StrikethroughAnnotationSettings = str;
                                }
                                else if (s is PdfViewerStickyNoteSettings note)
                                {
                                    note.Subject = view.pdfViewer.StickyNoteAnnotationSettings.Subject;
                                    view.pdfViewer.StickyNoteAnnotationSettings = note;
                                }
                                else if (s is PdfViewerFreeTextSettings free)
                                {
                                    free.Subject = view.pdfViewer.FreeTextAnnotationSettings.Subject;
                                    view.pdfViewer.FreeTextAnnotationSettings = free;
                                }
                            }
                        }
                    }
                }
            }
#pragma warning disable CA1031
            catch (Exception exc)
#pragma warning restore CA1031
            {
                Log.Error(exc);
            }
        }

        /// <summary>
        /// Runs when the window closes. The file is rewritten whole each time, and errors are
        /// logged instead of thrown, so closing the window still goes ahead.
        /// </summary>
        void SaveAnnotationDefaults()
        {
            try
            {
                if (_window is PdfPreviewView view)
                {
                    // Collects one settings object for each of the thirteen kinds that
                    // LoadAnnotationDefaults knows how to apply.
                    var annotations = new List<AnnotationSettings>
                    {
                        view.pdfViewer.LineAnnotationSettings,
                        view.pdfViewer.ArrowAnnotationSettings,
                        view.pdfViewer.RectangleAnnotationSettings,
                        view.pdfViewer.CircleAnnotationSettings,
                        view.pdfViewer.PolygonAnnotationSettings,
                        view.pdfViewer.PolylineAnnotationSettings,
                        view.pdfViewer.StampAnnotationSettings,
                        view.pdfViewer.InkAnnotationSettings,
                        view.pdfViewer.HighlightAnnotationSettings,
                        view.pdfViewer.UnderlineAnnotationSettings,
                        view.pdfViewer.StrikethroughAnnotationSettings,
                        view.pdfViewer.StickyNoteAnnotationSettings,
                        view.pdfViewer.FreeTextAnnotationSettings
                    };
                    var cfg = new ConfigurationContainer(CustomSerializationExtensions.Default.ToArray());
                    cfg.Type<PdfViewerFreeTextSettings>().Member(x => x.FontFamily)
                       .Ignore();
                    cfg.Type<AnnotationSettings>().Member(x => x.Author)
                       .Ignore()
                       .Member(x => x.Subject)
                       .Ignore()
                       .Member(x => x.Text)
                       .Ignore();
                    // StreamWriter with only a path creates the file or overwrites an existing
                    // one.
                    using (var writer = new StreamWriter(SettingsPath))
                        writer.Write(annotations.ExtendedXMLSerialize(cfg));
                }
            }
#pragma warning disable CA1031
            catch (Exception exc)
#pragma warning restore CA1031
            {
                Log.Error(exc);
            }
        }

        /// <summary>
        /// Releases the viewer only on the disposing path, after the base class has finished its
        /// own cleanup.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            if (disposing)
            {
                if (_window is PdfPreviewView view)
                {
                    view.pdfViewer.Unload(true);
                    Syncfusion.SfSkinManager.SfSkinManager.Dispose(view.pdfViewer);
                }
            }
        }
    }
}
