/*
 * Base for the program tests. Each test gets its own temporary folder, runs a built DLL through
 * the dotnet host with that folder as working directory, and gets back the exit code with the
 * combined output. Dispose deletes the folder.
 */
using System.Diagnostics;
using System.Text;

namespace ManifestGenerator.Tests;

/// <summary>Starts a built program (copied beside the tests) in a temporary folder of its own.</summary>
public abstract class ProgramRunner : IDisposable
{
    /// <summary>
    /// xUnit makes a new instance for each test, so every test method starts in an empty folder.
    /// </summary>
    protected readonly string Dir = Directory.CreateTempSubdirectory("manifest-tests-").FullName;

    protected (int Code, string Output) Run(string program, string? input, params string[] args)
    {
        // Relative paths in the arguments resolve against Dir, because it is the working
        // directory.
        var start = new ProcessStartInfo("dotnet")
        {
            WorkingDirectory = Dir,
            RedirectStandardInput = true,
            RedirectStandardOutput = true,
            RedirectStandardError = true,
            StandardOutputEncoding = Encoding.UTF8,
        };
        start.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, program + ".dll"));
        foreach (var arg in args)
            start.ArgumentList.Add(arg);
        using var process = Process.Start(start)!;
        // A null input writes nothing. Closing the stream gives the program end of input, so a
        // prompt that reads a line returns instead of waiting.
        process.StandardInput.Write(input);
        process.StandardInput.Close();
        // Standard error is drained asynchronously while standard output is read, so neither pipe
        // can fill up and stall the child process.
        var error = process.StandardError.ReadToEndAsync();
        var output = process.StandardOutput.ReadToEnd();
        process.WaitForExit();
        // Standard error is appended after standard output, so tests can search both streams in
        // one string.
        return (process.ExitCode, output + error.Result);
    }

    protected void WriteFile(string relative, string content)
    {
        var path = Path.Combine(Dir, relative);
        // Creates any missing parent folders, such as game/.git, before writing.
        Directory.CreateDirectory(Path.GetDirectoryName(path)!);
        File.WriteAllText(path, content);
    }

    public void Dispose() => Directory.Delete(Dir, true);
}
