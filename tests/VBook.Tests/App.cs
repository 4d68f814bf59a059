// Test helpers: one book service stand-in for all tests (on a copy of the sample library), and a
// fresh start of the player's scene for each test, driven with the player's own commands.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Microsoft.AspNetCore.Builder;
using TMPro;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public sealed class Service : IDisposable
{
    readonly WebApplication app;
    public readonly string Library = Directory.CreateTempSubdirectory("library").FullName;
    public readonly string Url;

    public Service()
    {
        // Tests block a pool thread while they run frames; the file reads the scripts await need others.
        ThreadPool.SetMinThreads(8, 8);
        foreach (var file in Directory.GetFiles(Path.Combine(AppContext.BaseDirectory, "library"))) File.Copy(file, Path.Combine(Library, Path.GetFileName(file)));
        app = BookService.Create(new[] { "--urls", "http://127.0.0.1:0", "--library", Library });
        app.StartAsync().Wait();
        Url = app.Urls.First();
    }

    /// <summary>Changes a library file for one test; the returned object puts it back.</summary>
    public IDisposable Edit(string file, Func<string, string> change)
    {
        var path = Path.Combine(Library, file);
        var original = File.ReadAllBytes(path);
        if (file.EndsWith(".json")) File.WriteAllText(path, change(File.ReadAllText(path)));
        else File.WriteAllBytes(path, original.Concat(new byte[] { 1, 2, 3 }).ToArray());
        return new Restore(() => File.WriteAllBytes(path, original));
    }

    sealed class Restore : IDisposable
    {
        readonly Action action;
        public Restore(Action action) { this.action = action; }
        public void Dispose() => action();
    }

    public void Dispose() => app.StopAsync().Wait();
}

[CollectionDefinition("app")]
public class AppCollection : ICollectionFixture<Service> { }

/// <summary>One start of the reader: a scene built by the player's builder, run by the player's host.</summary>
public sealed class App : IDisposable
{
    public readonly Host Host;
    public readonly VBookScene Scene;
    public readonly string Data;

    public App(Service service, string platform = "pc", string deviceId = "device-A", string data = null, bool offline = false, bool test = false)
    {
        ResetStatics();
        Data = data ?? Directory.CreateTempSubdirectory("vbook").FullName;
        Scene = SceneBuilder.Build(new SceneOptions { ServerUrl = service.Url, DataFolder = Data, Platform = platform, DeviceId = deviceId, Test = test });
        Host = new Host(Scene, 1);
        Application.offline = offline;
        Host.Start();
        Until(() => PlayerPrefs.HasKey(Scene.Api.APPVERSIONCODEkey));
        Host.Run(0.1);
    }

    public string Persistent => Application.persistentDataPath;

    /// <summary>The book files kept in the data folder (their names are masked).</summary>
    public string[] BookFiles => Directory.GetFiles(Persistent).Where(f => !f.EndsWith(".dot") && !f.EndsWith(".json")).ToArray();

    /// <summary>Runs a player command; a command the UI refuses fails the test.</summary>
    public string Do(string command)
    {
        var output = Host.Execute(command);
        Assert.False(output.StartsWith("no ") || output.Contains("not interactable") || output.StartsWith("unknown"), output);
        Host.Frame();
        return output;
    }

    public void Until(Func<bool> condition, double seconds = 10) => Assert.True(Host.RunUntil(condition, seconds), "timed out");
    public T Get<T>(string name) => Scene.Get<T>(name);
    public GameObject Find(string name) => Scene.Find(name);
    public bool Shown(string name) => Scene.Find(name, true) != null;
    public string Text(string name) => Get<TMP_Text>(name).text;

    public void LogIn(bool remember = false, string email = "reader@example.com", string password = "reader123")
    {
        if (!Shown("FileBrowserPanel")) Do("click LibraryButton");
        Until(() => Shown("LoginPanel"));
        Do("type EmailField " + email);
        Do("type PasswordField " + password);
        if (remember) Do("click RememberMeToggle");
        Do("click LoginButton");
        Until(() => GenericUtilities.isLoggedIn);
        Until(() => Shown("RemoteBookButton") && RemoteReady || Scene.Api.shouldHideRemotePaginationForVersion);
    }

    /// <summary>True once the remote list has its answer and takes clicks again.</summary>
    public bool RemoteReady => Get<CanvasGroup>("RemoteContent").interactable && Get<CanvasGroup>("RemoteNavigation").interactable;

    /// <summary>Turns the remote list to its second page, which starts with The Odyssey, the book of several blocks.</summary>
    public void ShowSecondPage()
    {
        Do("click NextPageButton");
        Until(() => Text("RemoteBookButton#1/Title") == "The Odyssey" && RemoteReady);
    }

    /// <summary>Where the download of a library file keeps its blocks.</summary>
    public string TempFolderOf(string file) => Path.Combine(Persistent, "temp_" + Path.GetFileNameWithoutExtension(FileUtilities.MaskFileName(file, true)));

    /// <summary>Downloads the n-th remote book of the page shown and waits for the result and the lists' refresh.</summary>
    public void Download(int n)
    {
        Until(() => RemoteReady);
        Get<TMP_Text>("DownloadMessage").text = "";
        Do($"click RemoteBookButton#{n}");
        Until(() => Text("DownloadMessage") != "" && !Shown("ProgressBar") && RemoteReady);
    }

    public void Dispose()
    {
        if (!Host.HasQuit) Host.Quit();
        ResetStatics();
    }

    static void SetStatic(Type type, string field, object value) =>
        type.GetField(field, BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic).SetValue(null, value);

    /// <summary>Statics of the scripts live as long as the process: a new start clears them.</summary>
    static void ResetStatics()
    {
        typeof(DatabaseManager).GetMethod("CloseConnection", BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, null);
        SetStatic(typeof(SaverLoaderSettings), "filePath", "");
        SetStatic(typeof(SaverLoaderSettings), "settings", new SaverLoaderSettings.SettingsData());
        SetStatic(typeof(SaverLoaderSettings), "settingsLoaded", false);
        GenericUtilities.isLoggedIn = GenericUtilities.isAppClosing = false;
        CanvasBackgroundHandler.isAuto = true;
        CanvasBackgroundHandler.userImageType = "";
        CanvasBackgroundHandler.userColor = Color.white;
        CanvasBackgroundHandler.currentButton = null;
        SynchronizationContext.SetSynchronizationContext(null);
    }
}
