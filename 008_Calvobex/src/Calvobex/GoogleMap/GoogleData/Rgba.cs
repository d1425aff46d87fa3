using System.Text;

namespace Calvobex.GoogleMap.GoogleData
{
    ///
    /// Represents a RGBA value for a color in 32-bit style.
    /// 
    public class Rgba
    {
        /// <summary>
        /// Gets the R.
        /// </summary>
        /// <value>The R.</value>
        public byte R { get; set; }
        /// <summary>
        /// Gets the G.
        /// </summary>
        /// <value>The G.</value>
        public byte G { get; set; }
        /// <summary>
        /// Gets the B.
        /// </summary>
        /// <value>The B.</value>
        public byte B { get; set; }
        private double _a;

        /// <summary>
        /// Gets the A.
        /// </summary>
        /// <value>The A.</value>
        public double A => _a;

        /// <summary>
        /// Initializes a new instance of the <see cref="Rgba"/> class.
        /// </summary>
        public Rgba()
        {
            R = 0;
            G = 0;
            B = 0;
            _a = 0;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Rgba"/> class.
        /// </summary>
        /// <param name="r">The r.</param>
        /// <param name="g">The g.</param>
        /// <param name="b">The b.</param>
        /// <param name="a">a.</param>
        ///
        public Rgba(byte r, byte g, byte b, double a)
        {
            R = r;
            G = g;
            B = b;
            _a = a;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Rgba" /> class.
        /// </summary>
        /// <param name="rgba">The RGBA.</param>
        public Rgba(Rgba rgba)
        {
            R = rgba.R;
            G = rgba.G;
            B = rgba.B;
            _a = rgba._a;
        }

        ///
        /// Initializes a new instance of the <see cref="Rgba"/> class.
        /// 
        /// The color.
        public Rgba(System.Drawing.Color color)
        {
            R = color.R;
            G = color.G;
            B = color.B;
            _a = color.A / 255.0;
        }

        /// <summary>
        /// Copies from.
        /// </summary>
        /// <param name="obj">The obj.</param>
        public void CopyFrom(object obj)
        {
            var rgba = obj as Rgba;
            if (rgba == null)
            {
                return;
            }
            R = rgba.R;
            G = rgba.G;
            B = rgba.B;
            _a = rgba.A;
        }

        ///
        /// 
        /// Converts from color to rgba class.
        /// 
        /// 
        /// a color.
        /// 
        public void ConvertFromColor(
        System.Drawing.Color color)
        {
            R = color.R;
            G = color.G;
            B = color.B;
            _a = color.A / 255.0;
        }

        /// <summary>
        /// Converts to color.
        /// </summary>
        /// <returns>System.Drawing.Color.</returns>
        public System.Drawing.Color ConverToColor() => System.Drawing.Color.FromArgb((byte)(_a * 255), R, G, B);

        ///
        /// 
        /// Equalses the specified obj.
        /// 
        /// The obj.
        public override bool Equals(object obj)
        {
            var rgba = obj as Rgba;
            if (rgba == null)
            {
                return false;
            }
            if (R != rgba.R)
            {
                return false;
            }
            if (B != rgba.B)
            {
                return false;
            }
            if (G != rgba.G)
            {
                return false;
            }
            return A == rgba.A;
        }

        /// <inheritdoc />
        public override int GetHashCode() => R.GetHashCode() ^ G.GetHashCode() ^ B.GetHashCode() ^ A.GetHashCode();

        /// <summary>
        /// Returns the text representation of the color value.
        /// </summary>
        public override string ToString()
        {
            var sb= new StringBuilder();

            sb.Append("{\"R\":");
            sb.Append(this.R);
            sb.Append(",\"G\":");
            sb.Append(this.G);
            sb.Append(",\"B\":");
            sb.Append(this.B);
            sb.Append(",\"A\":");
            sb.Append(this.A.ToString("F3"));
            sb.Append("}");

            return sb.ToString(); 
        }
    }
}
