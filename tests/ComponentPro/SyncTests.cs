/*
 * Exercises the folder and file synchronizer against a temporary disk tree and an in-memory file
 * system. It checks one-way and two-way copying, deletion rules, event-driven cancel, abort and
 * master choice, and quick comparison by name, size or date. The constructor gives each test a
 * fresh disk directory holding "a", "a/sub" and "b", plus an in-memory "/m" folder, and Dispose
 * removes the disk tree. Files are laid down through W and M with explicit write times, so
 * newer/older decisions rest on whole-hour offsets from T0 rather than on the clock.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ComponentPro.IO;
using ComponentPro.IO.Synchronization;
using Xunit;

public class SyncTests : IDisposable
{
    /// <summary>
    /// Fixed base time; tests shift it by whole hours so that one copy is clearly newer than the
    /// other.
    /// </summary>
    private static readonly DateTime T0 = new DateTime(2020, 1, 1, 12, 0, 0);
    /// <summary>
    /// A GUID makes the root unique per test instance, so separate tests never share files.
    /// </summary>
    private readonly string dir = Path.Combine(Path.GetTempPath(), "sy-" + Guid.NewGuid().ToString("N"));
    private readonly DiskFileSystem disk = new DiskFileSystem();
    private readonly MemoryFileSystem mem = new MemoryFileSystem();

    public SyncTests()
    {
        // Creating "sub" also creates "a", so the tree exists before any W call writes into it.
        Directory.CreateDirectory(Path.Combine(dir, "a", "sub"));
        Directory.CreateDirectory(Path.Combine(dir, "b"));
        mem.CreateDirectory("/m");
    }

    /// <summary>
    /// The recursive delete also removes folders the synchronizer created inside "b".
    /// </summary>
    public void Dispose() { Directory.Delete(dir, true); }

    /// <summary>
    /// Puts the temp root in front of the given segments; D() with no arguments yields the root
    /// itself.
    /// </summary>
    private string D(params string[] parts) { return Path.Combine(new[] { dir }.Concat(parts).ToArray()); }

    /// <summary>
    /// The time is stamped after writing because writing the text would otherwise leave the current
    /// time on the file.
    /// </summary>
    private void W(string text, DateTime time, params string[] parts)
    {
        File.WriteAllText(D(parts), text);
        File.SetLastWriteTime(D(parts), time);
    }

    /// <summary>
    /// Same write-then-stamp order for the in-memory file system, with FileSystemTests.Write
    /// supplying the content.
    /// </summary>
    private void M(string path, string text, DateTime time)
    {
        FileSystemTests.Write(mem, path, text);
        mem.SetLastWriteTime(path, time);
    }

    [Fact]
    public void OneWayCopiesNewAndChangedFilesAndDeletesOnlyWhenAllowed()
    {
        W("one", T0.AddHours(1), "a", "one.txt");
        W("old", T0, "b", "one.txt");
        W("two", T0, "a", "sub", "two.txt");
        W("keep", T0, "a", "keep.txt");
        W("keep", T0, "b", "keep.txt");
        W("gone", T0, "b", "gone.txt");
        Synchronizer sync = new Synchronizer();
        var analysed = new List<string>();
        // Records "name:action" from index 1, the "b" side of the folder pair passed below.
        sync.Analysis += (s, e) => analysed.Add(e.Files[1].Name + ":" + e.Actions[1]);
        // Cancelling only two.txt's progression step leaves that file uncopied, while its folder
        // "sub" is still created, as asserted below.
        EventHandler<FolderSyncProgressionEventArgs> skipTwo = (s, e) => e.Cancel = e.Items[0].Name == "two.txt";
        sync.FolderSynchronizationProgression += skipTwo;
        FileInfoBase[] folders = { disk.GetItemInfo(D("a")), disk.GetItemInfo(D("b")) };

        // Default options do not allow deletions, so gone.txt, present only in "b", is reported as
        // SuspendedDelete and kept.
        SyncResult r = sync.Synchronize(new SyncOptions(), 0, null, folders, null, null, null);
        Assert.Equal("one", File.ReadAllText(D("b", "one.txt")));
        Assert.True(Directory.Exists(D("b", "sub")));
        Assert.False(File.Exists(D("b", "sub", "two.txt")));
        Assert.Equal(T0, File.GetLastWriteTime(D("b", "keep.txt")));
        Assert.True(File.Exists(D("b", "gone.txt")));
        // Masking keeps only these three flags: synchronized and suspended must be set, and
        // SomeItemsDeleted must not be.
        Assert.Equal(SyncResult.ItemsSynchronized | SyncResult.SomeActionsSuspended, r & (SyncResult.ItemsSynchronized | SyncResult.SomeActionsSuspended | SyncResult.SomeItemsDeleted));
        Assert.Contains("one.txt:CreateOrOverwriteWithMaster", analysed);
        Assert.Contains("keep.txt:None", analysed);
        Assert.Contains("gone.txt:SuspendedDelete", analysed);

        // Without the skip handler, two.txt goes through on the second pass.
        sync.FolderSynchronizationProgression -= skipTwo;
        SyncOptions options = new SyncOptions();
        options.AllowDeletions = true;
        // With AllowDeletions set, gone.txt is removed and SomeItemsDeleted appears in the result.
        r = sync.Synchronize(options, 0, null, folders, null, null, null);
        Assert.False(File.Exists(D("b", "gone.txt")));
        Assert.Equal("two", File.ReadAllText(D("b", "sub", "two.txt")));
        Assert.True((r & SyncResult.SomeItemsDeleted) != 0);

        // An abort from the progression handler stops the whole walk, subfolders included.
        W("new", T0, "a", "new.txt");
        // "later" exists only in "a", so its absence from "b" afterwards shows that the abort also
        // stopped the walk into subfolders.
        Directory.CreateDirectory(D("a", "later"));
        sync.FolderSynchronizationProgression += (s, e) => e.Abort = true;
        r = sync.Synchronize(options, 0, null, folders, null, null, null);
        Assert.True((r & SyncResult.Canceled) != 0);
        Assert.False(File.Exists(D("b", "new.txt")));
        Assert.False(Directory.Exists(D("b", "later")));
    }

    [Fact]
    public void BothWaysTakesTheNewestCopyAndTheConflictHandlerChoosesTheMaster()
    {
        // na.txt sits in "sub", which only the disk side has, so the folder must be created in
        // memory for the copy to land.
        W("a new", T0, "a", "sub", "na.txt");
        M("/m/nb.txt", "m new", T0);
        W("a newer", T0.AddHours(1), "a", "c.txt");
        M("/m/c.txt", "m older", T0);
        W("a older", T0, "a", "d.txt");
        M("/m/d.txt", "m newer", T0.AddHours(1));
        // Equal times with different content is the case expected to raise
        // SameDateAsMasterDifferentData.
        W("a same", T0, "a", "same.txt");
        M("/m/same.txt", "m same", T0);
        Synchronizer sync = new Synchronizer();
        var conflicts = new List<SyncConflictReason>();
        sync.Conflict += (s, e) =>
        {
            conflicts.AddRange(e.ConflictReasons);
            // The disk side (index 0) starts as master; the handler swaps in the memory copy,
            // which is why same.txt ends up as "m same" on disk.
            Assert.Equal(0, e.OriginalMasterFileIndex);
            e.ChosenMasterFile = e.Files[1];
        };

        // A master index of -1 runs both ways between the disk folder and the memory folder: each
        // side receives the files it lacks, and the newer copy wins.
        SyncResult r = sync.Synchronize(new SyncOptions(), -1, null, new[] { disk.GetItemInfo(D("a")), mem.GetItemInfo("/m") }, null, null, null);
        Assert.Equal("a new", FileSystemTests.Read(mem, "/m/sub/na.txt"));
        Assert.Equal("m new", File.ReadAllText(D("a", "nb.txt")));
        Assert.Equal("a newer", FileSystemTests.Read(mem, "/m/c.txt"));
        Assert.Equal("m newer", File.ReadAllText(D("a", "d.txt")));
        Assert.Equal("m same", File.ReadAllText(D("a", "same.txt")));
        Assert.Contains(SyncConflictReason.SameDateAsMasterDifferentData, conflicts);
        Assert.True((r & SyncResult.ConflictsDetected) != 0);
    }

    [Fact]
    public void FileSyncAnalysisCanCancelAndTheAsyncFormCopies()
    {
        W("newer", T0.AddHours(1), "a", "c.txt");
        W("older", T0, "b", "c.txt");
        Synchronizer sync = new Synchronizer();
        bool cancel = true;
        sync.Analysis += (s, e) => { Assert.Equal(0, e.MasterFileIndex); e.Cancel = cancel; };

        // This overload takes null options and a single file pair; the handler cancels, so the
        // result is Canceled with FileSynchronization and b's file keeps "older".
        Assert.Equal(SyncResult.Canceled | SyncResult.FileSynchronization,
            sync.Synchronize(null, disk.GetItemInfo(D("a", "c.txt")), disk.GetItemInfo(D("b", "c.txt"))));
        Assert.Equal("older", File.ReadAllText(D("b", "c.txt")));

        cancel = false;
        // The same handler now lets the copy proceed; the test waits up to ten seconds on the
        // handle before reading Result.
        var async = sync.SynchronizeAsync(null, new SyncOptions(), null, new[] { disk.GetItemInfo(D("a", "c.txt")), disk.GetItemInfo(D("b", "c.txt")) });
        Assert.True(async.AsyncWaitHandle.WaitOne(10000));
        Assert.Equal(SyncResult.ItemsSynchronized | SyncResult.FileSynchronization, async.Result);
        Assert.Equal("newer", File.ReadAllText(D("b", "c.txt")));

        // A master chosen by the analysis handler is taken.
        W("chosen", T0, "b", "c.txt");
        Synchronizer chooser = new Synchronizer();
        chooser.Analysis += (s, e) => e.MasterFileIndex = 1;
        SyncOptions options = new SyncOptions();
        options.AutoConflictResolution = true;
        // The ten-second wait bounds the run, so the test fails rather than waiting indefinitely.
        var chosen = System.Threading.Tasks.Task.Run(() => chooser.Synchronize(options, 0, null, new[] { disk.GetItemInfo(D("a", "c.txt")), disk.GetItemInfo(D("b", "c.txt")) }, null, null, null));
        Assert.True(chosen.Wait(10000));
        Assert.Equal("chosen", File.ReadAllText(D("a", "c.txt")));
    }

    [Theory]
    [InlineData("name", "short", false)]
    [InlineData("size", "longer", false)]
    [InlineData("date", "short", true)]
    public void QuickSynchronizeComparesByNameSizeOrDate(string by, string sizeText, bool dateCopied)
    {
        W("same", T0, "a", "same.txt");
        W("same", T0, "b", "same.txt");
        W("longer", T0, "a", "size.txt");
        W("short", T0, "b", "size.txt");
        W("date", T0.AddHours(1), "a", "date.txt");
        W("date", T0, "b", "date.txt");
        W("new", T0, "a", "sub", "new.txt");
        W("extra", T0, "b", "extra.txt");
        QuickSyncOptions options = new QuickSyncOptions();
        // The name comparer treats any file present on both sides as equal, so only missing files
        // are copied. The size comparer also copies size.txt, whose lengths differ. The date
        // comparer copies date.txt and leaves the equally dated size.txt as "short".
        options.Comparer = by == "name" ? FileComparers.FileNameComparer : by == "size" ? FileComparers.FileSizeComparer : FileComparers.FileLastWriteTimeComparer;

        // In every case extra.txt, which exists only in "b", is expected to be gone after this
        // call.
        disk.QuickSynchronize(D("a"), D("b"), true, options);
        Assert.Equal("new", File.ReadAllText(D("b", "sub", "new.txt")));
        Assert.Equal(sizeText, File.ReadAllText(D("b", "size.txt")));
        // Only the date comparer is expected to overwrite date.txt and change its time.
        Assert.Equal(dateCopied, File.GetLastWriteTime(D("b", "date.txt")) != T0);
        Assert.Equal(T0, File.GetLastWriteTime(D("b", "same.txt")));
        Assert.False(File.Exists(D("b", "extra.txt")));
    }
}
