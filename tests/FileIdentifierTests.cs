/*
 * Tests FileIdentifier: finding an extension by mode and file name, the dialog filter string, the
 * default extension per store, and rejection of badly formed extensions. They also show how an
 * identifier registered under a type name gives that type's documents their file names and paths.
 */
using ZenraTra.Config;
using static ZenraTra.Config.FileIdentifier.Extension;

namespace ZenraTra.Config.Tests
{
    public class FileIdentifierTests
    {
        [Fact]
        public void FindsFiltersAndDefaultsByModeAndStore()
        {
            FileIdentifier fid = new FileIdentifier();
            fid.Add(new FileIdentifier.Extension(EMode.Input, EStore.Standard, ".imp", "Import"));
            // Extensions.Add stores ".OUT" as ".out" and takes a null description, for which the
            // filter below shows "Extension .out".
            fid.Extensions.Add(EMode.Output, EStore.Standard, ".OUT", null);
            fid.Add(new FileIdentifier.Extension(EMode.Both, EStore.XML, ".xml", "XML Document", true));
            fid.Add(new FileIdentifier.Extension(EMode.Both, EStore.Compressed, ".zxml", "Compressed", true));

            // Lookup ignores case and takes the extension from a full path.
            Assert.Equal(".imp", fid.Find(EMode.Input, "/data/Report.IMP").Text);
            // ".imp" is Input only, so an Output search does not find it.
            Assert.Null(fid.Find(EMode.Output, "data.imp"));
            // Searching with Both also finds an Output-only extension.
            Assert.Equal(".out", fid.Find(EMode.Both, ".Out").Text);
            Assert.Null(fid.Find(EMode.Both, "noextension"));
            Assert.Null(fid.Find(EMode.Both, ".txt"));
            // The trailing true marks an extension as the default of its store; Standard has none,
            // so GetDefault gives null.
            Assert.Equal(".zxml", fid.Extensions.GetDefault(EStore.Compressed).Text);
            Assert.Null(fid.Extensions.GetDefault(EStore.Standard));
            // The Output filter leaves out the Input-only ".imp" and joins "description
            // (*.ext)|*.ext" pairs with "|" in the order they were added.
            Assert.Equal("Extension .out (*.out)|*.out|XML Document (*.xml)|*.xml|Compressed (*.zxml)|*.zxml", fid.Filter(EMode.Output));
            Assert.Equal(new[] { ".imp", ".out", ".xml", ".zxml" }, fid.Select(ext => ext.Text));

            // A missing leading dot, a dot alone and null are each rejected.
            foreach (string sBad in new[] { "txt", ".", null })
                Assert.Throws<ApplicationException>(() => fid.Add(new FileIdentifier.Extension(EMode.Both, EStore.Standard, sBad, null)));
        }

        [Fact]
        public void RegisteredExtensionsNameTheTypesDocuments()
        {
            FileIdentifier fid = new FileIdentifier(new[]
            {
                new FileIdentifier.Extension(EMode.Both, EStore.XML, ".rpt", "Report", true),
                new FileIdentifier.Extension(EMode.Both, EStore.Compressed, ".zrpt", "Compressed report", true),
            });
            // Registration is by type name, so ReportDoc finds this identifier with no other
            // setup.
            UtilitySerializer.RegisterExtensions(nameof(ReportDoc), fid);

            ReportDoc doc = new ReportDoc();

            Assert.True(UtilitySerializer.GetFileIdentifier(typeof(ReportDoc), out FileIdentifier fidFound));
            Assert.Same(fid, fidFound);
            // The default file name is the type name with the XML store's default extension.
            Assert.Equal("ReportDoc.rpt", doc.DocumentFileName);
            // True selects the Compressed default ".zrpt", false the XML default ".rpt".
            Assert.Equal(Path.Combine(UtilitySerializer.DefaultPath, "ReportDoc.zrpt"), doc.CurrentDocumentFileNamePath(true));
            Assert.Equal(Path.Combine(UtilitySerializer.DefaultPath, "ReportDoc.rpt"), doc.CurrentDocumentFileNamePath(false));
        }
    }
}
