namespace ComponentPro.IO
{


/// <summary>
/// Represents a logical OR comparison of several file comparisons.
/// </summary>
/// <seealso cref="FileComparer.Empty"/>
/// <seealso cref="VersionFileComparer"/>
/// <seealso cref="SizeFileComparer"/>
/// <seealso cref="LastWriteTimeFileComparer"/>
/// <seealso cref="AndFileComparer"/>
/// <seealso cref="NotFileComparer"/>
public class OrFileComparer : FileComparer
{
private readonly FileComparer[] comparers;

///<summary>
/// Initializes a new instance of the <see cref="OrFileComparer"/> class.
///</summary>
///<param name="comparers">List of comparers to combine. This array can be empty, but he references cannot be <b>null</b>.</param>
public OrFileComparer(params FileComparer[] comparers)
{
this.comparers = comparers;
}

///<summary>
/// Compares the specified master file with several target files using a standard comparison logic implementation.
///</summary>
///<param name="masterFile">Reference file</param>
///<param name="targetFiles">Target files to compare to the <paramref name="masterFile"/>.</param>
///<returns>Array of comparison results for the corresponding files.</returns>
public override FileComparisonResult[] Compare(FileInfoBase masterFile, FileInfoBase[] targetFiles)
{
// Entries start at NotEqual and are raised only when a comparer reports Equal or Resumable.
FileComparisonResult[] result = new FileComparisonResult[targetFiles.Length];
for (int j = 0; j < result.Length; j++)
result[j] = FileComparisonResult.NotEqual;
for (int i = 0; i < comparers.Length; i++)
{
FileComparer comparer = comparers[i];
FileComparisonResult[] comparerResults = comparer.Compare(masterFile, targetFiles);
for (int j = 0; j < result.Length; j++)
{
switch (comparerResults[j])
{
// Equal from any comparer wins, so a later Resumable never overwrites an
// earlier Equal. NotEqual from a comparer never changes the entry.
case FileComparisonResult.Equal:
result[j] = FileComparisonResult.Equal;
break;
case FileComparisonResult.Resumable:
if (result[j] != FileComparisonResult.Equal)
result[j] = FileComparisonResult.Resumable; break;
}
}
}
return result;
}
}
}
