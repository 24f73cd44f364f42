using System.Security.Cryptography;
using System.Text.Json;

namespace ManifestGenerator;

/// <summary>
/// Ferramenta de linha de comando que gera o manifesto usado pelo Auto-Update.
/// 
/// Uso (interativo):
///   dotnet run
/// 
/// Uso (com parâmetros):
///   dotnet run -- --source "C:\Caminho\Dados" --output "C:\Caminho\manifest.json"
/// 
/// O manifesto calcula o MD5 de cada arquivo. O cliente compara o MD5 local
/// com o do servidor para baixar apenas arquivos novos ou alterados.
/// </summary>
internal class Program
{
    // Arquivos e pastas que NÃO devem entrar no manifesto
    private static readonly string[] ExcludedNames =
    [
        "manifest.json",
        ".git",
        "Thumbs.db",
        "desktop.ini"
    ];

    private static int Main(string[] args)
    {
        Console.OutputEncoding = System.Text.Encoding.UTF8;
        Console.WriteLine("=== Gerador de Manifesto (Auto-Update) ===\n");

        string? sourceDir = GetArg(args, "--source") ?? AskFolder("Pasta com os arquivos do jogo/patch");
        // Default output goes inside the scanned folder; ExcludedNames keeps "manifest.json" out
        // of a later run's entries, and the output file is left out under any name.
        string? outputFile = GetArg(args, "--output") ?? Path.Combine(sourceDir!, "manifest.json");
        string? version = GetArg(args, "--version");

        // AskFolder returns an empty string on end of input, which also fails here.
        if (!Directory.Exists(sourceDir))
        {
            Console.WriteLine($"[ERRO] Pasta não encontrada: {sourceDir}");
            return 1;
        }

        // Default version is UTC to the second, e.g. 20250101120000, so later runs sort higher as
        // text.
        version ??= DateTime.UtcNow.ToString("yyyyMMddHHmmss");

        Console.WriteLine($"Pasta de origem : {sourceDir}");
        Console.WriteLine($"Arquivo de saída: {outputFile}");
        Console.WriteLine($"Versão          : {version}\n");

        var files = Directory
            .EnumerateFiles(sourceDir, "*", SearchOption.AllDirectories)
            // Every part of the relative path is compared, so a file inside an excluded folder such
            // as ".git" is left out too.
            .Where(f => !Path.GetRelativePath(sourceDir, f).Split(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar)
                .Any(name => ExcludedNames.Contains(name, StringComparer.OrdinalIgnoreCase)))
            .Where(f => !string.Equals(Path.GetFullPath(f), Path.GetFullPath(outputFile), StringComparison.OrdinalIgnoreCase))
            .ToList();

        Console.WriteLine($"Encontrados {files.Count} arquivo(s). Calculando hashes...\n");

        var manifest = new Manifest
        {
            Version = version,
            GeneratedAt = DateTime.UtcNow.ToString("o")
        };

        int i = 0;
        foreach (var file in files)
        {
            i++;
            // Manifest paths always use forward slashes, so a manifest built on Windows matches on
            // any client; the path is relative to sourceDir.
            string relative = Path.GetRelativePath(sourceDir, file).Replace('\\', '/');
            long size = new FileInfo(file).Length;
            string md5 = ComputeMd5(file);

            manifest.Files.Add(new ManifestFileEntry
            {
                Path = relative,
                Size = size,
                Md5 = md5
            });

            manifest.TotalSize += size;
            // "\r" rewrites one console line; the path is padded then cut to exactly 60 characters
            // so a shorter name clears the longer one before it.
            Console.Write($"\r[{i}/{files.Count}] {relative.PadRight(60).Substring(0, 60)}");
        }

        manifest.TotalFiles = manifest.Files.Count;

        var options = new JsonSerializerOptions { WriteIndented = true };
        string json = JsonSerializer.Serialize(manifest, options);
        File.WriteAllText(outputFile, json);

        Console.WriteLine($"\n\n=== Concluído ===");
        Console.WriteLine($"Total de arquivos : {manifest.TotalFiles}");
        Console.WriteLine($"Tamanho total     : {FormatBytes(manifest.TotalSize)}");
        Console.WriteLine($"Manifesto salvo em: {outputFile}");

        return 0;
    }

    /// <summary>Calcula MD5 de um arquivo (streaming, não carrega na memória).</summary>
    private static string ComputeMd5(string filePath)
    {
        using var md5 = MD5.Create();
        using var stream = File.OpenRead(filePath);
        byte[] hash = md5.ComputeHash(stream);
        // Lowercase hex, 32 characters, for the client's MD5 comparison.
        return Convert.ToHexString(hash).ToLowerInvariant();
    }

    private static string? GetArg(string[] args, string name)
    {
        // Stops one short of the end so args[i + 1] exists; a flag given last with no value reads
        // as absent.
        for (int i = 0; i < args.Length - 1; i++)
        {
            if (string.Equals(args[i], name, StringComparison.OrdinalIgnoreCase))
                return args[i + 1];
        }
        return null;
    }

    private static string AskFolder(string prompt)
    {
        Console.Write($"{prompt}: ");
        return Console.ReadLine()?.Trim().Trim('"') ?? string.Empty;
    }

    private static string FormatBytes(long bytes)
    {
        string[] units = ["B", "KB", "MB", "GB"];
        double v = bytes;
        int u = 0;
        // Stops at GB: 5 TB prints as "5120 GB". Example: 1536 bytes gives "1.5 KB".
        while (v >= 1024 && u < units.Length - 1)
        {
            u++;
            v /= 1024;
        }
        return $"{v:0.##} {units[u]}";
    }
}
