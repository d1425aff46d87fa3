/*
 * Reads an NTv2 grid shift file (overview header, then per subgrid an 11-record header and
 * GS_COUNT shift records) and shifts geographic coordinates by bilinear interpolation in the
 * densest subgrid that holds the point. File values are in arc seconds, longitudes positive west.
 */
using iSiMAN5.App.Controls.Map.Transformation.NTv2.IO;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace iSiMAN5.App.Controls.Map.Transformation.NTv2
{
    /// <summary>
    /// Open reads the whole stream once into in-memory subgrids, each a parsed header with its node
    /// shifts. The byte order is worked out from the first record count. TryGetShift picks the
    /// covering subgrid with the smallest cell area and interpolates between the four nodes around
    /// the point. Transform applies that shift forward, or finds the inverse by repeated forward
    /// shifts, so both depend on Open having filled _grids.
    /// </summary>
    public class GridFile
    {
        /// <summary>
        /// Subgrids in file order; each node keeps only its latitude shift (Item1) and longitude
        /// shift (Item2), in arc seconds.
        /// </summary>
        private readonly List<(GridHeader Header, ShiftRecord[] Shifts)> _grids = new List<(GridHeader, ShiftRecord[])>();

        public IEnumerable<GridHeader> Headers { get { foreach (var grid in _grids) yield return grid.Header; } }

        public static GridFile Open(Stream stream, bool leaveOpen)
        {
            var file = new GridFile();
            // Every record is 16 bytes: an 8-byte name, then either 8 bytes of text or a double,
            // or an int followed by 4 padding bytes.
            var buffer = new byte[16];
            using (var reader = new BinaryReader(stream, Encoding.ASCII, leaveOpen))
            {
                reader.ReadString(buffer, 8);
                int numOrec = reader.ReadInt32(buffer, false);
                // The first record count is 11; any other value means the file has the other byte order.
                bool reverse = numOrec != 11;
                if (reverse)
                {
                    // The count is already in the buffer, so it is flipped there and not read
                    // again. On a little-endian machine, 11 stored big-endian first reads as
                    // 184549376, which sets reverse.
                    Array.Reverse(buffer, 0, 4);
                    numOrec = BitConverter.ToInt32(buffer, 0);
                }
                reader.ReadInt32(buffer, reverse);
                // These are the defaults if the records are missing; with no NUM_FILE record, no
                // subgrids are read and every point falls outside.
                int numSrec = 11, numFile = 0;
                // Starts at 1 because the first record has already been read.
                for (int i = 1; i < numOrec; i++)
                {
                    var name = reader.ReadString(buffer, 8);
                    if (name == "NUM_SREC") numSrec = reader.ReadInt32(buffer, reverse);
                    else if (name == "NUM_FILE") numFile = reader.ReadInt32(buffer, reverse);
                    else reader.ReadInt32(buffer, reverse);
                    reader.ReadInt32(buffer, reverse);
                }
                for (int f = 0; f < numFile; f++)
                {
                    var header = new GridHeader();
                    // Fields are matched by name, so their order does not matter, but exactly
                    // numSrec records are consumed; an unknown name skips its 8 value bytes.
                    for (int i = 0; i < numSrec; i++)
                    {
                        switch (reader.ReadString(buffer, 8))
                        {
                            case "SUB_NAME": header.SUB_NAME = reader.ReadString(buffer, 8); break;
                            case "PARENT": header.PARENT = reader.ReadString(buffer, 8); break;
                            case "CREATED": header.CREATED = reader.ReadString(buffer, 8); break;
                            case "UPDATED": header.UPDATED = reader.ReadString(buffer, 8); break;
                            case "S_LAT": header.S_LAT = reader.ReadDouble(buffer, reverse); break;
                            case "N_LAT": header.N_LAT = reader.ReadDouble(buffer, reverse); break;
                            case "E_LONG": header.E_LONG = reader.ReadDouble(buffer, reverse); break;
                            case "W_LONG": header.W_LONG = reader.ReadDouble(buffer, reverse); break;
                            case "LAT_INC": header.LAT_INC = reader.ReadDouble(buffer, reverse); break;
                            case "LONG_INC": header.LONG_INC = reader.ReadDouble(buffer, reverse); break;
                            case "GS_COUNT": header.GS_COUNT = reader.ReadInt32(buffer, reverse); reader.ReadInt32(buffer, reverse); break;
                            default: reader.ReadDouble(buffer, reverse); break;
                        }
                    }
                    var shifts = new ShiftRecord[header.GS_COUNT];
                    for (int i = 0; i < shifts.Length; i++)
                    {
                        // NTv2 nodes hold four floats: the latitude shift, the longitude shift and
                        // two accuracy values, which are skipped.
                        shifts[i].Item1 = ReadSingle(reader, buffer, reverse);
                        shifts[i].Item2 = ReadSingle(reader, buffer, reverse);
                        ReadSingle(reader, buffer, reverse);
                        ReadSingle(reader, buffer, reverse);
                    }
                    file._grids.Add((header, shifts));
                }
            }
            return file;
        }

        private static float ReadSingle(BinaryReader reader, byte[] buffer, bool reverse)
        {
            reader.Read(buffer, 0, 4);
            if (reverse)
                Array.Reverse(buffer, 0, 4);
            return BitConverter.ToSingle(buffer, 0);
        }

        /// <summary>Shift in degrees (longitude positive east) at the given point; false outside every subgrid.</summary>
        public bool TryGetShift(double longitude, double latitude, out double shiftLongitude, out double shiftLatitude)
        {
            shiftLongitude = shiftLatitude = 0;
            // Converts to the file's units; for example 10° E becomes x = -36000 arc seconds,
            // positive west.
            double x = -longitude * 3600, y = latitude * 3600;
            (GridHeader Header, ShiftRecord[] Shifts)? best = null;
            foreach (var grid in _grids)
            {
                var h = grid.Header;
                // Edges count as inside. When two subgrids have equal cell areas, the strict <
                // keeps the first one in file order.
                if (y >= h.S_LAT && y <= h.N_LAT && x >= h.E_LONG && x <= h.W_LONG
                    && (best is null || h.LAT_INC * h.LONG_INC < best.Value.Header.LAT_INC * best.Value.Header.LONG_INC))
                {
                    best = grid;
                }
            }
            if (best is null)
                return false;
            var header = best.Value.Header;
            var s = best.Value.Shifts;
            // Round absorbs floating-point error in the division; an extent of 3600 with an
            // increment of 300 gives 13 columns.
            int columns = (int)Math.Round((header.W_LONG - header.E_LONG) / header.LONG_INC) + 1;
            int rows = (int)Math.Round((header.N_LAT - header.S_LAT) / header.LAT_INC) + 1;
            double fx = (x - header.E_LONG) / header.LONG_INC, fy = (y - header.S_LAT) / header.LAT_INC;
            // Clamping to columns-2 makes a point on the west or north edge use the last cell with
            // t = 1 and not index past the grid; for example fx = 12 with 13 columns gives c = 11
            // and tx = 1.
            int c = Math.Max(0, Math.Min((int)fx, columns - 2)), r = Math.Max(0, Math.Min((int)fy, rows - 2));
            double tx = fx - c, ty = fy - r;
            // Node 0 is the south-east corner, and rows run northward; these are the four corners
            // of the cell that holds the point.
            int i00 = r * columns + c, i10 = i00 + 1, i01 = i00 + columns, i11 = i01 + 1;
            // Bilinear weights: with tx = ty = 0.5 the result is the mean of the four nodes.
            double lat = (1 - ty) * ((1 - tx) * s[i00].Item1 + tx * s[i10].Item1) + ty * ((1 - tx) * s[i01].Item1 + tx * s[i11].Item1);
            double lon = (1 - ty) * ((1 - tx) * s[i00].Item2 + tx * s[i10].Item2) + ty * ((1 - tx) * s[i01].Item2 + tx * s[i11].Item2);
            shiftLatitude = lat / 3600;
            // The sign flip returns the longitude shift to east-positive degrees.
            shiftLongitude = -lon / 3600;
            return true;
        }

        /// <summary>Shifts a point from the grid's source to its target datum, or back when inverse is set; points outside stay.</summary>
        public void Transform(ref double longitude, ref double latitude, bool inverse)
        {
            if (!inverse)
            {
                if (TryGetShift(longitude, latitude, out var dx, out var dy))
                {
                    longitude += dx;
                    latitude += dy;
                }
                return;
            }
            // The inverse has no closed form: iterate until the forward shift of the guess lands on the point.
            double lon = longitude, lat = latitude;
            // Solves lon = longitude - shift(lon) by fixed-point iteration, for at most 10 rounds,
            // and stops early once both coordinates move by less than 1e-12 degrees.
            for (int i = 0; i < 10; i++)
            {
                // If a guess leaves every subgrid, the method returns before the ref values are
                // written, so the point stays unchanged.
                if (!TryGetShift(lon, lat, out var dx, out var dy))
                    return;
                double nextLon = longitude - dx, nextLat = latitude - dy;
                bool done = Math.Abs(nextLon - lon) < 1e-12 && Math.Abs(nextLat - lat) < 1e-12;
                lon = nextLon;
                lat = nextLat;
                if (done)
                    break;
            }
            // If the loop has not converged after 10 rounds, the last guess is used.
            longitude = lon;
            latitude = lat;
        }
    }
}
