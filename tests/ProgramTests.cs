using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Xunit;

public class ProgramTests {
    // The tests run in their output folder, so that the lowered relative path still names two.pdf.
    static readonly string Folder = AppContext.BaseDirectory;
    static readonly string Exe = Path.GetFullPath(Path.Combine(Folder, "../../../../src/bin",
        Path.GetFileName(Path.GetDirectoryName(Folder.TrimEnd('/'))), "net48/Send2Print.exe"));

    static (int Code, string Output) Run(params string[] args) {
        var start = new ProcessStartInfo("mono") { WorkingDirectory = Folder, RedirectStandardOutput = true };
        start.ArgumentList.Add(Exe);
        foreach (var arg in args) start.ArgumentList.Add(arg);
        using var process = Process.Start(start)!;
        var output = process.StandardOutput.ReadToEnd();
        process.WaitForExit();
        return (process.ExitCode, output);
    }

    [Theory]
    [InlineData]
    [InlineData("-414875977=two.pdf", "-help")]
    public void UsageExitsZeroWithTheUsageLines(params string[] args) {
        var (code, output) = Run(args);
        Assert.Equal(0, code);
        Assert.StartsWith("-414875952", output);
        Assert.Contains("-414876345", output);
    }

    [Theory]
    [InlineData(2)]
    [InlineData(3, "-414875977")]
    [InlineData(3, "-414875977=nosuch.pdf")]
    [InlineData(4, "-414875977=two.pdf", "-printer")]
    [InlineData(6, "-414875977=two.pdf", "-414876010=127.0.0.1")]
    [InlineData(7, "-414875977=two.pdf", "-copies=two")]
    [InlineData(8, "-414875977=two.pdf", "-duplex=both")]
    [InlineData(9, "-414875977=two.pdf", "-color=red")]
    public void ErrorsExitWithTheirCodeAndSayWhyWhenVerbose(int expected, params string[] args) {
        var (code, output) = Run(args.Append("-verbose").ToArray());
        Assert.Equal(expected, code);
        Assert.NotEqual("", output.Trim());
    }
}
