/*
 * Holds list editor choices as string pairs and a database lookup flag; each instance gets a new
 * GUID Id.
 */
using System;
using System.Collections.Generic;



namespace iSiMAN5.App.Model.Queries
{
    class ListValueEditorOptions
    {
        public string Id { get; } = Guid.NewGuid().ToString();
        public List<ValueTuple<string, string>> Values { get; set; }
        public bool DatabaseLookup { get; set; }
    }
}
