/*
 * Carries the outcome of an elevation request to event handlers: a status value and the list of
 * results, both stored exactly as passed to the constructor.
 */
using System;
using System.Collections.Generic;

namespace Calvobex.GoogleMap.Elevation
{
	public class ElevationServiceCompletedEventArgs : EventArgs
	{
		public ElevationStatusOption Status
		{
			get;
			set;
		}

		public System.Collections.Generic.List<Calvobex.GoogleMap.Elevation.ElevationResult> Results
		{
			get;
			set;
		}

		public ElevationServiceCompletedEventArgs(ElevationStatusOption status, System.Collections.Generic.List<Calvobex.GoogleMap.Elevation.ElevationResult> results)
		{
			Status = status;
			Results = results;
		}
	}
}
