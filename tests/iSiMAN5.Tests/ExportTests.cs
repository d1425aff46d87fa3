/*
 * Reaches private helpers of the IsiLite import and export by reflection. It checks how deletion
 * markers turn into record states and back, and that exporting an empty attachment list completes.
 */
using System.Reflection;
using System;
using iSiMAN5.App.ExportImport;
using iSiMAN5.Data.Models;
using iSiMAN5.Data.Models.Base;
using Xunit;

namespace iSiMAN5.Tests
{
    // The other export/import jobs go through the EF context (its ProjectSettings holds a WPF image)
    // or through view models with WPF-typed fields, so they cannot run under Mono.
    public class ExportTests
    {
        /// <summary>
        /// Calls the import's private GetRecordState with the marker, the state passed as parent
        /// and the tree-work flag.
        /// </summary>
        static RecordStates State(string marker, RecordStates parent, bool treeWork = false) =>
            (RecordStates)typeof(IsiLiteImport).GetMethod("GetRecordState", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(new IsiLiteImport(null), new object[] { marker, parent, treeWork });

        [Fact]
        public void IsiLite_deletion_markers_become_record_states()
        {
            // Cases as asserted: null and a lowercase x stay Active; X gives Deleted under a
            // Deleted parent, and a space gives Deleted under an Archived one; Y under a Deleted
            // parent stays Active; Z with the tree-work flag follows its parent, Active or
            // Deleted.
            Assert.Equal(RecordStates.Active, State(null, RecordStates.Active));
            Assert.Equal(RecordStates.Active, State("x", RecordStates.Active));
            Assert.Equal(RecordStates.Active, State("Y", RecordStates.Deleted));
            Assert.Equal(RecordStates.Active, State("Z", RecordStates.Active, treeWork: true));
            Assert.Equal(RecordStates.Deleted, State("X", RecordStates.Deleted));
            Assert.Equal(RecordStates.Deleted, State(" ", RecordStates.Archived));
            Assert.Equal(RecordStates.Deleted, State("Z", RecordStates.Deleted, treeWork: true));
        }

        static string Marker(TrackedEntity entity) =>
            (string)typeof(IsiLiteExport).GetMethod("GetSmazat", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(new IsiLiteExport(null), new object[] { entity });

        [Fact]
        public void IsiLite_export_marks_deleted_records_and_done_works()
        {
            // A deleted work is marked Z, a deleted tree X, and a work with a done date also X;
            // records in the default state get no marker.
            Assert.Equal("Z", Marker(new Work { RecordState = RecordStates.Deleted }));
            Assert.Equal("X", Marker(new Tree { RecordState = RecordStates.Deleted }));
            Assert.Equal("X", Marker(new Work { DoneDate = new DateTime(2020, 1, 1) }));
            Assert.Null(Marker(new Work()));
            Assert.Null(Marker(new Tree()));
        }

        [Fact]
        public void IsiLite_export_without_attachments_finishes()
        {
            // A fresh temp path that does not exist yet; Directory.Delete below throws on a
            // missing directory, so the export must create it.
            var path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), Guid.NewGuid().ToString());
            try
            {
                // As IsiLiteExport.Export calls it when no selected tree has an attachment.
                var task = (System.Threading.Tasks.Task)typeof(IsiLiteExport).GetMethod("ExportAttachments", BindingFlags.NonPublic | BindingFlags.Instance)
                    .Invoke(new IsiLiteExport(null), new object[] { null, new System.Collections.Generic.List<InventoryItemAttachment>(), path,
                        new System.Collections.Generic.Dictionary<InventoryItem, (int, int, int, int)>(), null, new Progress<int>() });
                // GetResult rethrows a failure of the export task directly rather than wrapped in
                // an AggregateException.
                task.GetAwaiter().GetResult();
            }
            finally
            {
                System.IO.Directory.Delete(path, true);
            }
        }
    }
}
