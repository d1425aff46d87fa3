/*
 * Defines two exception types whose messages come from StringDecryptor.DecryptString; neither adds
 * fields or constructor parameters.
 */
using System;

namespace Calvobex.GoogleMap.Exceptions
{
	public class FeatureLayerNotSupportedException : Exception
	{
		public FeatureLayerNotSupportedException() : base(StringDecryptor.DecryptString("", 59133))
		{
		}
	}
	public class MapNotInitializedException : Exception
	{
		public MapNotInitializedException() : base(StringDecryptor.DecryptString("", 62461))
		{
		}
	}
}
