/*
 * Checks object mapping and the forgiving conversion helpers: mapping into an existing object with
 * settings registered per type pair, parsing strings and database values into fallbacks instead of
 * exceptions, invariant date strings, and diameter and circumference conversions with their
 * rounding.
 */
using System;
using CalroNia.Wpf.Extensions;
using Xunit;

namespace CalroNia.Wpf.Tests
{
    public class MappingAndConversionTests
    {
        public class Src { public string Name { get; set; } public string Note { get; set; } public int Count { get; set; } }
        public class Dst { public string Name { get; set; } public string Note { get; set; } public int Count { get; set; } }

        [Fact]
        public void MapTo_CopiesDifferingValues_AndAppliesTypePairConfig()
        {
            // The setting goes into a static dictionary keyed by the source and destination types,
            // so it stays in place for later mappings of this pair in the same run.
            ObjectExtensions.AutomapperMappingConfigs[Tuple.Create(typeof(Src), typeof(Dst))] = m => m.ForMember(nameof(Dst.Note), o => o.Ignore());
            var dst = new Dst { Name = "old", Note = "keep", Count = 1 };

            var result = new Src { Name = null, Note = "new", Count = 2 }.MapTo(dst);

            Assert.Same(dst, result);
            // A null source value overwrites the old non-null Name, while the ignored Note keeps
            // "keep".
            Assert.Null(dst.Name);
            Assert.Equal("keep", dst.Note);
            Assert.Equal(2, dst.Count);
        }

        public enum Color { Red, Green }

        [Fact]
        public void Conversions_FallBackInsteadOfThrowing()
        {
            Assert.Equal(5, "5".TryConvert<int?>());
            Assert.Null("x".TryConvert<int?>());
            Assert.Equal(-1, "x".TryConvert(-1));
            // A comma as decimal separator is accepted too, giving 1.5.
            Assert.Equal(1.5m, "1,5".TryConvertToInvariantDecimal());
            Assert.Null("abc".TryConvertToInvariantDecimal());
            Assert.Null(DBNull.Value.ConvertDbValue(typeof(string)));
            // DBNull becomes the default of a value type (false, 0) and null for a reference type
            // such as string.
            Assert.False((bool)DBNull.Value.ConvertDbValue(typeof(bool)));
            Assert.Equal(0, DBNull.Value.ConvertDbValue<int>());
            Assert.Equal(Color.Green, "Green".ConvertDbValue<Color>());
            // A string that is not a valid Guid gives null for a nullable Guid target.
            Assert.Null("not-a-guid".ConvertDbValue(typeof(Guid?)));
        }

        [Fact]
        public void Conversions_DatesAndTreeMeasures()
        {
            // The seven extra ticks check that the invariant string keeps full tick precision
            // through the round trip.
            DateTime? date = new DateTime(2021, 2, 3, 4, 5, 6).AddTicks(7);

            Assert.Equal(date, date.ToInvariantString().FromInvariantDateString());
            Assert.Null("garbage".FromInvariantDateString());
            // A diameter of 10 gives 31: 10 × π is about 31.42, brought to a whole number.
            Assert.Equal(31, 10m.DiameterToCircumference());
            // A circumference of 32 gives 32 / π ≈ 10.19, expected as 10.2, one decimal place.
            Assert.Equal(10.2m, 32.CircumferenceToDiameter());
            Assert.Null(((int?)null).CircumferenceToDiameter());
        }
    }
}
