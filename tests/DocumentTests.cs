/*
 * xUnit tests of saving and loading SerializedDocument subclasses: typed options, a
 * case-insensitive dictionary, the save and load hooks, a failed save, a missing file, encryption
 * and compression. Most tests write to their own file from NewPath under the shared temporary
 * root. Only the tests that use the default path write to fixed names under DefaultPath, so the
 * tests don't read each other's files.
 */
using ZenraTra.Config;

namespace ZenraTra.Config.Tests
{
    public class DocumentTests
    {
        /// <summary>
        /// A GUID in "N" form is 32 hex digits, so "x.xml" becomes those digits followed by
        /// "x.xml", a new file each call.
        /// </summary>
        private static string NewPath(string sName) { return Path.Combine(TestFolder.Root, Guid.NewGuid().ToString("N") + sName); }

        [Fact]
        public void OptionsAreSavedAndReadBackWithTheDocument()
        {
            Doc doc = new Doc();
            doc.Options.Save("count", 42);
            // The cast to object calls the overload taking an object, so a boxed double is also
            // stored and read back by GetDouble.
            doc.Options.Save("ratio", (object)2.5);
            doc.Options.Save("word", "forty");
            doc.Options.Save("gone", "x");
            // Saving null for a key that exists removes it, as the null Get after loading shows.
            doc.Options.Save("gone", (string)null);
            string sPath = NewPath(".xml");
            Assert.True(doc.Save(sPath, null, out string sMsg), sMsg);
            // The options appear as Key elements in the plain XML, not as one opaque value.
            Assert.Contains("<Key>", File.ReadAllText(sPath));

            Assert.True(UtilitySerializer.Load(sPath, null, out Doc loaded, out sMsg), sMsg);

            Assert.Equal(42, loaded.Options.GetInteger("count"));
            Assert.Equal(2.5, loaded.Options.GetDouble("ratio"));
            Assert.Equal("forty", loaded.Options.Get("word"));
            Assert.Null(loaded.Options.Get("gone"));
            // GetInteger on a value that isn't a number gives int.MinValue rather than throwing,
            // and GetDouble on an absent key gives double.MinValue.
            Assert.Equal(int.MinValue, loaded.Options.GetInteger("word"));
            Assert.Equal(double.MinValue, loaded.Options.GetDouble("missing"));
            // Empty and null keys are rejected with ApplicationException for both saving and
            // reading.
            Assert.Throws<ApplicationException>(() => loaded.Options.Save("", "x"));
            Assert.Throws<ApplicationException>(() => loaded.Options.Get(null));
        }

        [Fact]
        public void CaseInsensitiveDictionaryKeepsOneKeyThroughSaveAndLoad()
        {
            Doc doc = new Doc();
            doc.Map["Alpha"] = 1;
            // "ALPHA" matches "Alpha", so this overwrites the value 1 with 2 and the count stays
            // at 2.
            doc.Map["ALPHA"] = 2;
            doc.Map["beta"] = 3;
            Assert.Equal(2, doc.Map.Count);
            string sPath = NewPath(".xml");
            Assert.True(doc.Save(sPath, null, out string sMsg), sMsg);

            Assert.True(UtilitySerializer.Load(sPath, null, out Doc loaded, out sMsg), sMsg);

            // After the round trip, lookups still ignore case and only the later value 2 survives.
            Assert.Equal(2, loaded.Map["alpha"]);
            Assert.Equal(3, loaded.Map["BETA"]);
        }

