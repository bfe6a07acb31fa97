/*
 * Shared test setup: a module initializer points the library's static paths at a new temporary
 * folder before any test runs, and the classes below are the document and settings types the tests
 * save and load.
 */
using System.Runtime.CompilerServices;
using System.Xml.Serialization;
using ZenraTra.Config;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ZenraTra.Config.Tests
{
    // The library's paths and flags are static: every test shares one fresh temporary folder.
    internal static class TestFolder
    {
        /// <summary>
        /// The GUID suffix gives each test run its own folder.
        /// </summary>
        public static readonly string Root = Path.Combine(Path.GetTempPath(), "zenratra-tests-" + Guid.NewGuid().ToString("N"));

        /// <summary>
        /// The module initializer runs when the test assembly loads, before any test reads
        /// DefaultPath or ConfigurationPath.
        /// </summary>
        [ModuleInitializer]
        internal static void PointLibraryAtTemporaryFolder()
        {
            Directory.CreateDirectory(Root);
            UtilitySerializer.DefaultPath = Path.Combine(Root, "documents");
            XMLConfig.ConfigurationPath = Path.Combine(Root, "config");
        }
    }

    public class Doc : SerializedDocument
    {
        public Doc() { }
        public Doc(string sDocumentFileName) : base(sDocumentFileName) { }
        public string Text { get; set; }
        /// <summary>
        /// Map starts empty rather than null, so tests can add entries to a new document at once.
        /// </summary>
        public CaseInsensitiveStringKeySerializableDictionary<int> Map { get; set; } = new CaseInsensitiveStringKeySerializableDictionary<int>();
    }

    public class HookedDoc : SerializedDocument
    {
        /// <summary>
        /// XmlIgnore keeps Seen out of the file, so a loaded instance starts with an empty list and
        /// records only the loading hook.
        /// </summary>
        [XmlIgnore]
        public List<string> Seen { get; } = new List<string>();
        protected override void OnBeforeSaving() { Seen.Add("before:" + IsSerializationActiveOnThisThread); }
        protected override void OnAfterSaving() { Seen.Add("after:" + IsSerializationActiveOnThisThread); }
        protected override void OnAfterLoading() { Seen.Add("loaded:" + IsSerializationActiveOnThisThread); }
    }

    /// <summary>
    /// ReportDoc has no members; the extensions registered under its name give it its file names.
    /// </summary>
    public class ReportDoc : SerializedDocument { }

    public class AppSettings : XMLConfig
    {
        public string Name { get; set; }
    }
}
