using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;

public class ProgramTests {
    // The tests run in their output folder, so that the lowered relative path still names two.pdf.
    static readonly string Folder = AppContext.BaseDirectory;
    /// <summary>
    /// From tests/bin/Debug/&lt;framework&gt;/, four levels up is the parent of tests, and the
    /// configuration name is reused, as in src/bin/Debug/net48/Send2Print.exe.
    /// </summary>
    static readonly string Exe = Path.GetFullPath(Path.Combine(Folder, "../../../../src/bin",
        Path.GetFileName(Path.GetDirectoryName(Folder.TrimEnd('/'))), "net48/Send2Print.exe"));
    const string PrinterFile = "/var/tmp/send2print/job.ps";

    static (int Code, string Output) Run(params string[] args) => Start("mono", args.Prepend(Exe));

    static (int Code, string Output) Start(string command, params IEnumerable<string> args) {
        var start = new ProcessStartInfo(command, args) { WorkingDirectory = Folder, RedirectStandardOutput = true };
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
    [InlineData(8, "-414875977=two.pdf", "-duplex")]
    [InlineData(9, "-414875977=two.pdf", "-color=red")]
    [InlineData(10, "-414875977=two.pdf", "-printer=nosuch")]
    [InlineData(10, "-414875977=notapdf.pdf")]
    public void ErrorsExitWithTheirCodeAndSayWhyWhenVerbose(int expected, params string[] args) {
        // Written before every case, so that the case naming notapdf.pdf finds it.
        File.WriteAllText(Path.Combine(Folder, "notapdf.pdf"), "not a PDF");
        var (code, output) = Run(args.Append("-verbose").ToArray());
        Assert.Equal(expected, code);
        // Verbose mode must print a reason, though its text is not checked.
        Assert.NotEqual("", output.Trim());
    }

    [Theory]
    [InlineData(2, false, "-duplex=-414877092")]
    [InlineData(4, true, "-printer=send2print", "-copies=2", "-duplex=-414876758", "-color=bw")]
    public void PrintsEveryPageWithTheJobSettings(int pages, bool duplex, params string[] args) {
        // Deleted first, so that a file left by an earlier run cannot end the wait below.
        File.Delete(PrinterFile);
        // A finished print exits with 1, not 0.
        Assert.Equal(1, Run(args.Prepend("-414875977=two.pdf").ToArray()).Code);
        // The job leaves the queue a moment after the program exits.
        for (var i = 0; i < 100 && (Start("lpstat", "-o", "send2print").Output != "" || !File.Exists(PrinterFile)); i++) {
            // The wait is at most 100 × 200 ms, which is 20 seconds; if no file has arrived by
            // then, the read below throws.
            Thread.Sleep(200);
        }
        var job = File.ReadAllLines(PrinterFile);
        // With copies=2, the two-page file gives four %%Page: lines.
        Assert.Equal(pages, job.Count(line => line.StartsWith("%%Page:")));
        Assert.Equal(duplex, job.Contains("<</Duplex true/Tumble false>>setpagedevice"));
    }
}
