using System.Diagnostics;

// The host runs in real time: one run at a time keeps its frames on time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Zion.Tests;

/// <summary>Runs the host program (the app on the stand-ins) with a script on its standard input.</summary>
public static class HostRun
{
    public static string Run(string script, params string[] args)
    {
        var dir = AppContext.BaseDirectory;
        var psi = new ProcessStartInfo("dotnet")
        {
            RedirectStandardInput = true,
            RedirectStandardOutput = true,
            RedirectStandardError = true,
            UseShellExecute = false,
            WorkingDirectory = dir,
        };
        psi.ArgumentList.Add(Path.Combine(dir, "ZionHost.dll"));
        foreach (var a in args) psi.ArgumentList.Add(a);
        using var p = Process.Start(psi)!;
        var output = new System.Text.StringBuilder();
        p.OutputDataReceived += (_, e) => { if (e.Data != null) lock (output) output.AppendLine(e.Data); };
        p.ErrorDataReceived += (_, e) => { if (e.Data != null) lock (output) output.AppendLine(e.Data); };
        p.BeginOutputReadLine();
        p.BeginErrorReadLine();
        p.StandardInput.Write(script.Replace("\r", "") + "\nquit\n");
        p.StandardInput.Flush();
        if (!p.WaitForExit(180_000)) p.Kill(true);
        p.WaitForExit();
        lock (output) return output.ToString();
    }

    /// <summary>Clears the engine stand-in for an in-process test, and the destroyed flag that a
    /// singleton torn down by an earlier clear leaves set for the rest of the process.</summary>
    public static void ResetEngine()
    {
        UnityEngine.EngineHost.Reset();
        foreach (var t in typeof(Elbevan.Zion.ZionSingleton<>).Assembly.GetTypes())
            if (t.BaseType is { IsGenericType: true } b && b.GetGenericTypeDefinition() == typeof(Elbevan.Zion.ZionSingleton<>))
                b.GetField("_IsDestroying", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, false);
    }

    /// <summary>Runs the host on a temporary copy of the server folder in which one file (a path
    /// inside it) is changed by the given edit.</summary>
    public static string RunOnServerCopy(string file, Func<string, string> edit, string script, params string[] args)
    {
        string from = Path.Combine(AppContext.BaseDirectory, "server"), server = Directory.CreateTempSubdirectory("zion-server").FullName;
        try
        {
            foreach (var f in Directory.GetFiles(from, "*", SearchOption.AllDirectories))
            {
                var to = Path.Combine(server, Path.GetRelativePath(from, f));
                Directory.CreateDirectory(Path.GetDirectoryName(to));
                File.Copy(f, to);
            }
            var changed = Path.Combine(server, file);
            File.WriteAllText(changed, edit(File.ReadAllText(changed)));
            return Run(script, args.Concat(new[] { "--server", server }).ToArray());
        }
        finally { Directory.Delete(server, true); }
    }

    /// <summary>The lines printed by the last "show" command before the given marker (or at the end).</summary>
    public static string LastScreen(string output)
    {
        int i = output.LastIndexOf("== screen", StringComparison.Ordinal);
        return i < 0 ? "" : output.Substring(i);
    }
}
