using System;
using System.IO;
using ComponentPro.IO.LongPath;
using Xunit;

public class LongPathTests : IDisposable
{
    private readonly string dir = Path.Combine(Path.GetTempPath(), "longpath-" + Guid.NewGuid().ToString("N"));

    public LongPathTests() { Directory.CreateDirectory(dir); }
    public void Dispose() { Directory.Delete(dir, true); }

    [Fact]
    public void FileInfoReadsCopiesMovesAndDeletes()
    {
        string path = Path.Combine(dir, "a.txt");
        // Disposing the writer flushes "hello" before the length is read.
        using (StreamWriter w = new LongFileInfo(path).CreateText()) w.Write("hello");
        var info = new LongFileInfo(path);
        Assert.True(info.Exists);
        Assert.Equal(5, info.Length);
        Assert.Equal("a.txt", info.Name);
        Assert.True(new LongDirectoryInfo(dir).Exists);

        info.IsReadOnly = true;
        Assert.True(new LongFileInfo(path).IsReadOnly);
        // Cleared so the copy, move and delete below and the cleanup in Dispose can proceed.
        info.IsReadOnly = false;

        LongFileInfo copy = info.CopyTo(Path.Combine(dir, "b.txt"));
        using (StreamReader r = copy.OpenText()) Assert.Equal("hello", r.ReadToEnd());
        copy.MoveTo(Path.Combine(dir, "c.txt"));
        Assert.False(new LongFileInfo(Path.Combine(dir, "b.txt")).Exists);
        new LongFileInfo(Path.Combine(dir, "c.txt")).Delete();
        // Directory.GetFiles returns full paths, so only the original file may remain.
        Assert.Equal(new[] { path }, Directory.GetFiles(dir));
    }

    [Fact]
    public void MissingFileOrDirectoryIsReported()
    {
        var missing = new LongFileInfo(Path.Combine(dir, "none.bin"));
        Assert.False(missing.Exists);
        // Reading the length of a missing file throws, as does deleting it.
        Assert.Throws<FileNotFoundException>(() => missing.Length);
        Assert.Throws<FileNotFoundException>(() => missing.Delete());
        // A directory is not a file, and a file is not a directory.
        Assert.False(new LongFileInfo(dir).Exists);
        File.WriteAllText(Path.Combine(dir, "f"), "");
        Assert.False(new LongDirectoryInfo(Path.Combine(dir, "f")).Exists);
    }
}
