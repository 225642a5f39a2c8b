namespace ComponentPro.IO
{



/// <summary>
/// Represents a logical AND comparison of several file comparers.
/// </summary>
/// <seealso cref="FileComparer.Empty"/>
/// <seealso cref="VersionFileComparer"/>
/// <seealso cref="SizeFileComparer"/>
/// <seealso cref="LastWriteTimeFileComparer"/>
/// <seealso cref="OrFileComparer"/>
/// <seealso cref="NotFileComparer"/>
public class AndFileComparer : FileComparer
{

private readonly FileComparer[] comparers;

///<summary>
/// Initializes a new instance of the <see cref="AndFileComparer"/> class.
///</summary>
///<param name="comparers">List of comparers to combine. This array can be empty, but he references cannot be <b>null</b>.</param>
public AndFileComparer(params FileComparer[] comparers)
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
// Entries start at the enum's default value. A target file that no comparer rates keeps that
// value, and so does every target when the comparer array is empty.
FileComparisonResult[] result = new FileComparisonResult[targetFiles.Length];
// don't stop comparison if at least one comparator returns value that's not equal
for (int i = 0; i < comparers.Length; i++)
{
FileComparer comparer = comparers[i];
FileComparisonResult[] comparerResults = comparer.Compare(masterFile, targetFiles);
for (int j = 0; j < result.Length; j++)
{
// Priority order is NotEqual, then Resumable, then Equal. A later Equal never lowers an earlier
// NotEqual or Resumable.
switch (comparerResults[j])
{
case FileComparisonResult.NotEqual:
result[j] = FileComparisonResult.NotEqual;
break;
case FileComparisonResult.Resumable:
// Inside a switch, continue moves on to the next target file, which leaves NotEqual in place.
if (result[j] == FileComparisonResult.NotEqual) continue;
result[j] = FileComparisonResult.Resumable;
break;
case FileComparisonResult.Equal:
if (result[j] != FileComparisonResult.NotEqual && result[j] != FileComparisonResult.Resumable)
result[j] = FileComparisonResult.Equal;
break;
}
}
}
return result;
}
}

}
