/*
 * Callback taking a string and a bool, returning nothing.
 */
using Calvobex.GoogleMap.Places;
using Calvobex.GoogleMap.Places.Result;

internal delegate void StringBoolEventHandler(string p0, bool p1);
