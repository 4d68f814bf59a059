/*
 * Calls FileUtilities' async helpers directly, with no App: hashing and sizing a file in the
 * persistent folder, and deleting a folder except for listed entries.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;
using Xunit;

public class FileIntegrityTests
{
    /// <summary>
    /// Waits for a task by advancing the engine one 0.01-second frame at a time, sleeping 1 ms
    /// between frames, then returns the task's result.
    /// </summary>
    static T Await<T>(Task<T> task)
    {
        while (!task.IsCompleted)
        {
            Engine.Frame(0.01f);
            Thread.Sleep(1);
        }
        return task.Result;
    }

    [Fact]
    public void CrcAndHashOfAStoredFileMatchTheStandardValues()
    {
        var folder = Directory.CreateTempSubdirectory().FullName;
        // Starts an engine scene on the temp folder so that Application.persistentDataPath is set.
        // The helpers below are then given bare file names in that folder.
        Engine.BeginScene(folder, "1.0.0", "device-test");
        File.WriteAllText(Path.Combine(Application.persistentDataPath, "book.vbook"), "123456789", Encoding.ASCII);

        // "123456789" is the standard check input: its CRC-32 is 0xCBF43926, and the expected hash
        // is its SHA-256.
        Assert.Equal(0xCBF43926u, Await(FileUtilities.ComputeFileCRC32Async("book.vbook")));
        Assert.Equal("15e2b0d3c33891ebb0f1ef609ec419420c20e320ce94c65fbc8c3312448eb225", Await(FileUtilities.ComputeFileHashAsync("book.vbook")));
        Assert.Equal(9, Await(FileUtilities.GetFileSizeAsync("book.vbook")));
        // A file that does not exist gives a CRC of 0 rather than an error.
        Assert.Equal(0u, Await(FileUtilities.ComputeFileCRC32Async("missing.vbook")));
    }

    [Fact]
    public void DeleteWithExclusionKeepsTheExcludedEntriesAndSucceeds()
    {
        var folder = Directory.CreateTempSubdirectory().FullName;
        File.WriteAllText(Path.Combine(folder, "settingsPC.json"), "{}");
        File.WriteAllText(Path.Combine(folder, "book.vbook"), "book");
        Directory.CreateDirectory(Path.Combine(folder, "temp_book"));

        // The book file and the temp_book folder are deleted, while the excluded settings file and
        // the folder itself stay.
        Assert.True(Await(FileUtilities.WaitUntilFileOrDirectoryIsDeletedWithExclusion(folder, 10, 50, new List<string> { "settingsPC.json" })));
        Assert.Equal(new[] { "settingsPC.json" }, Directory.GetFileSystemEntries(folder).Select(Path.GetFileName));

        File.Delete(Path.Combine(folder, "settingsPC.json"));
        // With no exclusion list the folder itself is removed.
        Assert.True(Await(FileUtilities.WaitUntilFileOrDirectoryIsDeletedWithExclusion(folder, 10, 50, null)));
        Assert.False(Directory.Exists(folder));
    }
}
