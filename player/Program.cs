// The start: builds the scene, runs the frames in real time and reads one command a line from
// standard input. Usage: dotnet run --project player -- --server URL --data DIR [--platform pc|mobile|vr] [--device-id ID]
// [--test] [--editor]
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Threading;
using UnityEditor;
using UnityEngine;

public static class Program
{
    /// <summary>
    /// The editor's part: the project's Readme asset, found by the asset database as the editor finds it,
    /// and one domain load. Returns the window layout that load put in place, or null.
    /// </summary>
    public static string LoadEditor()
    {
        if (AssetDatabase.FindAssets("readme t:readme").Length == 0)
            AssetDatabase.CreateAsset(ScriptableObject.CreateInstance<Readme>(), "Assets/Readme.asset");
        return EditorApplication.LoadAssemblies(typeof(ReadmeEditor).Assembly);
    }

    public static int Main(string[] args)
    {
        var options = new SceneOptions();
        bool editor = false;
        for (int i = 0; i < args.Length; i++)
        {
            string value = i + 1 < args.Length ? args[i + 1] : null;
            switch (args[i])
            {
                case "--server": options.ServerUrl = value; i++; break;
                case "--data": options.DataFolder = value; i++; break;
                case "--platform": options.Platform = value; i++; break;
                case "--device-id": options.DeviceId = value; i++; break;
                case "--test": options.Test = true; break;
                case "--editor": editor = true; break;
            }
        }
        if (string.IsNullOrEmpty(options.DataFolder) || !new[] { "pc", "mobile", "vr" }.Contains(options.Platform))
        {
            Console.Error.WriteLine("usage: --server URL --data DIR [--platform pc|mobile|vr] [--device-id ID] [--test] [--editor]");
            return 2;
        }
        options.DataFolder = Path.GetFullPath(options.DataFolder);
        options.DeviceId ??= File.Exists("/etc/machine-id") ? File.ReadAllText("/etc/machine-id").Trim() : Environment.MachineName;
        Directory.CreateDirectory(options.DataFolder);

        // The editor opens the project, then enters play mode: two domain loads in one editor session.
        if (editor)
            foreach (var load in new[] { "project opened", "play mode entered" })
                Console.WriteLine($"Editor domain load ({load}): {LoadEditor() ?? "no window layout loaded"}");
        var host = new Host(SceneBuilder.Build(options));
        host.Start();
        Console.WriteLine($"VBook reader {options.Version} ({options.Platform}) on {options.ServerUrl}. Commands: click, type, submit, toggle, slide, select, wait, show, point, stick, offline, quit.");

        var lines = new BlockingCollection<string>();
        new Thread(() =>
        {
            string line;
            while ((line = Console.In.ReadLine()) != null) lines.Add(line);
            lines.CompleteAdding();
        }) { IsBackground = true }.Start();

        while (!host.HasQuit)
        {
            if (lines.TryTake(out var line))
            {
                var output = host.Execute(line);
                if (output != "") Console.WriteLine(output);
            }
            else if (lines.IsCompleted) host.Quit();
            host.Frame();
        }
        return 0;
    }
}
