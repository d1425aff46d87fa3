/*
 * Builds ProjNet transformations that pass through an NTv2 grid shift: the source is taken to its
 * geographic system, shifted by the grid (or back when inverse), and projected into the target.
 */
using ProjNet.CoordinateSystems;
using ProjNet.CoordinateSystems.Transformations;
using System;

namespace iSiMAN5.App.Controls.Map.Transformation.NTv2
{
    using CoordinateSystem = ProjNet.CoordinateSystems.CoordinateSystem;

    public static class CoordinateTransformationFactoryExtensions
    {
        /// <summary>
        /// Forward: from's datum is the grid's source and to is reached from WGS84 geographic.
        /// Inverse: from is taken to WGS84 geographic, shifted back, and to's datum is the grid's source.
        /// </summary>
        public static ICoordinateTransformation CreateFromCoordinateSystems(this CoordinateTransformationFactory factory, CoordinateSystem from, CoordinateSystem to, GridFile grid, bool inverse)
        {
            // gridSource is the geographic system on the grid's own side of the shift. For a
            // projected system, it is that system's geographic base. Any other kind of system
            // throws NotSupportedException here, before any step is built.
            var gridSource = inverse ? Geographic(to) : Geographic(from);
            var first = factory.CreateFromCoordinateSystems(from, inverse ? GeographicCoordinateSystem.WGS84 : gridSource);
            var shift = new GridTransformation(inverse ? GeographicCoordinateSystem.WGS84 : gridSource, inverse ? gridSource : GeographicCoordinateSystem.WGS84, new GridShiftTransform(grid, inverse));
            var last = factory.CreateFromCoordinateSystems(inverse ? gridSource : GeographicCoordinateSystem.WGS84, to);
            // The three steps run in this order inside one chain. The returned wrapper reports
            // from and to as its systems, so callers see a single transformation. The middle
            // wrapper is only a holder for its MathTransform.
            return new GridTransformation(from, to, new ChainTransform(first.MathTransform, shift.MathTransform, last.MathTransform));
        }

        private static GeographicCoordinateSystem Geographic(CoordinateSystem system)
        {
            switch (system)
            {
                // The geographic case is matched first, so a geographic system is returned as it
                // is.
                case GeographicCoordinateSystem geographic: return geographic;
                case ProjectedCoordinateSystem projected: return projected.GeographicCoordinateSystem;
                default: throw new NotSupportedException("Grid shifts need a geographic or projected coordinate system.");
            }
        }
    }

    internal class GridTransformation : ICoordinateTransformation
    {
        public GridTransformation(CoordinateSystem source, CoordinateSystem target, MathTransform mathTransform)
        {
            SourceCS = source;
            TargetCS = target;
            MathTransform = mathTransform;
        }

        public CoordinateSystem SourceCS { get; }
        public CoordinateSystem TargetCS { get; }
        public MathTransform MathTransform { get; }
        public string AreaOfUse => string.Empty;
        public string Authority => string.Empty;
        public long AuthorityCode => -1;
        public string Name => "NTv2";
        public string Remarks => string.Empty;
        public TransformType TransformType => TransformType.Transformation;
    }

    internal class ChainTransform : MathTransform
    {
        /// <summary>
        /// The order of this array is the order of application, and Invert reorders it in place.
        /// </summary>
        private readonly MathTransform[] _steps;

        public ChainTransform(params MathTransform[] steps)
        {
            _steps = steps;
        }

        /// <summary>
        /// Both dimensions are read from the end steps, so an empty chain throws
        /// IndexOutOfRangeException here.
        /// </summary>
        public override int DimSource => _steps[0].DimSource;
        public override int DimTarget => _steps[_steps.Length - 1].DimTarget;
        public override string WKT => throw new NotSupportedException();
        public override string XML => throw new NotSupportedException();

        public override MathTransform Inverse()
        {
            // Steps are taken from last to first and each is inverted, so A, B, C becomes the
            // inverse of C, then B, then A. This chain's own array is left unchanged.
            var steps = new MathTransform[_steps.Length];
            for (int i = 0; i < steps.Length; i++)
                steps[i] = _steps[steps.Length - 1 - i].Inverse();
            return new ChainTransform(steps);
        }

        public override void Invert()
        {
            // Unlike Inverse, this reverses the array and flips each step in place. Every holder
            // of these step objects sees the change.
            Array.Reverse(_steps);
            foreach (var step in _steps)
                step.Invert();
        }

        public override void Transform(ref double x, ref double y, ref double z)
        {
            // Each step's output coordinates become the next step's input, in array order.
            foreach (var step in _steps)
                step.Transform(ref x, ref y, ref z);
        }
    }

    internal class GridShiftTransform : MathTransform
    {
        private readonly GridFile _grid;
        /// <summary>
        /// Not readonly because Invert toggles it, which changes the direction of every later
        /// Transform call.
        /// </summary>
        private bool _inverse;

        public GridShiftTransform(GridFile grid, bool inverse)
        {
            _grid = grid;
            _inverse = inverse;
        }

        public override int DimSource => 2;
        public override int DimTarget => 2;
        public override string WKT => throw new NotSupportedException();
        public override string XML => throw new NotSupportedException();

        /// <summary>
        /// Returns a new instance on the same grid with the opposite direction, and this instance
        /// keeps its own direction.
        /// </summary>
        public override MathTransform Inverse() => new GridShiftTransform(_grid, !_inverse);

        public override void Invert() => _inverse = !_inverse;

        public override void Transform(ref double x, ref double y, ref double z)
        {
            // Only x and y go through the grid, and z passes through unchanged.
            _grid.Transform(ref x, ref y, _inverse);
        }
    }
}
