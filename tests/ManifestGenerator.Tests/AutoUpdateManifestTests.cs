/*
 * Runs the AutoUpdateManifestGenerator program through ProgramRunner in a fresh temporary folder,
 * then checks its exit code, its console text and the manifest JSON it writes. The cases cover a
 * folder given by option, with output in that folder or at a chosen path, a folder typed on
 * standard input, and a folder that does not exist.
 */
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using Xunit;

namespace ManifestGenerator.Tests;

/// <summary>AutoUpdateManifestGenerator: the auto-update manifest generator.</summary>
public class AutoUpdateManifestTests : ProgramRunner
{
    [Fact]
    public void WritesManifestIntoSourceFolder()
    {
        // Only big.pak (2000 bytes) and readme.txt (10 bytes) should count, for 2010 bytes in all;
        // Thumbs.db, desktop.ini and anything under .git are expected to be skipped.
        WriteFile("game/data/big.pak", new string('x', 2000));
        WriteFile("game/readme.txt", "0123456789");
        WriteFile("game/data/Thumbs.db", "skip");
        WriteFile("game/desktop.ini", "skip");
        WriteFile("game/.git/HEAD", "skip");

        // With no --output the manifest should land in the source folder as game/manifest.json;
        // null input sends nothing on standard input.
        var (code, output) = Run("AutoUpdateManifestGenerator", null, "--source", "game", "--version", "7");

        Assert.Equal(0, code);
        Assert.Contains("[2/2] ", output);
        Assert.Contains("Total de arquivos : 2", output);
        // 2010 / 1024 = 1.9628…, which shows as 1.96 KB at two decimals.
        Assert.Contains("Tamanho total     : 1.96 KB", output);
        var manifest = JsonDocument.Parse(File.ReadAllText(Path.Combine(Dir, "game/manifest.json"))).RootElement;
        Assert.Equal("7", manifest.GetProperty("version").GetString());
        Assert.Equal(2, manifest.GetProperty("totalFiles").GetInt32());
        Assert.Equal(2010, manifest.GetProperty("totalSize").GetInt64());
        // Entry paths are relative to the source folder and use forward slashes, so there is no
        // leading "game/".
        var big = Assert.Single(manifest.GetProperty("files").EnumerateArray(),
            f => f.GetProperty("path").GetString() == "data/big.pak");
        Assert.Equal(2000, big.GetProperty("size").GetInt64());
        // The expected hash is the lowercase hex MD5 of the same UTF-8 bytes that WriteFile put in
        // the file.
        Assert.Equal(Convert.ToHexStringLower(MD5.HashData(Encoding.UTF8.GetBytes(new string('x', 2000)))),
            big.GetProperty("md5").GetString());

        // Later runs leave the first run's manifest.json and their own earlier output out.
        Run("AutoUpdateManifestGenerator", null, "--source", "game", "--output", "game/update.json");
        // The second run finds the update.json written by the first, so a count of 2 shows that
        // neither that file nor manifest.json was listed.
        Run("AutoUpdateManifestGenerator", null, "--source", "game", "--output", "game/update.json");
        var again = JsonDocument.Parse(File.ReadAllText(Path.Combine(Dir, "game/update.json"))).RootElement;
        Assert.Equal(2, again.GetProperty("totalFiles").GetInt32());
    }

    [Fact]
    public void AsksForFolderOnStandardInput()
    {
        WriteFile("patch/file.bin", "abc");

        // The folder name arrives quoted on standard input, and the run still finds file.bin, so
        // the quotes must not end up in the path.
        var (code, output) = Run("AutoUpdateManifestGenerator", "\"patch\"\n", "--output", "out.json");

        Assert.Equal(0, code);
        Assert.Contains("Pasta com os arquivos do jogo/patch: ", output);
        // When --output is given, nothing is written inside the source folder.
        Assert.False(File.Exists(Path.Combine(Dir, "patch/manifest.json")));
        var manifest = JsonDocument.Parse(File.ReadAllText(Path.Combine(Dir, "out.json"))).RootElement;
        // Without --version the version must be exactly fourteen digits.
        Assert.Matches(@"^\d{14}$", manifest.GetProperty("version").GetString());
        Assert.Equal("file.bin", manifest.GetProperty("files")[0].GetProperty("path").GetString());
    }

    [Fact]
    public void ReportsMissingFolder()
    {
        var (code, output) = Run("AutoUpdateManifestGenerator", null, "--source", "missing");
        Assert.Equal(1, code);
        Assert.Contains("[ERRO] Pasta não encontrada: missing", output);

        (code, output) = Run("AutoUpdateManifestGenerator", "\n");
        Assert.Equal(1, code);
        Assert.Contains("[ERRO] Pasta não encontrada: ", output);
    }
}
