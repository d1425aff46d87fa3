/*
 * Round-trips objects through the app's ExtendedXmlSerializer helpers and checks what survives: an
 * encrypted member, a Version as text, a UTC date, an enum, an interface-typed list, a shared
 * reference and a dictionary. It also compares the app's custom extension set with a plain
 * container when an overridden member is ignored, checks that data protection only unprotects with
 * the same entropy, and round-trips a DataTable with its column types.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CalroNia.Wpf.Tools;
using ExtendedXmlSerializer.Configuration;
using Xunit;

namespace CalroNia.Wpf.Tests
{
    public class SerializationTests
    {
        public interface IPart { string Name { get; set; } }
        public class Part : IPart { public string Name { get; set; } public double Size { get; set; } }
        public class Doc
        {
            public string Secret { get; set; }
            public Version Version { get; set; }
            public DateTime Saved { get; set; }
            public DayOfWeek Day { get; set; }
            public List<IPart> Parts { get; set; } = new List<IPart>();
            public Dictionary<string, int> Counts { get; } = new Dictionary<string, int>();
            public Part Main { get; set; }
        }

        [Fact]
        public void ExtendedXml_RoundTrip_WithEncryptionVersionAndReferences()
        {
            var part = new Part { Name = "a", Size = 0.1 };
            var doc = new Doc { Secret = "s3cret", Version = new Version(1, 2, 3), Saved = new DateTime(2020, 5, 6, 7, 8, 9, DateTimeKind.Utc), Day = DayOfWeek.Friday, Main = part };
            doc.Parts.Add(part);
            doc.Counts["x"] = 2;
            var config = new ConfigurationContainer();
            // EnableReferences lets Main and the single list entry come back as one object, and
            // Encrypt on Secret keeps its plain text out of the XML.
            config.EnableReferences().Type<Doc>().Member(x => x.Secret).Encrypt();

            var xml = doc.ExtendedXMLSerialize(config);
            var back = xml.ExtendedXMLDeserialize<Doc>(config);

            // The secret must not appear in the XML, while the Version is written as readable
            // "1.2.3".
            Assert.DoesNotContain("s3cret", xml);
            Assert.Contains("1.2.3", xml);
            Assert.Equal("s3cret", back.Secret);
            Assert.Equal(doc.Version, back.Version);
            Assert.Equal(doc.Saved, back.Saved);
            Assert.Equal(DayOfWeek.Friday, back.Day);
            Assert.Equal(0.1, ((Part)back.Parts.Single()).Size);
            // Both places held the same Part before saving, so they must still share one instance
            // after reading.
            Assert.Same(back.Parts[0], back.Main);
            Assert.Equal(2, back.Counts["x"]);
        }

        public class BaseItem { public virtual string Project { get; set; } public string Title { get; set; } }
        public class DerivedItem : BaseItem { public override string Project { get; set; } }

        [Fact]
        public void CustomExtensions_IgnoreBaseMember_AlsoDropsDerivedOverride()
        {
            var items = new List<BaseItem> { new DerivedItem { Project = "P", Title = "T" } };
            // The custom container starts from the app's default extension set; the plain one
            // below has none, to show the difference.
            var custom = new ConfigurationContainer(CustomSerializationExtensions.Default.ToArray());
            custom.Type<BaseItem>().Member(x => x.Project).Ignore();
            var plain = new ConfigurationContainer();
            plain.Type<BaseItem>().Member(x => x.Project).Ignore();

            var customXml = items.ExtendedXMLSerialize(custom, "custom");
            var plainXml = items.ExtendedXMLSerialize(plain, "plain");

            // Ignoring the base member also drops the derived override under the custom
            // extensions, while the plain container still writes <Project>P</Project>.
            Assert.DoesNotContain("<Project>", customXml);
            Assert.Contains("<Title>T</Title>", customXml);
            Assert.Contains("<Project>P</Project>", plainXml);
            // Deserializing passes the same extra argument as serializing and still reads the
            // remaining Title.
            Assert.Equal("T", customXml.ExtendedXMLDeserialize<List<BaseItem>>(custom, "custom").Single().Title);
        }

        [Fact]
        public void DataProtection_UnprotectNeedsSameEntropy()
        {
            // "e1" is the entropy; unprotecting needs the same value.
            var cipher = Security.DataProtection.Protect("key", "e1");

            Assert.Equal("key", Security.DataProtection.Unprotect(cipher, "e1"));
            // A different entropy ("e2") is expected to fail with a CryptographicException or a
            // subtype of it.
            Assert.ThrowsAny<System.Security.Cryptography.CryptographicException>(() => Security.DataProtection.Unprotect(cipher, "e2"));
            // A null input gives null back rather than an exception.
            Assert.Null(Security.DataProtection.Protect(null));
        }

        [Fact]
        public void DataTable_RoundTripKeepsSchema()
        {
            var table = new System.Data.DataTable("t");
            table.Columns.Add("n", typeof(int));
            table.Rows.Add(5);

            var back = Serialization.DeserializeDataTable(Serialization.SerializeDataTable(table));

            // The column keeps its int type, so the schema is written along with the rows.
            Assert.Equal(typeof(int), back.Columns["n"].DataType);
            Assert.Equal(5, back.Rows[0]["n"]);
        }
    }
}
