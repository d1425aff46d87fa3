/*
 * Holds the six world file values, reads and writes them as plain text, and combines them with an
 * image's pixel size to give the image's map footprint. Read and Write use the same six-line
 * order.
 */
using Mapsui.Geometries;
using System;
using System.Globalization;
using System.IO;
using iSiMAN5.App.Extensions;

namespace iSiMAN5.App.Controls.Map.Providers.Raster
{
    /// <summary>
    /// The .tfw, .wld, .tifw, .pgw, .pngw, .jgw, .jpgw
    /// World file is a plaintext computer file format used in geographical information systems to georeference raster map images.
    /// Each raster has an associated world file. A world file contains among others the resolution of the raster in easting or northing.
    /// It consists of six lines. Each line has one number. These numbers represent the following properties of the associated raster map image:
    /// 1. pixel size in the x-direction in map units/pixel
    /// 2. rotation about the y-axis
    /// 3. rotation about the x-axis
    /// 4. pixel size in the y-direction in map units/pixel, always negative
    /// 5. x-coordinate of the center of the upper left pixel
    /// 6. y-coordinate of the center of the upper left pixel
    /// </summary>
    internal class WorldFile
    {
        /// <summary>
        /// Writes plain decimal notation, never an exponent, with trailing zeros dropped.
        /// </summary>
        private const string DOUBLE_FORMAT = "0.##################################################";

        public WorldFile() {}

        public WorldFile(string path)
        {
            Path = path;
        }

        /// <summary>
        /// Set only by the path constructor, which Read uses; stays null for a world file built in
        /// memory.
        /// </summary>
        public string Path { get; private set; }
        public double PixelSizeX { get; set; }
        public double RotationAroundYAxis { get; set; }
        public double RotationAroundXAxis { get; set; }
        public double PixelSizeY { get; set; }
        public double XCenterOfUpperLeftPixel { get; set; }
        public double YCenterOfUpperLeftPixel { get; set; }

        /// <summary>
        /// The footprint uses PixelSizeX, or with rotation the length of the vector (PixelSizeX,
        /// RotationAroundYAxis), for both axes, so PixelSizeY is not read. With X 1000, Y 2000,
        /// size 2 and a 100 by 50 image: minX 999, maxX 1199, maxY 2001, minY 1901.
        /// </summary>
        public Polygon GetExtent(int width, int height)
        {
            var rotationDegree = 0.0;
            var rasterResolution = PixelSizeX;
            // The angle comes from the first row of the affine terms; PixelSizeX 1 and
            // RotationAroundYAxis 1 give 45 degrees and a resolution of about 1.414. A negative
            // PixelSizeX shifts the angle by 180 degrees.
            if (RotationAroundYAxis != 0.0)
            {
                rotationDegree = 180 / Math.PI * Math.Atan(RotationAroundYAxis / PixelSizeX);
                rotationDegree = PixelSizeX < 0.0 ? rotationDegree - 180.0 : rotationDegree;
                rasterResolution = Math.Sqrt(Math.Pow(PixelSizeX, 2.0) + Math.Pow(RotationAroundYAxis, 2.0));
            }

            var minX = XCenterOfUpperLeftPixel - rasterResolution * 0.5;
            var maxX = minX + rasterResolution * width;
            var maxY = YCenterOfUpperLeftPixel + rasterResolution * 0.5;
            var minY = maxY - rasterResolution * height;
            // The box is turned by the negative angle about its upper-left corner (minX, maxY).
            return MapsuiExtensions.ToPolygon(new BoundingBox(minX, minY, maxX, maxY)).Rotate(-rotationDegree, new Point(minX, maxY));
        }

        /// <summary>
        /// Creates or overwrites the file, one invariant-culture number per line in the order Read
        /// expects.
        /// </summary>
        public void Write(string path)
        {
            using (var streamWriter = new StreamWriter(path))
            {
                streamWriter.WriteLine(PixelSizeX.ToString(DOUBLE_FORMAT, CultureInfo.InvariantCulture));
                streamWriter.WriteLine(RotationAroundYAxis.ToString(DOUBLE_FORMAT, CultureInfo.InvariantCulture));
                streamWriter.WriteLine(RotationAroundXAxis.ToString(DOUBLE_FORMAT, CultureInfo.InvariantCulture));
                streamWriter.WriteLine(PixelSizeY.ToString(DOUBLE_FORMAT, CultureInfo.InvariantCulture));
                streamWriter.WriteLine(XCenterOfUpperLeftPixel.ToString(DOUBLE_FORMAT, CultureInfo.InvariantCulture));
                streamWriter.WriteLine(YCenterOfUpperLeftPixel.ToString(DOUBLE_FORMAT, CultureInfo.InvariantCulture));
            }
        }

        public static WorldFile Read(string path)
        {
            if (File.Exists(path))
            {
                var worldFile = new WorldFile(path);
                using (var textReader = File.OpenText(path))
                {
                    worldFile.PixelSizeX = Convert.ToDouble(textReader.ReadLine()?.Replace(',', '.'), CultureInfo.InvariantCulture);
                    worldFile.RotationAroundYAxis = Convert.ToDouble(textReader.ReadLine()?.Replace(',', '.'), CultureInfo.InvariantCulture);
                    worldFile.RotationAroundXAxis = Convert.ToDouble(textReader.ReadLine()?.Replace(',', '.'), CultureInfo.InvariantCulture);
                    worldFile.PixelSizeY = Convert.ToDouble(textReader.ReadLine()?.Replace(',', '.'), CultureInfo.InvariantCulture);
                    worldFile.XCenterOfUpperLeftPixel = Convert.ToDouble(textReader.ReadLine()?.Replace(',', '.'), CultureInfo.InvariantCulture);
                    worldFile.YCenterOfUpperLeftPixel = Convert.ToDouble(textReader.ReadLine()?.Replace(',', '.'), CultureInfo.InvariantCulture);
                }

                return worldFile;
            }

            return null;
        }
    }
}
