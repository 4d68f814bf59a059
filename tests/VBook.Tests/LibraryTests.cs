/*
 * Drives the library screen end to end through the App wrapper. Each test logs in, clicks UI
 * objects named in string commands, waits on conditions, and then checks UI text, files on disk
 * and DatabaseManager records. The remote catalogue comes from the shared Service, whose Edit
 * changes a served file for the length of a using block. Catalogue, version and corruption cases
 * are produced by editing books.json or a .vbook and refreshing. Downloads are followed through
 * the temp block folder from TempFolderOf, the final file under Persistent and the book ids (101
 * Alice, 102 Frankenstein, 105 The Odyssey).
 */
using System.IO;
using System.IO.Compression;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// The "app" xUnit collection keeps these tests from running in parallel with the other classes in
/// it, and the constructor receives the Service fixture.
/// </summary>
[Collection("app")]
public class LibraryTests
{
    readonly Service service;
    public LibraryTests(Service service) { this.service = service; }

    /// <summary>
    /// Reads the outline colour drawn around a named button, which is compared against the
    /// Appearance colours that mark a book's local state.
    /// </summary>
    static Color Outline(App app, string name) => app.Get<Outline>(name).effectColor;

    [Fact]
    public void RemoteListPagesForwardBackRefreshesAndFallsBackToTheLastPage()
    {
        using var app = new App(service);
        app.LogIn();
        // The remote list opens on page one, so Previous starts disabled.
        Assert.False(app.Get<Button>("PreviousPageButton").interactable);

        app.Do("click NextPageButton");
        // Page two holds The Odyssey and exactly one more book: a second button shows and a third
        // does not. Next is off on the last page.
        app.Until(() => app.Text("RemotePage") == "2/2" && app.Shown("RemoteBookButton") && !app.Shown("RemoteBookButton#3"));
        Assert.Equal("The Odyssey", app.Text("RemoteBookButton#1/Title"));
        Assert.False(app.Get<Button>("NextPageButton").interactable);

        // The edit cuts books.json just before the entry with id 105, trims the trailing comma and
        // closes the array, so everything from that entry on is dropped. With four books the list
        // fits one page, and the refresh falls back from page 2 to 1/1.
        using (service.Edit("books.json", json => json.Substring(0, json.IndexOf("  { \"id\": 105")).TrimEnd().TrimEnd(',') + "\n]"))
        {
            app.Do("click RefreshButton");
            app.Until(() => app.Text("RemotePage") == "1/1" && app.Shown("RemoteBookButton#4"));
        }

        // Leaving the using block restored the file, so this refresh brings the second page back
        // while staying on page one.
        app.Do("click RefreshButton");
        app.Until(() => app.Text("RemotePage") == "1/2");
        Assert.True(app.Get<Button>("NextPageButton").interactable);
    }

    [Fact]
    public void DownloadWritesBlocksThenRecordsTheBookAndRefreshesBothLists()
    {
        using var app = new App(service);
        app.LogIn();
        app.ShowSecondPage();
        var temp = app.TempFolderOf("odyssey.vbook");

        app.Do("click RemoteBookButton#1");
        // The temp folder is deleted once the book is complete, so the block count is sampled on
        // every poll and the largest value seen is kept.
        int blocks = 0;
        app.Until(() =>
        {
            if (Directory.Exists(temp)) blocks = System.Math.Max(blocks, Directory.GetFiles(temp, "block_*").Length);
            return app.Text("DownloadMessage") != "";
        });

        Assert.Equal("'The Odyssey' successfully downloaded.", app.Text("DownloadMessage"));
        // At least three block files must have existed, which shows the file arrived in several
        // parts.
        Assert.True(blocks >= 3, "blocks: " + blocks);
        // The finished download leaves no temp folder behind.
        Assert.False(Directory.Exists(temp));
        var record = DatabaseManager.GetVBookById(105);
        Assert.True(record.IsValid);
        // The saved file must match the served file's size byte for byte in length.
        Assert.Equal(new FileInfo(Path.Combine(service.Library, "odyssey.vbook")).Length, new FileInfo(Path.Combine(app.Persistent, record.Filename)).Length);
        Assert.Equal("The Odyssey", app.Text("LocalBookButton/Title"));
        // Only the downloaded book's remote outline switches to the valid-local colour; its
        // neighbour keeps the no-local-file colour.
        app.Until(() => Outline(app, "RemoteBookButton#1") == app.Scene.Appearance.validLocalFile_RemoteOutlineColor);
        Assert.Equal(app.Scene.Appearance.noLocalFile_RemoteOutlineColor, Outline(app, "RemoteBookButton#2"));
    }

