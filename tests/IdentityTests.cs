/*
 * Checks that loading refuses a file whose recorded identity does not match the current one:
 * application name, major and minor version, and document type. XMLConfig settings go to
 * ConfigurationPath, then the application name ("testhost" here), then the version, then
 * Settings.xml. DefaultVersion and the SerializedDocument flags are static, so each test restores
 * them in a finally block.
 */
using ZenraTra.Config;

namespace ZenraTra.Config.Tests
{
    public class IdentityTests
    {
        [Fact]
        public void SettingsAreCheckedForApplicationTypeAndVersion()
        {
            // DefaultVersion is kept here so that the finally block can restore it for the other
            // tests.
            string sVersion = UtilitySerializer.DefaultVersion;
            AppSettings settings = new AppSettings { Name = "first" };
            Assert.True(settings.Save(out string sMsg), sMsg);
            string sPath = Path.Combine(XMLConfig.ConfigurationPath, "testhost", sVersion, "Settings.xml");
            Assert.True(File.Exists(sPath));
            Assert.True(UtilitySerializer.Load(out AppSettings loaded, out sMsg), sMsg);
            Assert.Equal("first", loaded.Name);
            try
            {
                string[] vParts = sVersion.Split('.');
                UtilitySerializer.DefaultVersion = string.Format("{0}.{1}.77.77", vParts[0], vParts[1]);
                Assert.True(UtilitySerializer.Load(sPath, null, out loaded, out sMsg), sMsg);
                UtilitySerializer.DefaultVersion = string.Format("{0}.{1}.0.0", vParts[0], int.Parse(vParts[1]) + 1);
                Assert.False(UtilitySerializer.Load(sPath, null, out loaded, out sMsg));
                Assert.Contains("version incompatibilty", sMsg);
            }
            finally
            {
                UtilitySerializer.DefaultVersion = sVersion;
            }

            // The saved application name is edited in place, so the file now claims another
            // application.
            File.WriteAllText(sPath, File.ReadAllText(sPath).Replace("<ApplicationName>testhost<", "<ApplicationName>other<"));
            Assert.False(UtilitySerializer.Load(sPath, null, out loaded, out sMsg));
            Assert.Contains("not from this application", sMsg);

            // Adopting the XMLConfig type changes the recorded type, and the next save overwrites
            // the same default file.
            settings.AdoptIdentity(typeof(XMLConfig));
            Assert.True(settings.Save(out sMsg), sMsg);
            Assert.False(UtilitySerializer.Load(sPath, null, out loaded, out sMsg));
            Assert.Contains("not of same type", sMsg);
        }

        [Fact]
        public void DocumentIdentityIsTheApplicationOrTheTypesAssembly()
        {
            Doc doc = new Doc { Text = "entry" };
            // By default a document's type name is the application name.
            Assert.Equal("testhost", doc.DocumentTypeName);
            Assert.True(doc.Save(out string sMsg), sMsg);
            Assert.True(File.Exists(Path.Combine(UtilitySerializer.DefaultPath, "Doc.xml")));
            Assert.True(UtilitySerializer.Load(out Doc loaded, out sMsg), sMsg);

            Doc named = new Doc("named.xml");
            string sPath = Path.Combine(UtilitySerializer.DefaultPath, "named.xml");
            Assert.True(named.Save(sPath, null, out sMsg), sMsg);
            Assert.True(UtilitySerializer.Load(sPath, null, out loaded, out sMsg), sMsg);

            try
            {
                // With UseAssemblyIdentity the type name becomes the assembly name, so the file
                // saved under the application name no longer matches.
                SerializedDocument.UseAssemblyIdentity = true;
                Assert.Equal("ZenraTra.Config.Tests", new Doc().DocumentTypeName);
                Assert.False(UtilitySerializer.Load(sPath, null, out loaded, out sMsg));
                Assert.Contains("not of same type", sMsg);
                // Turning off ThrowDocumentTypeMismatch lets the mismatched file load.
                SerializedDocument.ThrowDocumentTypeMismatch = false;
                Assert.True(UtilitySerializer.Load(sPath, null, out loaded, out sMsg), sMsg);
            }
            finally
            {
                SerializedDocument.UseAssemblyIdentity = false;
                SerializedDocument.ThrowDocumentTypeMismatch = true;
            }

            // AdoptIdentity sets both the type name and the application name.
            named.AdoptIdentity(typeof(Doc), "another");
            Assert.Equal("Doc", named.DocumentTypeName);
            Assert.Equal("another", named.ApplicationName);
            // Save without a path writes to the file given to the constructor, so the next load of
            // that path sees the new identity.
            Assert.True(named.Save(out sMsg), sMsg);
            Assert.False(UtilitySerializer.Load(sPath, null, out loaded, out sMsg));
            Assert.Contains("not of same type", sMsg);
        }
    }
}
