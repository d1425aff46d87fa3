// Stand-in for package NmeaParser (SharpGIS.NmeaParser, not served here): parses the NMEA 0183 sentences the
// GPS code reads (GGA, GST, VTG, ZDA; others become UnknownMessage). Empty numeric fields read as NaN.
using System;
using System.Globalization;
using System.Linq;

namespace NmeaParser.Messages
{
    public abstract class NmeaMessage
    {
        private string _sentence;

        protected NmeaMessage(string type, string[] messageParts)
        {
            MessageType = type;
            MessageParts = messageParts;
        }

        public string MessageType { get; }
        protected string[] MessageParts { get; }
        public byte Checksum { get; private set; }

        /// <summary>Parses "$TTXXX,...*hh"; a checksum that does not match throws an ArgumentException.</summary>
        public static NmeaMessage Parse(string message)
        {
            // This Parse takes only the sentence text and always checks a checksum that is
            // present; the NmeaParser package's Parse also takes an earlier part of a
            // multi-sentence message and a flag to skip the checksum check.
            if (string.IsNullOrEmpty(message) || (message[0] != '$' && message[0] != '!'))
                throw new ArgumentException("Invalid NMEA message: it must start with '$' or '!'.", nameof(message));
            message = message.TrimEnd('\r', '\n');
            var body = message.Substring(1);
            byte checksum = 0;
            var star = body.LastIndexOf('*');
            if (star >= 0)
            {
                var expected = Convert.ToByte(body.Substring(star + 1), 16);
                body = body.Substring(0, star);
                checksum = body.Aggregate((byte)0, (c, ch) => (byte)(c ^ ch));
                if (checksum != expected)
                    throw new ArgumentException("Invalid NMEA message: checksum failure.", nameof(message));
            }
            var parts = body.Split(',');
            var type = parts[0];
            var fields = parts.Skip(1).ToArray();
            // Talker ids (GP, GN, GL, …) are followed by the three-letter sentence type.
            var sentence = type.Length >= 5 ? type.Substring(type.Length - 3) : type;
            NmeaMessage result;
            switch (sentence)
            {
                case "GGA": result = new Gga(type, fields); break;
                case "GST": result = new Gst(type, fields); break;
                case "VTG": result = new Vtg(type, fields); break;
                case "ZDA": result = new Zda(type, fields); break;
                // Any other sentence type, such as RMC, GSA, GSV or GLL, becomes an UnknownMessage
                // here, unlike the NmeaParser package, which parses those into their own message
                // classes.
                default: result = new UnknownMessage(type, fields); break;
            }
            result._sentence = message;
            result.Checksum = checksum;
            return result;
        }

        /// <summary>The sentence as received.</summary>
        public override string ToString() => _sentence;

        internal static double Number(string[] parts, int index) =>
            index < parts.Length && double.TryParse(parts[index], NumberStyles.Float, CultureInfo.InvariantCulture, out var d) ? d : double.NaN;

        internal static TimeSpan Time(string value)
        {
            if (string.IsNullOrEmpty(value) || value.Length < 6) return TimeSpan.Zero;
            var seconds = double.Parse(value.Substring(4), NumberStyles.Float, CultureInfo.InvariantCulture);
            return new TimeSpan(0, int.Parse(value.Substring(0, 2), CultureInfo.InvariantCulture), int.Parse(value.Substring(2, 2), CultureInfo.InvariantCulture), 0)
                   + TimeSpan.FromTicks((long)Math.Round(seconds * TimeSpan.TicksPerSecond));
        }

