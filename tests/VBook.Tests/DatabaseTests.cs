/*
 * Checks the encrypted book store kept by DatabaseManager: its creation, paging in title order,
 * updates and deletes, and the wiping of a store from another device or database version. The
 * first test calls DatabaseManager directly inside a started App. The second downloads a book in
 * one start, then reopens the same data folder in a second start that must reject the store.
 */
using System.IO;
using System.Linq;
using System.Text;
using UnityEngine;
using Xunit;

[Collection("app")]
public class DatabaseTests
{
    readonly Service service;
    public DatabaseTests(Service service) { this.service = service; }

    [Fact]
    public void StoreKeepsBooksInTitleOrderByPageAndIsEncrypted()
    {
        using var app = new App(service);
        // With no user logged in the store is not created. It is created once isLoggedIn is set
        // and a user id is present.
        Assert.False(DatabaseManager.CheckAndCreateDatabaseIfNeeded());
        GenericUtilities.isLoggedIn = true;
        app.Scene.Api.loginDataSO.loginData.userId = 7;
        Assert.True(DatabaseManager.CheckAndCreateDatabaseIfNeeded());

        var titles = new[] { "Zebra Stories", "Alpha Tales", "Moon Songs", "Delta Days", "Kite Winds" };
        // Inserts ids 1 to 5 in the listed title order, each with CRC 123 plus its index, so id 2
        // (Alpha Tales) gets CRC 124.
        for (int i = 0; i < titles.Length; i++)
            DatabaseManager.InsertVBook(i + 1, i, titles[i], $"file{i}", "1 KB", "Author", "1.0", 123u + (uint)i, 1000, 42, true, 0);

        // Pages of two in title order are Alpha and Delta, then Kite and Moon, then Zebra alone on
        // page index 2.
        Assert.Equal(new[] { "Alpha Tales", "Delta Days" }, DatabaseManager.GetVBooksOrdered(2, 0).Select(v => v.Title));
        Assert.Equal(new[] { "Kite Winds", "Moon Songs" }, DatabaseManager.GetVBooksOrdered(2, 1).Select(v => v.Title));
        Assert.Equal(new[] { "Zebra Stories" }, DatabaseManager.GetVBooksOrdered(2, 2).Select(v => v.Title));
        Assert.Equal(124u, DatabaseManager.GetVBookById(2).CRC32);

        // Fields are updated by property name, and nameof keeps that name in step with VbookInDB.
        DatabaseManager.UpdateVBookField(1, nameof(VbookInDB.SavedSceneNumber), 3);
        DatabaseManager.UpdateVBook(2, 1, "Alpha Tales", "file1", "2 KB", "Author", "1.1", 9u, 2000, 43, false, 5);
        // The async read is awaited with Until, so the app keeps running frames while the read
        // completes.
        var task = DatabaseManager.GetVBookFieldByIdAsync(1, v => v.SavedSceneNumber);
        app.Until(() => task.IsCompleted);
        Assert.Equal(3, task.Result);
        var updated = DatabaseManager.GetVBookById(2);
        Assert.Equal(("1.1", false, 5), (updated.Version, updated.IsValid, updated.SavedSceneNumber));
        Assert.True(DatabaseManager.FileNameExistsInDB("file3"));

        DatabaseManager.DeleteVBook(3);
        Assert.Null(DatabaseManager.GetVBookById(3));
        // One of the five books is deleted, so four remain.
        Assert.Equal(4, DatabaseManager.GetTotalBooksCount());

        var bytes = File.ReadAllBytes(Path.Combine(app.Persistent, "anti_doto.dot"));
        Assert.DoesNotContain("Zebra Stories", Encoding.UTF8.GetString(bytes));
        // A plain SQLite file begins with the text "SQLite format 3" in its first 16 bytes.
        // Neither that header nor a title may appear in the stored file.
        Assert.DoesNotContain("SQLite format", Encoding.ASCII.GetString(bytes, 0, 16));
    }

    [Fact]
    public void StoreOfAnotherDeviceOrDatabaseVersionIsRejectedAndWiped()
    {
        // In the first round the data is reopened with another device id. In the second round the
        // device stays the same, but the component's database version is lowered before the
        // library opens.
        foreach (var otherVersion in new[] { false, true })
        {
            string data;
            using (var first = new App(service))
            {
                first.LogIn();
                first.Download(1);
                data = first.Data;
            }
            // A downloaded book file must exist before the second start, so the check below proves
            // that the wipe deleted it.
            Assert.Contains(Directory.GetFiles(Path.Combine(data, "persistent")), f => !f.EndsWith(".dot") && !f.EndsWith(".json"));

            using var second = new App(service, deviceId: otherVersion ? "device-A" : "device-B", data: data);
            if (otherVersion) second.Find("VbookManager").GetComponent<DatabaseManager>().dbVersion = "0.0.2";
            second.Do("click LibraryButton");

            Assert.True(second.Shown("InvalidDbPanel"));
            Assert.Equal("Invalid or incompatible book storage format deleted.\nLog in to recreate it.\n\nCleaning complete!", second.Text("InvalidDbMessage"));
            // Only the settings file is left in the persistent folder after the wipe.
            Assert.Equal(new[] { "settingsPC.json" }, Directory.GetFiles(second.Persistent).Select(Path.GetFileName));
            second.Do("click CloseInvalidDbButton");
            Assert.False(second.Shown("InvalidDbPanel"));
        }
    }
}
