/*
 * Resolves integer spatial reference ids to ProjNet coordinate systems by scanning a bundled CSV
 * resource of "id;WKT" lines and parsing the matching WKT. Two caches sit in front of the scan:
 * one for the raw WKT text, misses included, and one for parsed systems, so an id is normally read
 * from the resource only once.
 */
using NetTopologySuite;
using NetTopologySuite.Algorithm.Locate;
using ProjNet.CoordinateSystems;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Windows;

namespace iSiMAN5.App.Controls.Map.Transformation
{
    using CoordinateSystem = ProjNet.CoordinateSystems.CoordinateSystem;

    internal class SRIDReader
    {
        private readonly Lazy<CoordinateSystemFactory> _coordinateSystemFactory = new Lazy<CoordinateSystemFactory>(() => { return new CoordinateSystemFactory(); });
        private readonly ConcurrentDictionary<int, CoordinateSystem> _coordinateSystemCache = new ConcurrentDictionary<int, CoordinateSystem>();
        private readonly ConcurrentDictionary<int, string> _wktCache = new ConcurrentDictionary<int, string>();
        private readonly object _wktLock = new object();

        private string LoadWkt(int id)
        {
            // Only one thread scans at a time. Each call reopens the resource and returns the text
            // after ';' on the first line whose number equals id, or null at the end. A line whose
            // part before ';' isn't an integer makes int.Parse throw.
            lock (_wktLock)
            {
                var resource = Application.GetResourceStream(new Uri("pack://application:,,,/iSiMAN5;component/Resources/SRID.csv"));
                if (resource != null && resource.Stream is not null)
                {
                    using (var stream = resource.Stream)
                    using (var reader = new StreamReader(stream, Encoding.UTF8))
                    {
                        while (!reader.EndOfStream)
                        {
                            var line = reader.ReadLine();
                            if (!string.IsNullOrWhiteSpace(line))
                            {
                                var index = line.IndexOf(';');
                                if (index > -1)
                                {
                                    int lineId = int.Parse(line.Substring(0, index));
                                    if (id == lineId)
                                    {
                                        return line.Substring(index + 1);
                                    }
                                }
                            }
                        }
                    }
                }
                return null;
            }
        }

        private string GetWkt(int id)
        {
            if (_wktCache.ContainsKey(id))
            {
                return _wktCache[id];
            }
            var wkt = LoadWkt(id);
            // A null result is cached as well, so an unknown id isn't scanned again on later
            // calls.
            _wktCache.TryAdd(id, wkt);
            return wkt;
        }

        public CoordinateSystem GetCoordinateSystem(int id)
        {
            if (_coordinateSystemCache.ContainsKey(id))
            {
                return _coordinateSystemCache[id];
            }

            var wkt = GetWkt(id);
            // Unknown ids give null without reaching the factory; only parsed systems go into the
            // cache.
            if (wkt is not null)
            {
                var cs = _coordinateSystemFactory.Value.CreateFromWkt(wkt);
                _coordinateSystemCache.TryAdd(id, cs);
                return cs;
            }

            return null;
        }

        public bool HasCoordinateSystemWKT(int id)
        {
            return GetWkt(id) is not null;
        }
    }
}
