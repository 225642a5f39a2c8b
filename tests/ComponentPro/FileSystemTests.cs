/*
 * Runs the same file-system operations against a DiskFileSystem rooted in a new temporary folder
 * and a MemoryFileSystem rooted at "/", so both must agree on listing, renaming, checksums, times,
 * deletion and searching. Write and Read move ASCII text through CopyFrom and CopyTo. Names sorts
 * listed names so that assertions don't depend on listing order. Further tests cover attributes
 * and missing paths, and asynchronous calls that report through a callback or a wait handle. Each
 * test instance gets its own folder, which the constructor creates and Dispose deletes with all
 * its contents.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using ComponentPro.IO;
using Xunit;

public class FileSystemTests : IDisposable
{
    /// <summary>
    /// The GUID in "N" form (32 hex digits, no dashes) keeps the folders of parallel or repeated
    /// runs apart.
    /// </summary>
    private readonly string dir = Path.Combine(Path.GetTempPath(), "fs-" + Guid.NewGuid().ToString("N"));

    public FileSystemTests() { Directory.CreateDirectory(dir); }
    public void Dispose() { Directory.Delete(dir, true); }

    internal static void Write(FileSystem fs, string path, string text)
    {
        fs.CopyFrom(new MemoryStream(Encoding.ASCII.GetBytes(text)), path);
    }

    internal static string Read(FileSystem fs, string path)
    {
        MemoryStream ms = new MemoryStream();
        // With these arguments the whole file comes back, as the tests reading "hello" in full
        // confirm.
        fs.CopyTo(path, -1, ms, 0, 0);
        return Encoding.ASCII.GetString(ms.ToArray());
    }

    private (FileSystem, string) Make(string kind)
    {
        // Disk paths are built under the temporary folder and memory paths under "/", so each
        // theory runs unchanged on both.
        return kind == "disk" ? ((FileSystem)new DiskFileSystem(), dir) : ((FileSystem)new MemoryFileSystem(), "/");
    }

    private static string[] Names(FileInfoCollection items)
    {
        // Ordinal sorting by name makes the comparison independent of the order in which each file
        // system lists items.
        return items.Cast<FileInfoBase>().Select(i => i.Name).OrderBy(n => n).ToArray();
    }

    [Theory]
    [InlineData("disk")]
    [InlineData("memory")]
    public void CreatesListsRenamesReadsWritesAndDeletes(string kind)
    {
        var (fs, root) = Make(kind);
        string sub = fs.CombinePath(root, "sub");
        fs.CreateDirectory(sub);
        Write(fs, fs.CombinePath(sub, "a.txt"), "hello");
        Write(fs, fs.CombinePath(root, "b.dat"), "12345678");

        // The root holds b.dat and the folder sub; a.txt sits inside sub and so is not listed
        // here.
        Assert.Equal(new[] { "b.dat", "sub" }, Names(fs.ListDirectory(root)));
        Assert.True(fs.DirectoryExists(sub));
        Assert.Equal(5, fs.GetFileLength(fs.CombinePath(sub, "a.txt")));
        // The checksum covers 3 bytes from offset 1 of "hello", that is "ell". The expected value
        // is its MD5 as hex without dashes, compared ignoring case.
        Assert.Equal(BitConverter.ToString(System.Security.Cryptography.MD5.Create().ComputeHash(Encoding.ASCII.GetBytes("ell"))).Replace("-", ""),
            fs.GetFileChecksum(FileChecksumType.MD5, fs.CombinePath(sub, "a.txt"), 1, 3), StringComparer.OrdinalIgnoreCase);
        Assert.Equal("hello", Read(fs, fs.CombinePath(sub, "a.txt")));

        fs.Rename(fs.CombinePath(sub, "a.txt"), fs.CombinePath(sub, "c.txt"));
        Assert.Equal(new[] { "c.txt" }, Names(fs.ListDirectory(sub)));

        DateTime when = new DateTime(2020, 5, 6, 7, 8, 9);
        fs.SetLastWriteTime(fs.CombinePath(sub, "c.txt"), when);
        Assert.Equal(when, fs.GetLastWriteTime(fs.CombinePath(sub, "c.txt")));

        fs.DeleteFile(fs.CombinePath(sub, "c.txt"));
        fs.DeleteDirectory(sub);
        Assert.False(fs.DirectoryExists(sub));

        fs.CreateDirectory(fs.CombinePath(root, "tree"));
        fs.CreateDirectory(fs.CombinePath(root, "tree", "inner"));
        Write(fs, fs.CombinePath(root, "tree", "inner", "x.txt"), "x");
        // The returned statistics count only the one file x.txt, not the two folders removed with
        // it.
        FileSystemTransferStatistics deleted = fs.Delete(fs.CombinePath(root, "tree"));
        Assert.False(fs.DirectoryExists(fs.CombinePath(root, "tree")));
        Assert.Equal(1, deleted.FilesProcessed);
        Assert.Equal(new[] { "b.dat" }, Names(fs.ListDirectory(root)));

        // A clone, as a transfer queue's worker takes, sees a folder renamed on the original.
        FileSystem clone = fs.Clone();
        fs.CreateDirectory(fs.CombinePath(root, "old"));
        Write(fs, fs.CombinePath(root, "old", "y.txt"), "y");
        fs.Rename(fs.CombinePath(root, "old"), fs.CombinePath(root, "new"));
        // The clone was made before "old" existed, yet it must find y.txt under the new name.
        Assert.True(clone.FileExists(fs.CombinePath(root, "new", "y.txt")));
    }

    [Fact]
    public void DiskAttributesAndMissingPath()
    {
        DiskFileSystem fs = new DiskFileSystem();
        string path = Path.Combine(dir, "r.txt");
        Write(fs, path, "x");
        fs.SetAttributes(path, FileAttributes.ReadOnly);
        Assert.True((fs.GetItemInfo(path).Attributes & FileAttributes.ReadOnly) != 0);
        // Clearing the read-only flag lets Dispose delete the folder.
        fs.SetAttributes(path, FileAttributes.Normal);

        // A missing item yields null from GetItemInfo, but listing a missing folder throws, and
        // the disk and memory file systems throw different exception types.
        Assert.Null(fs.GetItemInfo(Path.Combine(dir, "none.txt")));
        Assert.Throws<DirectoryNotFoundException>(() => fs.ListDirectory(Path.Combine(dir, "none")));
        Assert.Throws<FileSystemItemNotFoundException>(() => new MemoryFileSystem().ListDirectory("/none"));
    }

    [Theory]
    [InlineData("disk")]
    [InlineData("memory")]
    public void SearchesWithConditionsAndSorts(string kind)
    {
        var (fs, root) = Make(kind);
        fs.CreateDirectory(fs.CombinePath(root, "d"));
        Write(fs, fs.CombinePath(root, "a.txt"), "1");
        Write(fs, fs.CombinePath(root, "bb.txt"), "22");
        Write(fs, fs.CombinePath(root, "ccc.log"), "333");
        Write(fs, fs.CombinePath(root, "d", "dddd.txt"), "4444");
        fs.SetLastWriteTime(fs.CombinePath(root, "a.txt"), new DateTime(2001, 1, 1));

        // Searches are recursive and return files only, so d/dddd.txt is found but the folder d is
        // not.
        string[] Find(SearchCondition c) => Names(fs.Search(root, true, SearchConditionFileTypes.File, c));

        Assert.Equal(new[] { "a.txt", "bb.txt", "dddd.txt" }, Find(new NameSearchCondition("*.txt")));
        // The mask needs at least one character before the dot. Sizes 1 to 2 keep a.txt (1 byte)
        // and bb.txt (2) and drop dddd.txt (4).
        Assert.Equal(new[] { "a.txt", "bb.txt" }, Find(new NameSearchCondition("?*.t?t") & SearchCondition.SizeInRange(1, 2)));
        // The range includes both ends: bb.txt has 2 bytes and ccc.log has 3.
        Assert.Equal(new[] { "bb.txt", "ccc.log" }, Find(SearchCondition.SizeInRange(2, 3)));
        // Only a.txt was dated 2001; the other files carry the time they were written.
        Assert.Equal(new[] { "a.txt" }, Find(SearchCondition.ModifiedBefore(new DateTime(2010, 1, 1))));
        Assert.Equal(new[] { "a.txt", "ccc.log" }, Find(new NameSearchCondition("*.log") | SearchCondition.SizeEqualTo(1)));
        // The inner condition matches only bb.txt (a .txt file of exactly 2 bytes), so negating it
        // keeps the other three.
        Assert.Equal(new[] { "a.txt", "ccc.log", "dddd.txt" }, Find(new NotSearchCondition(new NameSearchCondition("*.txt") & SearchCondition.SizeInRange(2, 2))));
        SearchCondition small = SearchCondition.SizeInRange(1, 3);
        SearchCondition withoutB = small.ExcludeMasks("bb.txt");
        Assert.Equal(new[] { "bb.txt", "ccc.log" }, Find(small.ExcludeMasks("a.txt")));
        // withoutB was made before the second ExcludeMasks call and still excludes only bb.txt, so
        // neither call changed small.
        Assert.Equal(new[] { "a.txt", "ccc.log" }, Find(withoutB));

        FileInfoCollection list = fs.ListDirectory(root);
        list.Sort(new FileInfoComparer(FileInfoComparisonMethod.Name));
        // Sort reorders the listed collection in place; unlike the file search, the listing
        // includes the folder d.
        Assert.Equal(new[] { "a.txt", "bb.txt", "ccc.log", "d" }, list.Cast<FileInfoBase>().Select(i => i.Name).ToArray());

        // Attributes are set through DiskFileSystem only, and the flag is cleared afterwards so
        // that Dispose can delete the file.
        if (kind == "disk")
        {
            ((DiskFileSystem)fs).SetAttributes(fs.CombinePath(root, "bb.txt"), FileAttributes.ReadOnly);
            Assert.Equal(new[] { "bb.txt" }, Find(new AttributeSearchCondition(FileAttributes.ReadOnly)));
            ((DiskFileSystem)fs).SetAttributes(fs.CombinePath(root, "bb.txt"), FileAttributes.Normal);
        }
    }

    [Fact]
    public void ListDirectoryAsyncCompletesThroughCallback()
    {
        DiskFileSystem fs = new DiskFileSystem();
        Write(fs, Path.Combine(dir, "x.txt"), "x");
        FileInfoCollection result = null;
        object state = null;
        ManualResetEvent done = new ManualResetEvent(false);
        // The test waits up to five seconds for the callback to set the event; UserState carries
        // back the "token" passed as the last argument.
        fs.ListDirectoryAsync(dir, null, 0, (s, e) => { result = e.Result; state = e.UserState; done.Set(); }, "token");
        Assert.True(done.WaitOne(5000));
        Assert.Equal("token", state);
        Assert.Equal(new[] { "x.txt" }, Names(result));
        // CreateDirectoryAsync returns an object whose wait handle signals completion and whose
        // Result is the created path.
        var created = fs.CreateDirectoryAsync(Path.Combine(dir, "made"), null);
        Assert.True(created.AsyncWaitHandle.WaitOne(5000));
        Assert.Equal(Path.Combine(dir, "made"), created.Result);
        fs.CreateDirectory(Path.Combine(dir, "made", "inner"));
        Write(fs, Path.Combine(dir, "made", "inner", "kept.txt"), "k");
        // With false as the second argument the call completes but kept.txt remains, so the
        // folder's contents are not removed.
        Assert.True(fs.DeleteDirectoryAsync(Path.Combine(dir, "made"), false, null, null).AsyncWaitHandle.WaitOne(5000));
        Assert.True(File.Exists(Path.Combine(dir, "made", "inner", "kept.txt")));
    }
}
