/*
 * Callback with no arguments and no return value.
 */
using Calvobex.GoogleMap.Places;
using Calvobex.GoogleMap.Places.Result;

internal delegate void SimpleEventHandler();
