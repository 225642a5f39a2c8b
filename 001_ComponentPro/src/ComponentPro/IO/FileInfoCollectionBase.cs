using System;
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace ComponentPro.IO
{
/// <summary>
/// The non-generic view of a FileInfoCollection&lt;TFileInfo&gt;, which supplies every member.
/// </summary>
[Serializable]
public abstract class FileInfoCollection : IEnumerable
{
/// <summary>
/// Internal abstract members keep deriving types inside this assembly.
/// </summary>
internal abstract IEnumerator GetItemEnumerator();
internal abstract bool RemoveItem(FileInfoBase item);
internal abstract void SetItem(int index, FileInfoBase value);
internal abstract FileInfoBase GetItem(int index);
internal abstract FileInfoBase GetItem(string name);

public abstract void Add(FileInfoBase item);
public abstract void AddRange(FileInfoCollection c);
public abstract void AddRange(IEnumerable<FileInfoBase> c);
public abstract void RemoveAt(int index);
public abstract int Count { get; }
public abstract string[] Filter(Regex regExp);
public abstract string[] Filter(string searchPattern, bool caseSensitive);
public abstract string[] Filter(string searchPattern);
public abstract void CopyTo(FileInfoBase[] array, int index);
public abstract int IndexOf(FileInfoBase item);
public abstract void Insert(int index, FileInfoBase item);
public abstract void Clear();
public abstract bool Contains(string name);
public abstract bool Contains(FileInfoBase item);
public abstract int UnfilteredCount { get; set; }
public abstract FileInfoBase[] ToArray();
public abstract void Sort();
public abstract void Sort(IComparer comparer);
public abstract void Sort(int index, int count, IComparer comparer);

/// <summary>
/// Read-only here; items are replaced through SetItem.
/// </summary>
public FileInfoBase this[int index]
{
get
{
return GetItem(index);
}
}

/// <summary>
/// Returns null when no entry has the name.
/// </summary>
public FileInfoBase this[string name]
{
get
{
return GetItem(name);
}
}

/// <summary>
/// The collection can always be changed.
/// </summary>
public bool IsReadOnly
{
get
{
return false;
}
}

/// <summary>
/// Enumeration goes through the derived collection's enumerator.
/// </summary>
IEnumerator IEnumerable.GetEnumerator()
{
return GetItemEnumerator();
}
}

}
