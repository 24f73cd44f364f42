/*
 * Runs the ManifestGenerator program in a temporary folder and checks its summary line and the
 * JSON it writes. One test covers prefixes, exclusions, ordering, sizes, hashes and the defaults.
 * The other covers the two error exits.
 */
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using Xunit;

namespace ManifestGenerator.Tests;

/// <summary>ManifestGenerator: the folder manifest tool.</summary>
public class FolderManifestTests : ProgramRunner
{
    [Fact]
    public void WritesSortedPrefixedManifestWithoutExcludedNames()
    {
        // Kept files hold 5 + 1 + 3 + 2 = 11 bytes. The next three files are meant to be excluded.
        WriteFile("tree/Beta.txt", "hello");
        WriteFile("tree/alpha.txt", "a");
        WriteFile("tree/sub/Gamma.bin", "ggg");
        WriteFile("tree/sub/delta.bin", "dd");
        WriteFile("tree/a.txt", "excluded");
        // "a.txt" must also exclude A.TXT one level down, so names match regardless of case and at
        // any depth.
        WriteFile("tree/sub/A.TXT", "excluded");
        WriteFile("tree/sub/b.txt", "excluded");

        // --exclude takes both following values, so a.txt and b.txt are both excluded.
        var (code, output) = Run("ManifestGenerator", null, "--root", "tree", "--output", "out.json",
            "--path-prefix", "files", "--version", "1.2.3", "--exclude", "a.txt", "b.txt");

        Assert.Equal(0, code);
        Assert.Contains("Generated manifest with 4 files (11 bytes) -> out.json", output);
        var json = File.ReadAllText(Path.Combine(Dir, "out.json"));
        // The version must sit on its own line with two-space indentation, which ties the test to
        // indented output.
        Assert.Contains("\n  \"version\": \"1.2.3\"", json);
        var manifest = JsonDocument.Parse(json).RootElement;
        Assert.Equal(4, manifest.GetProperty("totalFiles").GetInt32());
        Assert.Equal(11, manifest.GetProperty("totalSize").GetInt64());
        var files = manifest.GetProperty("files").EnumerateArray().ToList();
        // alpha comes before Beta and delta before Gamma, so the sort ignores case; an ordinal
        // sort would put "Beta" first, because 'B' (66) is below 'a' (97). The prefix joins the
        // path with a slash.
        Assert.Equal(["files/alpha.txt", "files/Beta.txt", "files/sub/delta.bin", "files/sub/Gamma.bin"],
            files.Select(f => f.GetProperty("path").GetString()));
        // After sorting, index 3 is sub/Gamma.bin, whose content "ggg" is 3 bytes.
        Assert.Equal(3, files[3].GetProperty("size").GetInt64());
        Assert.Equal(Convert.ToHexStringLower(MD5.HashData(Encoding.UTF8.GetBytes("ggg"))),
            files[3].GetProperty("md5").GetString());

        // Without options it scans the working folder and writes manifest.json there; a second
        // run leaves the first run's manifest.json out.
        Run("ManifestGenerator", null);
        Assert.Equal(0, Run("ManifestGenerator", null).Code);
        var defaults = JsonDocument.Parse(File.ReadAllText(Path.Combine(Dir, "manifest.json"))).RootElement;
        Assert.Equal("0.0.0", defaults.GetProperty("version").GetString());
        // With no --exclude, A.TXT is listed, and paths are relative to the working folder with no
        // prefix.
        Assert.Contains(defaults.GetProperty("files").EnumerateArray(),
            f => f.GetProperty("path").GetString() == "tree/sub/A.TXT");
        Assert.DoesNotContain(defaults.GetProperty("files").EnumerateArray(),
            f => f.GetProperty("path").GetString() == "manifest.json");
    }

    [Fact]
    public void RejectsUnknownArgumentAndMissingRoot()
    {
        // Any argument the program does not recognize ends the run with exit code 1.
        var (code, output) = Run("ManifestGenerator", null, "--verbose");
        Assert.Equal(1, code);
        Assert.Contains("Unknown argument: --verbose", output);

        (code, output) = Run("ManifestGenerator", null, "--root", "missing");
        Assert.Equal(1, code);
        Assert.Contains("Root directory not found: missing", output);
    }
}