    [Fact]
    public void PausedDownloadKeepsItsBlocksAndResumesFromThem()
    {
        using var app = new App(service);
        app.LogIn();
        app.ShowSecondPage();
        var temp = app.TempFolderOf("odyssey.vbook");

        app.Do("click RemoteBookButton#1");
        // Waits for the first block file so the pause has something to keep.
        app.Until(() => Directory.Exists(temp) && Directory.GetFiles(temp, "block_*").Length >= 1, 20);
        app.Do("click PauseDownloadButton");
        var kept = Directory.GetFiles(temp, "block_*").Length;
        // The message quotes the number of blocks on disk at that moment. The temp record stays in
        // the database so a later download can pick them up.
        Assert.Equal($"Download stopped. {kept} temporary files saved.", app.Text("DownloadMessage"));
        Assert.False(app.Shown("ProgressBar"));
        Assert.NotNull(DatabaseManager.GetTempVBookByTempDirectoryPath(temp));

        // Downloading the same book again finishes it and removes its temp record.
        app.Download(1);
        Assert.Equal("'The Odyssey' successfully downloaded.", app.Text("DownloadMessage"));
        Assert.True(DatabaseManager.GetVBookById(105).IsValid);
        Assert.Null(DatabaseManager.GetTempVBookById(105));

        // Once the remote list is ready, the next book (id 106) is started and cancelled at once,
        // so it is never recorded.
        app.Until(() => app.RemoteReady);
        app.Do("click RemoteBookButton#2");
        app.Do("click CancelDownloadButton");
        app.Until(() => app.Text("DownloadMessage") == "Download has been cancelled and its temporary files cleared.");
        Assert.Null(DatabaseManager.GetVBookById(106));
    }

    [Fact]
    public void SecondDownloadAsksBeforeOverwriting()
    {
        using var app = new App(service);
        app.LogIn();
        app.Download(1);

        app.Until(() => app.RemoteReady);
        // Alice is already on disk at version 1.0, so clicking it asks before overwriting.
        // Declining only reports a cancelled download.
        app.Do("click RemoteBookButton#1");
        Assert.Equal("This vbook already exists.\nDo you want to overwrite it?", app.Text("RewriteMessage"));
        app.Do("click CancelOverwriteButton");
        Assert.Equal("Download cancelled", app.Text("DownloadMessage"));

        // Raising Alice's catalogue version to 1.2 shows the new label and the new-version
        // outline, and the prompt names 1.2. After the overwrite the record reads 1.2.
        using (service.Edit("books.json", json => json.Replace("\"version\": \"1.0\", \"file\": \"alice.vbook\"", "\"version\": \"1.2\", \"file\": \"alice.vbook\"")))
        {
            app.Do("click RefreshButton");
            app.Until(() => app.Shown("RemoteBookButton#1/NewLabel") && app.RemoteReady);
            Assert.Equal(app.Scene.Appearance.newVersion_RemoteOutlineColor, Outline(app, "RemoteBookButton#1"));
            app.Do("click RemoteBookButton#1");
            Assert.Contains("Overwrite it with the new version 1.2?", app.Text("RewriteMessage"));
            app.Do("click OverwriteButton");
            app.Until(() => DatabaseManager.GetVBookById(101).Version == "1.2");
        }
    }

    [Fact]
    public void DownloadWhoseHashDiffersIsDeleted()
    {
        using var app = new App(service);
        app.LogIn();
        // The Service edit stays active for the whole download. The result is reported corrupted,
        // and neither a record nor any book file is left.
        using (service.Edit("frankenstein.vbook", null)) app.Download(2);

        Assert.Equal("Download of Frankenstein was corrupted. File deleted, please retry.", app.Text("DownloadMessage"));
        Assert.Null(DatabaseManager.GetVBookById(102));
        Assert.Empty(app.BookFiles);
    }

