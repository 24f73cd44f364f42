/*
 * Runs the ManifestBuilder program on this project's own built DLL and parses the XML application
 * manifest it writes. The checks cover the identity version and name and the requested execution
 * level, plus failure on a wrong argument count or a missing input file.
 */
using System.Text;
using System.Xml.Linq;
using Xunit;

namespace ManifestGenerator.Tests;

/// <summary>ManifestBuilder: the Win32 application manifest command.</summary>
public class ManifestBuilderTests : ProgramRunner
{
    /// <summary>
    /// The namespace of the manifest root, under which assemblyIdentity is looked up.
    /// </summary>
    private static readonly XNamespace Asm = "urn:schemas-microsoft-com:asm.v1";

    [Fact]
    public void WritesApplicationManifestForExecutable()
    {
        // One of this project's own builds, which carries the SDK's default file version.
        var exe = Path.Combine(AppContext.BaseDirectory, "ManifestGenerator.dll");

        // Takes three positional arguments: the executable path, the output file and the execution
        // level.
        var (code, _) = Run("ManifestBuilder", null, exe, "app.manifest", "asInvoker");

        Assert.Equal(0, code);
        // The throwing UTF8Encoding makes the read fail on invalid bytes, so the file must be
        // valid UTF-8.
        var document = XDocument.Parse(File.ReadAllText(Path.Combine(Dir, "app.manifest"), new UTF8Encoding(false, true)));
        var identity = document.Root!.Element(Asm + "assemblyIdentity")!;
        Assert.Equal("1.0.0.0", identity.Attribute("version")!.Value);
        // The name is the file name alone, with no directory part.
        Assert.Equal("ManifestGenerator.dll", identity.Attribute("name")!.Value);
        // requestedExecutionLevel lives in the asm.v3 namespace, and exactly one must exist.
        var level = document.Descendants(XName.Get("requestedExecutionLevel", "urn:schemas-microsoft-com:asm.v3")).Single();
        Assert.Equal("asInvoker", level.Attribute("level")!.Value);
    }

    [Fact]
    public void FailsOnWrongArgumentCountOrMissingExecutable()
    {
        var exe = Path.Combine(AppContext.BaseDirectory, "ManifestGenerator.dll");
        // With only two arguments it exits with 1 and writes no manifest.
        Assert.Equal(1, Run("ManifestBuilder", null, exe, "app.manifest").Code);
        Assert.False(File.Exists(Path.Combine(Dir, "app.manifest")));

        var (code, output) = Run("ManifestBuilder", null, "missing.exe", "app.manifest", "asInvoker");
        Assert.Equal(1, code);
        Assert.Contains("ERROR:", output);
        // The error output must include the exception type name.
        Assert.Contains("FileNotFoundException", output);
    }
}
