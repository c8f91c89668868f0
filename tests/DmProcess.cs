/*
 * Starts the dm executable from bin, two folders above the test base directory, inside a new
 * temporary folder, and drives it through stdin. Every output line goes both to a queue that
 * Expect consumes in order and to a transcript used in timeout messages. The constructor waits for
 * "dm listening" before returning, and Dispose kills dm and deletes the folder.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Text.RegularExpressions;

/// <summary>The Device Manager stand-in (bin/dm) run as the VDMs see it: a process named dm, driven through its stdin.</summary>
public class DmProcess : IDisposable
{
    public readonly string Folder = Path.Combine(Path.GetTempPath(), "dm-" + Guid.NewGuid().ToString("N"));
    readonly Process process;
    readonly BlockingCollection<string> lines = new BlockingCollection<string>();
    /// <summary>
    /// Keeps every line, including those that Expect skipped.
    /// </summary>
    readonly ConcurrentQueue<string> transcript = new ConcurrentQueue<string>();

    public DmProcess(string arguments = "")
    {
        Directory.CreateDirectory(Folder);
        var exe = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "bin", "dm"));
        process = Process.Start(new ProcessStartInfo(exe, arguments) { WorkingDirectory = Folder, UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true });
        // A null Data value marks the end of output and is dropped.
        process.OutputDataReceived += (s, e) => { if (e.Data != null) { lines.Add(e.Data); transcript.Enqueue(e.Data); } };
        process.BeginOutputReadLine();
        Expect("dm listening");
    }

    public void Send(string command) => process.StandardInput.WriteLine(command);

    /// <summary>The next output line that matches, skipping the others.</summary>
    public Match Expect(string pattern, int seconds = 20)
    {
        var until = DateTime.Now.AddSeconds(seconds);
        string line;
        // The wait is recomputed on each pass. With a 20 s budget and 5 s spent, it waits up to
        // 15000 ms; past the deadline it clamps to 0 and takes only lines already queued.
        while (lines.TryTake(out line, Math.Max(0, (int)(until - DateTime.Now).TotalMilliseconds)))
        {
            var m = Regex.Match(line, pattern);
            if (m.Success) return m;
        }
        throw new TimeoutException("dm printed no line matching " + pattern + "; it printed:\n" + string.Join("\n", transcript));
    }

    /// <summary>The ISO record dm saved from the sample of the next capture.</summary>
    public byte[] Sample() => File.ReadAllBytes(Path.Combine(Folder, Expect(@"saved (sample-\d+\.iso)").Groups[1].Value));

    public void Dispose()
    {
        // Kill throws if dm has already exited. Ignoring that lets the wait and the folder
        // deletion still run.
        try { process.Kill(); } catch (InvalidOperationException) { }
        process.WaitForExit();
        Directory.Delete(Folder, true);
    }
}
