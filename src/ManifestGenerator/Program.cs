/*
 * Scans every file under a root directory and writes a JSON manifest listing each file's relative
 * path, byte size and MD5 hex digest, plus version, UTC generation time and totals. Main parses
 * flags, checks the root exists, sorts the files case-insensitively, then hashes each kept file
 * through ComputeMd5 before serializing with the shared options. It returns 0 on success, or 1 for
 * an unknown flag or a missing root.
 */
using System.Security.Cryptography;
using System.Text.Json;

namespace ManifestGenerator;

internal class Program
{
    static int Main(string[] args)
    {
        var root = ".";
        var output = "manifest.json";
        var prefix = "";
        var version = "0.0.0";
        var excludes = new List<string>();

        for (var i = 0; i < args.Length; i++)
        {
            switch (args[i])
            {
                case "--root":
                    // Each value flag reads the following argument by advancing i, so the loop
                    // carries on after that value.
                    root = args[++i]; break;
                case "--output":
                    output = args[++i]; break;
                case "--path-prefix":
                    prefix = args[++i]; break;
                case "--version":
                    version = args[++i]; break;
                case "--exclude":
                    // Takes every following argument up to the next one starting with "--", so
                    // "--exclude a.txt b.log --version 1" adds two names.
                    while (i + 1 < args.Length && !args[i + 1].StartsWith("--"))
                        excludes.Add(args[++i]);
                    break;
                default:
                    Console.Error.WriteLine($"Unknown argument: {args[i]}");
                    return 1;
            }
        }

        var rootDir = new DirectoryInfo(root);
        if (!rootDir.Exists)
        {
            Console.Error.WriteLine($"Root directory not found: {root}");
            return 1;
        }

        // Sorting gives the manifest a fixed order whatever order the file system returns.
        var filePaths = Directory.EnumerateFiles(rootDir.FullName, "*", SearchOption.AllDirectories)
            .OrderBy(p => p, StringComparer.OrdinalIgnoreCase)
            .ToList();

        var files = new List<ManifestFileEntry>();
        var totalSize = 0L;
        // Made absolute so it can be compared with the full paths from enumeration, even when
        // --output was given as a relative path.
        var outputPath = Path.GetFullPath(output);

        foreach (var filePath in filePaths)
        {
            var fi = new FileInfo(filePath);
            // Excludes match the bare file name only, ignoring case, so an excluded name is
            // skipped in every subfolder. The output file itself is skipped too, so an earlier
            // manifest in the scanned tree is not listed with the size and hash it is about to lose.
            if (excludes.Any(e => string.Equals(fi.Name, e, StringComparison.OrdinalIgnoreCase))
                || string.Equals(filePath, outputPath, StringComparison.OrdinalIgnoreCase))
                continue;

            // For example, root C:\app and file C:\app\bin\x.dll give "bin/x.dll", or
            // "pkg/bin/x.dll" with prefix "pkg".
            var relative = Path.GetRelativePath(rootDir.FullName, filePath).Replace('\\', '/');
            var manifestPath = string.IsNullOrEmpty(prefix) ? relative : $"{prefix}/{relative}";
            var md5 = ComputeMd5(filePath);

            files.Add(new ManifestFileEntry
            {
                Path = manifestPath,
                Size = fi.Length,
                Md5 = md5,
            });
            totalSize += fi.Length;
        }

        var manifest = new Manifest
        {
            Version = version,
            GeneratedAt = DateTime.UtcNow.ToString("o"),
            TotalFiles = files.Count,
            TotalSize = totalSize,
            Files = files,
        };

        var json = JsonSerializer.Serialize(manifest, s_jsonOpts);
        File.WriteAllText(output, json);

        Console.WriteLine($"Generated manifest with {files.Count} files ({totalSize} bytes) -> {output}");
        return 0;
    }

    static string ComputeMd5(string filePath)
    {
        using var stream = File.OpenRead(filePath);
        using var md5 = MD5.Create();
        var hash = md5.ComputeHash(stream);
        // A 16-byte MD5 hash becomes 32 lowercase hex characters.
        return Convert.ToHexStringLower(hash);
    }

    private static readonly JsonSerializerOptions s_jsonOpts = new()
    {
        WriteIndented = true,
        Encoder = System.Text.Encodings.Web.JavaScriptEncoder.UnsafeRelaxedJsonEscaping,
    };
}