        /// <summary>"ddmm.mmmm" (or "dddmm.mmmm") with hemisphere N/S/E/W to signed decimal degrees.</summary>
        internal static double Degrees(string value, string hemisphere)
        {
            if (string.IsNullOrEmpty(value) || !double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out var raw)) return double.NaN;
            var degrees = Math.Floor(raw / 100);
            var result = degrees + (raw - degrees * 100) / 60;
            return hemisphere == "S" || hemisphere == "W" ? -result : result;
        }
    }

    public class UnknownMessage : NmeaMessage
    {
        public UnknownMessage(string type, string[] messageValues) : base(type, messageValues) { }
        public string[] Values => MessageParts;
    }

    /// <summary>Global positioning system fix data.</summary>
    public class Gga : NmeaMessage
    {
        public enum FixQuality { Invalid = 0, GpsFix = 1, DgpsFix = 2, Pps = 3, Rtk = 4, FloatRtk = 5, Estimated = 6, ManualInput = 7, Simulation = 8 }

        public Gga(string type, string[] message) : base(type, message)
        {
            FixTime = Time(message.ElementAtOrDefault(0));
            Latitude = Degrees(message.ElementAtOrDefault(1), message.ElementAtOrDefault(2));
            Longitude = Degrees(message.ElementAtOrDefault(3), message.ElementAtOrDefault(4));
            Quality = int.TryParse(message.ElementAtOrDefault(5), out var q) ? (FixQuality)q : FixQuality.Invalid;
            NumberOfSatellites = int.TryParse(message.ElementAtOrDefault(6), out var n) ? n : 0;
            Hdop = Number(message, 7);
            Altitude = Number(message, 8);
            AltitudeUnits = message.ElementAtOrDefault(9);
            GeoidalSeparation = Number(message, 10);
        }

        public TimeSpan FixTime { get; }
        public double Latitude { get; }
        public double Longitude { get; }
        public FixQuality Quality { get; }
        public int NumberOfSatellites { get; }
        public double Hdop { get; }
        public double Altitude { get; }
        public string AltitudeUnits { get; }
        public double GeoidalSeparation { get; }
    }

    /// <summary>Position error statistics (metres, one sigma).</summary>
    public class Gst : NmeaMessage
    {
        public Gst(string type, string[] message) : base(type, message)
        {
            FixTime = Time(message.ElementAtOrDefault(0));
            Rms = Number(message, 1);
            SemiMajorError = Number(message, 2);
            SemiMinorError = Number(message, 3);
            ErrorOrientation = Number(message, 4);
            SigmaLatitudeError = Number(message, 5);
            SigmaLongitudeError = Number(message, 6);
            SigmaHeightError = Number(message, 7);
        }

        public TimeSpan FixTime { get; }
        public double Rms { get; }
        public double SemiMajorError { get; }
        public double SemiMinorError { get; }
        public double ErrorOrientation { get; }
        public double SigmaLatitudeError { get; }
        public double SigmaLongitudeError { get; }
        public double SigmaHeightError { get; }
    }

    /// <summary>Course over ground and ground speed.</summary>
    public class Vtg : NmeaMessage
    {
        public Vtg(string type, string[] message) : base(type, message)
        {
            if (message.Length >= 8 && message[1] == "T")
            {
                // course,T,course,M,knots,N,kph,K[,mode]
                CourseTrue = Number(message, 0);
                CourseMagnetic = Number(message, 2);
                SpeedKnots = Number(message, 4);
                SpeedKph = Number(message, 6);
            }
            else
            {
                // older form without the unit letters: course,course,knots,kph
                CourseTrue = Number(message, 0);
                CourseMagnetic = Number(message, 1);
                SpeedKnots = Number(message, 2);
                SpeedKph = Number(message, 3);
            }
        }

        public double CourseTrue { get; }
        public double CourseMagnetic { get; }
        public double SpeedKnots { get; }
        public double SpeedKph { get; }
    }

    /// <summary>UTC date and time.</summary>
    public class Zda : NmeaMessage
    {
        public Zda(string type, string[] message) : base(type, message)
        {
            var time = Time(message.ElementAtOrDefault(0));
            if (int.TryParse(message.ElementAtOrDefault(1), out var day) && int.TryParse(message.ElementAtOrDefault(2), out var month)
                && int.TryParse(message.ElementAtOrDefault(3), out var year))
                FixDateTime = new DateTimeOffset(year, month, day, 0, 0, 0, TimeSpan.Zero) + time;
        }

        public DateTimeOffset FixDateTime { get; }
    }
}
