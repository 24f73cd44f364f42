/*
 * Describes the JSON written as a manifest: a version, a generation time, a file count, a byte
 * total and a list of entries, each with a path, a size and an MD5 string, under the attribute
 * names.
 */
using System.Text.Json.Serialization;

namespace ManifestGenerator;

public class ManifestFileEntry
{
    [JsonPropertyName("path")]
    public required string Path { get; set; }

    [JsonPropertyName("size")]
    public required long Size { get; set; }

    [JsonPropertyName("md5")]
    public required string Md5 { get; set; }
}

public class Manifest
{
    [JsonPropertyName("version")]
    public required string Version { get; set; }

    [JsonPropertyName("generatedAt")]
    public required string GeneratedAt { get; set; }

    /// <summary>
    /// Not required, so it stays zero unless set; nothing here ties it to Files.Count.
    /// </summary>
    [JsonPropertyName("totalFiles")]
    public int TotalFiles { get; set; }

    [JsonPropertyName("totalSize")]
    public long TotalSize { get; set; }

    [JsonPropertyName("files")]
    public List<ManifestFileEntry> Files { get; set; } = [];
}