        [Fact]
        public void PlainSaveAndLoadAtTheDefaultPathRunTheHooks()
        {
            HookedDoc doc = new HookedDoc();
            Assert.True(doc.Save(out string sMsg), sMsg);
            // Save without a path writes the type name plus ".xml" under DefaultPath.
            Assert.True(File.Exists(Path.Combine(UtilitySerializer.DefaultPath, "HookedDoc.xml")));
            // Both save hooks run while IsSerializationActiveOnThisThread is true, before and
            // after the write.
            Assert.Equal(new[] { "before:True", "after:True" }, doc.Seen);

            Assert.True(UtilitySerializer.Load(out HookedDoc loaded, out sMsg), sMsg);
            // The loaded instance is new, so Seen holds only the entry from the loading hook.
            Assert.Equal(new[] { "loaded:True" }, loaded.Seen);
            // The thread flag is cleared once loading is done.
            Assert.False(UtilitySerializer.IsSerializationActiveOnThisThread);
        }

        [Fact]
        public void AFailedSaveLeavesTheEarlierFileAsItWas()
        {
            string sPath = NewPath(".xml");
            Assert.True(new Doc { Text = "first" }.Save(sPath, null, out string sMsg), sMsg);
            // a lone surrogate makes the serializer throw part way through the document
            Assert.False(new Doc { Text = "\uD800" }.Save(sPath, null, out sMsg));

            // The earlier content must still load, so a failed save may neither truncate nor
            // partly overwrite the existing file.
            Assert.True(UtilitySerializer.Load(sPath, null, out Doc loaded, out sMsg), sMsg);
            Assert.Equal("first", loaded.Text);
        }

        [Fact]
        public void LoadingAMissingFileFailsWithAMessage()
        {
            // A missing file gives false, a null document and a message containing "does not
            // exist".
            Assert.False(UtilitySerializer.Load(NewPath(".xml"), null, out Doc loaded, out string sMsg));
            Assert.Null(loaded);
            Assert.Contains("does not exist", sMsg);
        }

        [Fact]
        public void EncryptedFileLoadsOnlyWithItsPassword()
        {
            Doc doc = new Doc { Text = "readable words" };
            string sPath = NewPath(".xml");
            Assert.True(doc.Save(sPath, "s3cret", out string sMsg), sMsg);
            string sRaw = File.ReadAllText(sPath);
            // With a password, neither the XML declaration nor the text can be seen in the raw
            // file.
            Assert.DoesNotContain("<?xml", sRaw);
            Assert.DoesNotContain("readable words", sRaw);

            Assert.True(UtilitySerializer.Load(sPath, "s3cret", out Doc loaded, out sMsg), sMsg);
            Assert.Equal("readable words", loaded.Text);

            // A wrong password fails with a null document and this exact message rather than an
            // exception.
            Assert.False(UtilitySerializer.Load(sPath, "wrong", out loaded, out sMsg));
            Assert.Null(loaded);
            Assert.Equal("Error: UtilitySerializer: decryption failed.", sMsg);
        }

        [Fact]
        public void CompressedSaveAndLoadWithAndWithoutPassword()
        {
            Doc doc = new Doc { Text = "squeezed" };
            // Null path and password write the type name plus ".zxml" under DefaultPath,
            // compressed but not encrypted.
            Assert.True(UtilitySerializer.SaveCompressed(null, null, doc, out string sMsg), sMsg);
            string sPath = Path.Combine(UtilitySerializer.DefaultPath, "Doc.zxml");
            Assert.True(File.Exists(sPath));
            Assert.DoesNotContain("squeezed", File.ReadAllText(sPath));
            Assert.True(UtilitySerializer.LoadCompressed(null, null, out Doc loaded, out sMsg), sMsg);
            Assert.Equal("squeezed", loaded.Text);

            string sSecret = NewPath(".zxml");
            Assert.True(UtilitySerializer.SaveCompressed(sSecret, "pw", doc, out sMsg), sMsg);
            Assert.True(UtilitySerializer.LoadCompressed(sSecret, "pw", out loaded, out sMsg), sMsg);
            Assert.Equal("squeezed", loaded.Text);
            // A compressed file saved with a password does not load with another one.
            Assert.False(UtilitySerializer.LoadCompressed(sSecret, "nope", out loaded, out sMsg));
            Assert.StartsWith("Error: ", sMsg);
        }
    }
}
