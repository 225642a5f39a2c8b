namespace ComponentPro.IO
{



/// <summary>
/// Represents a comparer which calculates a NOT value of another comparers (includes a <see cref="FileComparisonResult.Resumable"/> result for the "equal" comparison).
/// </summary>
/// <seealso cref="FileComparer.Empty"/>
/// <seealso cref="VersionFileComparer"/>
/// <seealso cref="SizeFileComparer"/>
/// <seealso cref="LastWriteTimeFileComparer"/>
/// <seealso cref="AndFileComparer"/>
/// <seealso cref="OrFileComparer"/>
public class NotFileComparer : FileComparer
{
private readonly FileComparer comparer;

///<summary>
/// Initializes a new instance of the <see cref="NotFileComparer"/> class.
///</summary>
///<param name="comparer">The specified comparer.</param>
public NotFileComparer(FileComparer comparer)
{
this.comparer = comparer;
}

///<summary>
/// Compares the specified master file with several target files using a standard comparison logic implementation.
///</summary>
///<param name="masterFile">Reference file</param>
///<param name="targetFiles">Target files to compare to the <paramref name="masterFile"/>.</param>
///<returns>Array of comparison results for the corresponding files.</returns>
public override FileComparisonResult[] Compare(FileInfoBase masterFile, FileInfoBase[] targetFiles)
{
FileComparisonResult[] result;
// The result array has one entry per target file. The inner comparer's result array is read at the
// same indexes, so it must be at least as long.
result = new FileComparisonResult[targetFiles.Length]; // new result
FileComparisonResult[] comparerResult = comparer.Compare(masterFile, targetFiles);
for (int i = 0; i < result.Length; i++)
{
FileComparisonResult comparison = comparerResult[i];
// Equal and Resumable become NotEqual. Every other result becomes Equal, so Resumable
// is treated here as "equal" before being inverted.
if (comparison == FileComparisonResult.Equal || comparison == FileComparisonResult.Resumable) 
result[i] = FileComparisonResult.NotEqual;
else 
result[i] = FileComparisonResult.Equal;
}
return result;
}
}

}
