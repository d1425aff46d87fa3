/*
 * Callback taking a single string argument and returning nothing.
 */
using Calvobex.GoogleMap.AutoComplete;
using Calvobex.GoogleMap.GeoData;
using Calvobex.GoogleMap.Languages;
using Calvobex.GoogleMap.Maps;

internal delegate void StringEventHandler(string p0);
