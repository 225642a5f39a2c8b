/*
 * Keeps an ordered list of file entries next to a hashtable that maps each name to the first entry
 * indexed under it, so lookups by position use the list and lookups by name use the table. Add and
 * AddRange accept repeated names and keep only the first in the name table, while Insert and the
 * indexer setter reject a name already indexed. The add, remove, total-size, text-filter and sort
 * methods lock the list object, which SyncRoot also returns for callers that need to coordinate
 * with them. Serialization writes only the list and rebuilds the name table on load.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.Serialization;
using System.Security.Permissions;
using System.Text.RegularExpressions;

namespace ComponentPro.IO
{



[Serializable]
public class FileInfoCollection<TFileInfo> : FileInfoCollection, IList<TFileInfo>, ISerializable where TFileInfo : FileInfoBase
{

/// <summary>
/// Stored and returned by UnfilteredCount only; nothing here updates it, and GetObjectData does not
/// write it.
/// </summary>
private int unfilteredCount;
/// <summary>
/// Holds one entry per name, the first one indexed, so it can hold fewer entries than the list when
/// names repeat.
/// </summary>
private readonly Hashtable itemsByName = new Hashtable();
/// <summary>
/// Ordered entries with duplicates allowed; this object is also the lock the synchronized methods
/// enter.
/// </summary>
private readonly System.Collections.ArrayList itemList = new System.Collections.ArrayList();

/// <summary>
/// Static in a generic class, so one name comparer is shared by every collection with the same
/// TFileInfo type; it is created on the first sort that needs it.
/// </summary>
private static FileInfoComparer defaultComparer;

public FileInfoCollection() 
{
}

/// <summary>
/// Used only by Clone, which passes in the copied list and table as this instance's storage.
/// </summary>
private FileInfoCollection(System.Collections.ArrayList itemList, Hashtable itemsByName) 
{
this.itemsByName = itemsByName;
this.itemList = itemList;
}

/// <summary>
/// Rebuilds the name table from the deserialized list, keeping the first entry for each name, the
/// same way Add indexes.
/// </summary>
public FileInfoCollection(SerializationInfo info, StreamingContext context) 
{
itemsByName = new Hashtable();
itemList = (System.Collections.ArrayList) info.GetValue("itemList", typeof(System.Collections.ArrayList));
for(int i=0; i < itemList.Count; i++) 
{
TFileInfo file = (TFileInfo) itemList[i];
string name = file.Name;
if (!itemsByName.Contains(name)) 
itemsByName.Add(name, file);
}
}

[SecurityPermission(SecurityAction.Demand, SerializationFormatter = true)]
public void GetObjectData(SerializationInfo info, StreamingContext context) 
{
// Only the list is written; the name table is rebuilt by the serialization constructor and
// UnfilteredCount is not kept.
info.AddValue("itemList", itemList);
}

public FileInfoCollection<TFileInfo> Clone() 
{
// ArrayList.Clone and Hashtable.Clone are shallow, so the copy gets its own list and table but
// shares the entry objects.
return new FileInfoCollection<TFileInfo>((System.Collections.ArrayList) itemList.Clone(), (Hashtable) itemsByName.Clone());
}

internal override System.Collections.IEnumerator GetItemEnumerator() 
{
return itemList.GetEnumerator();
}

public IEnumerator<TFileInfo> GetEnumerator() 
{
// Wraps the untyped list enumerator so it yields TFileInfo values.
return EnumeratorConverter.Convert<TFileInfo>(itemList.GetEnumerator());
}

public IEnumerator GetEnumerator(int index, int count)
{
return itemList.GetEnumerator(index, count);
}

public virtual object SyncRoot
{
get
{
// This is the same object every locked method enters, so an outside lock on it keeps those methods
// out until released.
return itemList;
}
}


public override void Add(FileInfoBase item) 
{
System.Collections.ArrayList lockCol;
System.Threading.Monitor.Enter(lockCol = itemList);
try 
{
// The null check runs inside the lock; the finally block still releases the lock when it throws.
if (item == null) 
throw new ArgumentNullException("item");
itemList.Add(item);
string name = item.Name;
// A repeated name still goes into the list, but the name table keeps pointing at the earlier
// entry.
if (!itemsByName.Contains(name)) 
itemsByName.Add(name, item);
}
finally 
{
System.Threading.Monitor.Exit(lockCol);
}
}

public void Add(TFileInfo item) 
{
System.Collections.ArrayList lockCol;
System.Threading.Monitor.Enter(lockCol = itemList);
try 
{
if (item == null) 
throw new ArgumentNullException("item");
itemList.Add(item);
string name = item.Name;
if (!itemsByName.Contains(name)) 
itemsByName.Add(name, item);
}
finally 
{
System.Threading.Monitor.Exit(lockCol);
}
}

/// <summary>
/// Indexes a non-null entry under its name unless that name is already indexed.
/// </summary>
private void IndexByName(FileInfoBase item) 
{
if (item != null && !itemsByName.Contains(item.Name)) 
itemsByName.Add(item.Name, item);
}

/// <summary>
/// The AddRange overloads append to the list and index each entry whose name is not yet in the name
/// index, as Add does.
/// </summary>
public override void AddRange(FileInfoCollection c) 
{
System.Collections.ArrayList lockCol;
System.Threading.Monitor.Enter(lockCol = itemList);
try 
{
if (c == null) 
throw new ArgumentNullException("c");
for (int i = 0; i < c.Count; i++) 
{
FileInfoBase item = c.GetItem(i);
itemList.Add(item);
IndexByName(item);
}
}
finally 
{
System.Threading.Monitor.Exit(lockCol);
}
}

public override void AddRange(IEnumerable<FileInfoBase> c) 
{
System.Collections.ArrayList lockCol;
System.Threading.Monitor.Enter(lockCol = itemList);
try 
{
if (c == null) 
throw new ArgumentNullException("c");
foreach (FileInfoBase fileInfoBase in c) 
{
itemList.Add(fileInfoBase);
IndexByName(fileInfoBase);
}
}
finally 
{
System.Threading.Monitor.Exit(lockCol);
}
}

public void AddRange(IEnumerable<TFileInfo> c) 
{
System.Collections.ArrayList lockCol;
System.Threading.Monitor.Enter(lockCol = itemList);
try 
{
if (c == null) 
throw new ArgumentNullException("c");
foreach (TFileInfo file in c) 
{
itemList.Add(file);
IndexByName(file);
}
}
finally 
{
System.Threading.Monitor.Exit(lockCol);
}
}

internal override bool RemoveItem(FileInfoBase item) 
{
System.Collections.ArrayList lockCol;
System.Threading.Monitor.Enter(lockCol = itemList);
try 
{
if (item == null) 
throw new ArgumentNullException("item");
// Returns false without touching the table when the entry is not in the list; otherwise the name
// key is removed along with the first equal list entry.
if (!itemList.Contains(item)) 
return false;
itemsByName.Remove(item.Name);
itemList.Remove(item);
return true;
}
finally 
{
System.Threading.Monitor.Exit(lockCol);
}
}

public bool Remove(TFileInfo item) 
{
return RemoveItem((FileInfoBase) item);
}

public bool Remove(string name) 
{
System.Collections.ArrayList lockCol;
System.Threading.Monitor.Enter(lockCol = itemList);
try 
{
if (name == null) 
throw new ArgumentNullException("name");
// The lookup goes through the table, so only the entry indexed under this name is removed; an
// unknown name gives null and the method returns false.
TFileInfo file = (TFileInfo) itemsByName[name];
if (file == null) 
return false;
itemList.Remove(file);
itemsByName.Remove(name);
return true;
}
finally 
{
System.Threading.Monitor.Exit(lockCol);
}
}

public override void RemoveAt(int index) 
{
System.Collections.ArrayList lockCol;
System.Threading.Monitor.Enter(lockCol = itemList);
try 
{
if (index < 0 || index >= itemList.Count) 
throw new ArgumentOutOfRangeException("index", index, "Argument is out of range of valid values.");
// Monitor is reentrant, so Remove can enter the lock this method already holds.
Remove((TFileInfo) itemList[index]);
}
finally 
{
System.Threading.Monitor.Exit(lockCol);
}
}

public override int Count
{
get
{
return itemList.Count;
}
}


/// <summary>
/// A name that is already indexed is rejected, even when it belongs to the entry being replaced.
/// The old entry's name is removed from the index when it maps to the replaced entry.
/// </summary>
internal override void SetItem(int index, FileInfoBase value) 
{
if (value == null) 
throw new ArgumentNullException("value");
string name = value.Name;
if (itemsByName.ContainsKey(name)) 
throw new ArgumentException(string.Format("FileInfoCollection already contains file '{0}'.", name));
FileInfoBase old = (FileInfoBase) itemList[index];
if (old != null && itemsByName[old.Name] == (object) old) 
itemsByName.Remove(old.Name);
itemList[index] = value;
itemsByName[name] = value;
}

internal override FileInfoBase GetItem(int index) 
{
return (FileInfoBase) itemList[index];
}

internal override FileInfoBase GetItem(string name) 
{
return (FileInfoBase) itemsByName[name];
}

public new TFileInfo this[int index]
{
get
{
return (TFileInfo) itemList[index];
}
set
{
SetItem(index, value);
}
}

public new TFileInfo this[string name]
{
get
{
return (TFileInfo) itemsByName[name];
}
}

public long GetTotalSize() 
{
System.Collections.ArrayList lockCol;
System.Threading.Monitor.Enter(lockCol = itemList);
try 
{
// Only entries whose IsFile is true add their Length; for example, files of 100 and 50 bytes plus
// a directory give 150.
long totalLength = 0;
for (int i = 0; i < itemList.Count; i++) 
{
TFileInfo file = (TFileInfo) itemList[i];
if (file.IsFile) 
totalLength += file.Length;
}
return totalLength;
}
finally 
{
System.Threading.Monitor.Exit(lockCol);
}
}

public override string[] Filter(Regex regExp) 
{
if (regExp == null) 
throw new ArgumentNullException("regExp");
System.Collections.ArrayList lst = new System.Collections.ArrayList();
System.Collections.ArrayList lockCol;
System.Threading.Monitor.Enter(lockCol = itemList);
try 
{
for (int i = 0; i < itemList.Count; i++) 
{
TFileInfo file = (TFileInfo) itemList[i];
string name = file.Name;
// Regex.Match finds the pattern anywhere in the name unless the pattern anchors itself; matching
// names come back in list order, once per entry.
if (regExp.Match(name).Success) 
lst.Add(name);
}
}
finally 
{
System.Threading.Monitor.Exit(lockCol);
}
return (string[]) lst.ToArray(typeof(string));
}

public override string[] Filter(string searchPattern, bool caseSensitive) 
{
if (searchPattern == null) 
throw new ArgumentNullException("searchPattern");
// An empty mask is rejected before conversion, as is a mask holding any of
// FileSystemPath.InvalidMaskChars.
if (searchPattern.Length == 0) 
throw new ArgumentException(string.Format("Argument cannot be empty."), "searchPattern");
if (searchPattern.IndexOfAny(FileSystemPath.InvalidMaskChars) >= 0) 
throw new ArgumentException("Illegal characters in mask.", "searchPattern");
Regex regExp = FileSystemPath.MaskToRegex(searchPattern, caseSensitive);
return Filter(regExp);
}

public override string[] Filter(string searchPattern) 
{
// Mask matching defaults to case-insensitive.
return Filter(searchPattern, false);
}

public TFileInfo[] Filter(SearchCondition searchConditions) 
{
List<TFileInfo> lst = new List<TFileInfo>();
for (int i = 0; i < itemList.Count; i++) 
{
TFileInfo file = (TFileInfo) itemList[i];
// A null condition keeps every entry.
if (searchConditions == null || searchConditions.Matches(file)) 
lst.Add(file);
}
return lst.ToArray();
}

public void CopyTo(Array array, int index) 
{
itemList.CopyTo(array, index);
}

public void CopyTo(TFileInfo[] array, int index) 
{
itemList.CopyTo(array, index);
}

public override void CopyTo(FileInfoBase[] array, int index) 
{
itemList.CopyTo(array, index);
}

public override int IndexOf(FileInfoBase item) 
{
return itemList.IndexOf(item);
}

public int IndexOf(TFileInfo item) 
{
return itemList.IndexOf(item);
}

public override void Insert(int index, FileInfoBase item) 
{
if (item == null) 
throw new ArgumentNullException("item");
string name = item.Name;
// Unlike Add, Insert refuses a name already in the table, so this path never adds a second entry
// with that name.
if (itemsByName.Contains(name)) 
throw new ArgumentException(string.Format("FileInfoCollection already contains file '{0}'.", name));
itemList.Insert(index, item);
if (!itemsByName.ContainsKey(name)) 
itemsByName.Add(name, item);
}

public void Insert(int index, TFileInfo item) 
{
if (item == null) 
throw new ArgumentNullException("item");
string name = item.Name;
if (itemsByName.Contains(name)) 
throw new ArgumentException(string.Format("FileInfoCollection already contains file '{0}'.", name));
itemList.Insert(index, item);
if (!itemsByName.ContainsKey(name)) 
itemsByName.Add(name, item);
}


public override void Clear() 
{
itemList.Clear();
itemsByName.Clear();
}

public bool Contains(TFileInfo item) 
{
return itemList.Contains(item);
}

/// <summary>
/// Name lookup uses the table; the FileInfoBase and TFileInfo overloads scan the list by equality
/// instead.
/// </summary>
public override bool Contains(string name) 
{
return itemsByName.ContainsKey(name);
}

public override bool Contains(FileInfoBase item) 
{
return itemList.Contains(item);
}

[Browsable(false)]
[EditorBrowsable(EditorBrowsableState.Never)]
public override int UnfilteredCount
{
get
{
return unfilteredCount;
}
set
{
unfilteredCount = value;
}
}

public override FileInfoBase[] ToArray() 
{
// Builds a TFileInfo array and returns it as FileInfoBase[], which array covariance allows.
TFileInfo[] array = new TFileInfo[itemList.Count];
for (int i = 0; i < itemList.Count; i++) 
array[i] = (TFileInfo) itemList[i];
return array;
}

public override void Sort() 
{
System.Collections.ArrayList lockCol;
System.Threading.Monitor.Enter(lockCol = itemList);
try 
{
if (defaultComparer == null) 
defaultComparer = new FileInfoComparer(FileInfoComparisonMethod.Name);
itemList.Sort(defaultComparer);
}
finally 
{
System.Threading.Monitor.Exit(lockCol);
}
}

public override void Sort(System.Collections.IComparer comparer) 
{
// A null comparer falls back to the shared name comparer, as the parameterless Sort uses.
if (comparer == null) 
{
if (defaultComparer == null) 
defaultComparer = new FileInfoComparer(FileInfoComparisonMethod.Name);
comparer = defaultComparer;
}
System.Collections.ArrayList lockCol;
System.Threading.Monitor.Enter(lockCol = itemList);
try 
{
itemList.Sort(comparer);
}
finally 
{
System.Threading.Monitor.Exit(lockCol);
}
}

public override void Sort(int index, int count, System.Collections.IComparer comparer) 
{
if (comparer == null) 
{
if (defaultComparer == null) 
defaultComparer = new FileInfoComparer(FileInfoComparisonMethod.Name);
comparer = defaultComparer;
}
System.Collections.ArrayList lockCol;
System.Threading.Monitor.Enter(lockCol = itemList);
try 
{
// Sorts only count entries starting at index; the name table needs no update because it maps names
// to entries, not positions.
itemList.Sort(index, count, comparer);
}
finally 
{
System.Threading.Monitor.Exit(lockCol);
}
}
}

}
