/*
 * Copies, moves and queues files between a DiskFileSystem and a MemoryFileSystem, starting from a
 * source tree built in the constructor: src/a.txt (5 bytes), src/b.log (6) and src/sub/c.txt (7).
 * The tests check byte counts, filtering by search condition, the overwrite modes and the choices
 * made in the TransferConfirm event. They also cover cancelling from Progress handlers, retrying
 * after a failed attempt, the asynchronous transfer and a TransferQueue. Results on the memory
 * side are read back through FileSystemTests.Read, and Dispose removes the temporary folder with
 * everything copied into it on disk.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using ComponentPro.IO;
using Xunit;

public class TransferTests : IDisposable
{
    private readonly string dir = Path.Combine(Path.GetTempPath(), "tr-" + Guid.NewGuid().ToString("N"));
    private readonly DiskFileSystem disk = new DiskFileSystem();
    private readonly MemoryFileSystem mem = new MemoryFileSystem();

    public TransferTests()
    {
        Directory.CreateDirectory(Path.Combine(dir, "src", "sub"));
        File.WriteAllText(Path.Combine(dir, "src", "a.txt"), "alpha");
        File.WriteAllText(Path.Combine(dir, "src", "b.log"), "bravo!");
        File.WriteAllText(Path.Combine(dir, "src", "sub", "c.txt"), "charlie");
    }

    public void Dispose() { Directory.Delete(dir, true); }

    /// <summary>
    /// Joins the parts below the test's temporary folder, so D("src", "a.txt") gives dir/src/a.txt.
    /// </summary>
    private string D(params string[] parts) { return Path.Combine(new[] { dir }.Concat(parts).ToArray()); }

    [Fact]
    public void CopiesOneFileBothWays()
    {
        // CopyTo returns the number of bytes copied: 5 for "alpha", in either direction.
        Assert.Equal(5, disk.CopyTo(D("src", "a.txt"), mem, "/a.txt"));
        Assert.Equal("alpha", FileSystemTests.Read(mem, "/a.txt"));
        Assert.Equal(5, mem.CopyTo("/a.txt", disk, D("back.txt")));
        Assert.Equal("alpha", File.ReadAllText(D("back.txt")));
    }

    [Fact]
    public void CopiesTreeWithConditionAndReportsProgress()
    {
        var states = new List<TransferState>();
        // The list is locked because Progress events are not assumed to arrive on the test's
        // thread.
        disk.Progress += (s, e) => { lock (states) states.Add(e.State); };
        FileSystemTransferStatistics stats = FileSystem.TransferFiles(disk, D("src"), mem, "/dst",
            new TransferOptions(new NameSearchCondition("*.txt"), FileOverwriteMode.Overwrite));
        Assert.Equal("alpha", FileSystemTests.Read(mem, "/dst/src/a.txt"));
        Assert.Equal("charlie", FileSystemTests.Read(mem, "/dst/src/sub/c.txt"));
        Assert.False(mem.FileExists("/dst/src/b.log"));
        Assert.Equal(2, stats.FilesProcessed);
        Assert.Equal(12, stats.TotalBytesTransferred);
        Assert.Contains(TransferState.FileDownloaded, states);
        Assert.Contains(TransferState.Downloading, states);

        // With a trailing separator the folder's contents, not the folder, are copied, so a.txt
        // arrives directly in back.
        FileSystem.TransferFiles(mem, "/dst/src/", disk, D("back"), new TransferOptions());
        Assert.Equal("charlie", File.ReadAllText(D("back", "sub", "c.txt")));
        Assert.Equal("alpha", File.ReadAllText(D("back", "a.txt")));
    }

    [Fact]
    public void MovesWithinAndAcrossFileSystems()
    {
        Directory.CreateDirectory(D("moved"));
        // Moving a folder into an existing folder places it beneath that folder, as moved/sub.
        disk.Move(D("src", "sub"), D("moved"));
        Assert.Equal("charlie", File.ReadAllText(D("moved", "sub", "c.txt")));
        Assert.False(Directory.Exists(D("src", "sub")));

        TransferOptions options = new TransferOptions();
        // With MoveFiles set, the source files are removed after copying; sub was moved away
        // above, so only a.txt and b.log go to /m/src.
        options.MoveFiles = true;
        FileSystem.TransferFiles(disk, D("src"), mem, "/m", options);
        Assert.Equal("bravo!", FileSystemTests.Read(mem, "/m/src/b.log"));
        Assert.False(File.Exists(D("src", "a.txt")));
    }

    [Theory]
    [InlineData(FileOverwriteMode.Skip, "old")]
    [InlineData(FileOverwriteMode.Overwrite, "alpha")]
    [InlineData(FileOverwriteMode.OverwriteOlderFiles, "alpha")]
    [InlineData(FileOverwriteMode.OverwriteFilesWithDifferentSizes, "alpha")]
    public void ExistingFileFollowsOverwriteMode(FileOverwriteMode mode, string expected)
    {
        mem.CreateDirectory("/t");
        FileSystemTests.Write(mem, "/t/a.txt", "old");
        // The old target (3 bytes, dated 2000) is older and smaller than the newly written 5-byte
        // source, so every mode except Skip replaces it.
        mem.SetLastWriteTime("/t/a.txt", new DateTime(2000, 1, 1));
        FileSystem.TransferFiles(disk, new[] { D("src", "a.txt") }, mem, "/t", new TransferOptions(null, mode));
        Assert.Equal(expected, FileSystemTests.Read(mem, "/t/a.txt"));
    }

    [Theory]
    [InlineData(TransferConfirmNextActions.Skip, "old", false)]
    [InlineData(TransferConfirmNextActions.Overwrite, "alpha", false)]
    [InlineData(TransferConfirmNextActions.Rename, "old", true)]
    public void ConfirmEventDecidesForExistingFile(TransferConfirmNextActions action, string expected, bool renamed)
    {
        mem.CreateDirectory("/t");
        FileSystemTests.Write(mem, "/t/a.txt", "old");
        TransferConfirmReason reason = 0;
        // The handler is on the destination. For Rename it sets only NewName, so the source
        // arrives as a2.txt and the existing file keeps "old".
        mem.TransferConfirm += (s, e) =>
        {
            reason = e.ConfirmReason;
            if (action == TransferConfirmNextActions.Rename) e.NewName = "a2.txt"; else e.NextAction = action;
        };
        FileSystem.TransferFiles(disk, new[] { D("src", "a.txt") }, mem, "/t", new TransferOptions(null, FileOverwriteMode.Confirm));
        Assert.Equal(TransferConfirmReason.FileAlreadyExists, reason);
        Assert.Equal(expected, FileSystemTests.Read(mem, "/t/a.txt"));
        Assert.Equal(renamed, mem.FileExists("/t/a2.txt"));
    }

    [Fact]
    public void CancelStopsTransferAndErrorsSurface()
    {
        // 200000 bytes make Progress report bytes transferred before the copy ends, so Cancel
        // takes effect mid-copy.
        File.WriteAllBytes(D("src", "big.bin"), new byte[200000]);
        disk.Progress += (s, e) => { if (e.BytesTransferred > 0) disk.Cancel(); };
        // ThrowsAny accepts any exception derived from FileSystemException.
        Assert.ThrowsAny<FileSystemException>(() => disk.CopyTo(D("src", "big.bin"), mem, "/big.bin"));
        Assert.Throws<FileNotFoundException>(() => disk.CopyTo(D("src", "none.txt"), mem, "/x.txt"));

        // A cancel when the first file is copied stops the tree copy before the next file.
        DiskFileSystem tree = new DiskFileSystem();
        // Cancelling once the first file is done must leave exactly one file under /cancelled, as
        // Single checks.
        tree.Progress += (s, e) => { if (e.State == TransferState.FileDownloaded) tree.Cancel(); };
        Assert.Throws<FileSystemOperationCanceledException>(() => FileSystem.TransferFiles(tree, D("src"), mem, "/cancelled", new TransferOptions()));
        Assert.Single(mem.Search("/cancelled", true, SearchConditionFileTypes.File, new NameSearchCondition("*")).Cast<FileInfoBase>());

        // A copy retried after an attempt failed midway writes the whole file.
        MemoryFileSystem failing = new MemoryFileSystem();
        FileSystemTests.Write(failing, "/r.txt", new string('r', 100000));
        int confirms = 0;
        // Progress throws only while confirms is 0. The first confirm answers Retry and raises
        // confirms to 1, so the retry runs without interruption and any later confirm cancels.
        failing.Progress += (s, e) => { if (confirms == 0 && e.BytesTransferred > 0) throw new IOException("dropped"); };
        failing.TransferConfirm += (s, e) => e.NextAction = confirms++ == 0 ? TransferConfirmNextActions.Retry : TransferConfirmNextActions.Cancel;
        // The full 100000 bytes are reported and present on disk, so the retry writes the whole
        // file rather than just the rest.
        Assert.Equal(100000, failing.CopyTo("/r.txt", new DiskFileSystem(), D("r.txt")));
        Assert.Equal(100000, new FileInfo(D("r.txt")).Length);
    }

    [Fact]
    public void TransferAsyncCompletes()
    {
        ManualResetEvent done = new ManualResetEvent(false);
        FileSystemTransferStatistics result = null;
        FileSystem.TransferFilesAsync(disk, D("src"), mem, "/async", new TransferOptions(),
            (s, e) => { result = e.Result; done.Set(); }, null);
        Assert.True(done.WaitOne(10000));
        // All three files, a.txt, b.log and sub/c.txt, count as processed.
        Assert.Equal(3, result.FilesProcessed);
        Assert.Equal("charlie", FileSystemTests.Read(mem, "/async/src/sub/c.txt"));
    }

    [Fact]
    public void QueueTransfersItemsOnTwoThreads()
    {
        // The using block disposes the queue before the copied files are read.
        using (TransferQueue queue = new TransferQueue(2))
        {
            mem.CreateDirectory("/q");
            // CreateFileInfo gets true for the two files and false for the folder sub, whose
            // content the queue copies into /q/sub.
            queue.Add(disk.CreateFileInfo(D("src", "a.txt"), true), mem.CreateFileInfo("/q/a.txt", true), false, null, 0);
            queue.Add(disk.CreateFileInfo(D("src", "b.log"), true), mem.CreateFileInfo("/q/b.log", true), false, null, 0);
            queue.Add(disk.CreateFileInfo(D("src", "sub"), false), mem.CreateFileInfo("/q/sub", false), false, null, 0);
            queue.Start(false);
            // Polls every 50 ms for up to 200 rounds, about ten seconds, until the queue reports
            // Completed.
            for (int i = 0; i < 200 && queue.State != TransferQueueState.Completed; i++)
                Thread.Sleep(50);
            Assert.Equal(TransferQueueState.Completed, queue.State);
        }
        Assert.Equal("bravo!", FileSystemTests.Read(mem, "/q/b.log"));
        Assert.Equal("charlie", FileSystemTests.Read(mem, "/q/sub/c.txt"));
    }
}
