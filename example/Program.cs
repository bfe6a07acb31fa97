/*
 * Writes one settings object three ways (plain XML at its default path, password-encrypted, and
 * compressed), loads each copy back and prints the fields read from it. Every library call reports
 * success as a bool and a message through an out parameter, and Check turns a failure into an
 * ApplicationException, so the run stops at the first failed step. ConfigurationPath is set before
 * any path is taken from the settings.
 */
using ZenraTra.Config;

// The application chooses where its settings live: <folder>/<application>/<version>/Settings.xml
XMLConfig.ConfigurationPath = Path.Combine(Path.GetTempPath(), "zenratra-example");

// ExampleSettings inherits Options from XMLConfig, so the key-value entry stored below is saved
// and loaded with the two properties.
var settings = new ExampleSettings { UserName = "ada", WindowWidth = 800 };
settings.Options.Save("theme", "dark");
string sPlain = settings.DefaultDocumentFileNamePath();
// The encrypted and compressed copies sit beside the plain file, with only the extension changed.
string sEncrypted = Path.ChangeExtension(sPlain, ".secret");
string sCompressed = Path.ChangeExtension(sPlain, ".zxml");

Check(settings.Save(out string sMsg), sMsg);
// Load without a path reads the default location that Save without a path wrote to.
Check(UtilitySerializer.Load(out ExampleSettings loaded, out sMsg), sMsg);
Show("plain", sPlain, loaded);

Check(settings.Save(sEncrypted, "pass word", out sMsg), sMsg);
Check(UtilitySerializer.Load(sEncrypted, "pass word", out loaded, out sMsg), sMsg);
Show("encrypted", sEncrypted, loaded);

// A null password gives compression without encryption.
Check(UtilitySerializer.SaveCompressed(sCompressed, null, settings, out sMsg), sMsg);
Check(UtilitySerializer.LoadCompressed(sCompressed, null, out loaded, out sMsg), sMsg);
Show("compressed", sCompressed, loaded);

static void Check(bool bOk, string sMsg)
{
    if (!bOk)
        throw new ApplicationException(sMsg);
}

static void Show(string sKind, string sPath, ExampleSettings loaded)
{
    Console.WriteLine($"{sKind,-10} {sPath}: UserName={loaded.UserName} WindowWidth={loaded.WindowWidth} theme={loaded.Options.Get("theme")}");
}

public class ExampleSettings : XMLConfig
{
    public string UserName { get; set; }
    public int WindowWidth { get; set; }
}