    [Fact]
    public void LocalLibraryPagesAndDeletesOnlyAfterConfirmation()
    {
        using var app = new App(service);
        app.LogIn();
        // Four books from page one plus one from page two give five local books, more than one
        // local page holds.
        for (int n = 1; n <= 4; n++) app.Download(n);
        app.ShowSecondPage();
        app.Download(2);
        Assert.Equal("1/2", app.Text("LocalPage"));

        app.Do("click LocalNextButton");
        Assert.Equal("2/2", app.Text("LocalPage"));
        Assert.Equal("The Time Machine", app.Text("LocalBookButton/Title"));
        // Cancelling the first delete prompt keeps all five records.
        app.Do("click DeleteButton");
        app.Do("click CancelDeleteButton");
        Assert.Equal("VBook deletion canceled.", app.Text("LibraryMessage"));
        Assert.Equal(5, DatabaseManager.GetTotalBooksCount());

        app.Do("click DeleteButton");
        Assert.Equal("The Time Machine", app.Text("DeleteBookName"));
        // Confirming deletes the last book's record and file, and the local list shrinks back to
        // one page.
        app.Do("click ConfirmDeleteButton");
        Assert.Equal("1/1", app.Text("LocalPage"));
        Assert.Equal(4, DatabaseManager.GetTotalBooksCount());
        Assert.Equal(4, app.BookFiles.Length);
    }

    [Fact]
    public void OpeningABookChecksItUnzipsItAndStopsAtDecryption()
    {
        using var app = new App(service);
        app.LogIn();
        app.Download(1);

        // Opening hides the file browser and then fails with a corruption error. The record is
        // marked invalid, the loading panel is hidden and no extracted folder remains under
        // Persistent.
        app.Do("click OpenButton");
        Assert.False(app.Shown("FileBrowserPanel"));
        app.Until(() => app.Text("SceneLog").StartsWith("Error"));

        Assert.Equal("Error: File of Alice's Adventures in Wonderland seems modified or corrupted. Please download it again.", app.Text("SceneLog"));
        Assert.False(DatabaseManager.GetVBookById(101).IsValid);
        Assert.False(app.Shown("LoadingBlockPanel"));
        Assert.Empty(Directory.GetDirectories(app.Persistent));
        app.Do("click LibraryButton");
        app.Until(() => app.Shown("LocalBookButton"));
        // Back in the library, the invalid book is drawn with the invalid-local outline.
        Assert.Equal(app.Scene.Appearance.invalidLocalVbookColor, Outline(app, "LocalBookButton"));

        // A package whose .data file lies in its root folder takes the same path.
        var file = Path.Combine(service.Library, "alice.vbook");
        // The served package is kept in memory and written back in finally, so the following tests
        // see the real file.
        var original = File.ReadAllBytes(file);
        try
        {
            File.Delete(file);
            // Rebuilds the package as a zip holding only a 32-byte zero-filled alice.data at its
            // root.
            using (var zip = ZipFile.Open(file, ZipArchiveMode.Create))
            using (var data = zip.CreateEntry("alice.data").Open()) data.Write(new byte[32]);
            app.Do("click RefreshButton");
            app.Until(() => app.RemoteReady);
            app.Do("click RemoteBookButton#1");
            app.Do("click OverwriteButton");
            app.Until(() => app.Text("DownloadMessage") == "'Alice's Adventures in Wonderland' successfully downloaded." && app.Shown("LocalBookButton"));
        }
        finally { File.WriteAllBytes(file, original); }
        // Clears the log so the next wait matches the new error, not the one left by the first
        // open.
        app.Get<TMPro.TMP_Text>("SceneLog").text = "";
        app.Do("click OpenButton");
        app.Until(() => app.Text("SceneLog").StartsWith("Error"));
        Assert.False(app.Shown("LoadingBlockPanel"));
    }

    [Fact]
    public void DownloadWhoseBlockRequestFailsEndsAndItsBlocksGoWithTheBook()
    {
        using var app = new App(service);
        app.LogIn();
        app.ShowSecondPage();
        // The Odyssey is downloaded once first, so the click below asks to overwrite.
        app.Download(1);
        var temp = app.TempFolderOf("odyssey.vbook");
        var file = Path.Combine(service.Library, "odyssey.vbook");

        app.Until(() => app.RemoteReady);
        app.Do("click RemoteBookButton#1");
        app.Do("click OverwriteButton");
        // Once a block lands, the served file is renamed away so the following block requests
        // fail. Finally puts it back whatever the wait does.
        app.Until(() => Directory.Exists(temp) && Directory.GetFiles(temp, "block_*").Length >= 1, 20);
        File.Move(file, file + ".away");
        try { app.Until(() => app.Text("DownloadMessage").StartsWith("File download error")); }
        finally { File.Move(file + ".away", file); }
        // The failed download keeps its temp folder. Deleting the local book also removes that
        // folder and its temp record.
        Assert.True(Directory.Exists(temp));

        app.Do("click DeleteButton");
        app.Do("click ConfirmDeleteButton");
        Assert.False(Directory.Exists(temp));
        Assert.Null(DatabaseManager.GetTempVBookByTempDirectoryPath(temp));
    }
}
