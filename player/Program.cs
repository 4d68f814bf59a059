// The start: builds the scene, runs the frames in real time and reads one command a line from
// standard input. Usage: dotnet run --project player -- --server URL --data DIR [--platform pc|mobile|vr] [--device-id ID]
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Threading;

public static class Program
{
    public static int Main(string[] args)
    {
        var options = new SceneOptions();
        for (int i = 0; i + 1 < args.Length; i += 2)
        {
            switch (args[i])
            {
                case "--server": options.ServerUrl = args[i + 1]; break;
                case "--data": options.DataFolder = Path.GetFullPath(args[i + 1]); break;
                case "--platform": options.Platform = args[i + 1]; break;
                case "--device-id": options.DeviceId = args[i + 1]; break;
            }
        }
        if (options.DataFolder == null || !new[] { "pc", "mobile", "vr" }.Contains(options.Platform))
        {
            Console.Error.WriteLine("usage: --server URL --data DIR [--platform pc|mobile|vr] [--device-id ID]");
            return 2;
        }
        options.DeviceId ??= File.Exists("/etc/machine-id") ? File.ReadAllText("/etc/machine-id").Trim() : Environment.MachineName;
        Directory.CreateDirectory(options.DataFolder);

        var host = new Host(SceneBuilder.Build(options));
        host.Start();
        Console.WriteLine($"VBook reader {options.Version} ({options.Platform}) on {options.ServerUrl}. Commands: click, type, submit, toggle, slide, select, wait, show, offline, quit.");

        var lines = new BlockingCollection<string>();
        new Thread(() =>
        {
            string line;
            while ((line = Console.In.ReadLine()) != null) lines.Add(line);
            lines.CompleteAdding();
        }) { IsBackground = true }.Start();

        while (!host.Quitted)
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
