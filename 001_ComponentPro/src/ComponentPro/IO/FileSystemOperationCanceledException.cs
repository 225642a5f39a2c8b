using System;
using System.Runtime.Serialization;

namespace ComponentPro.IO
{
/// <summary>
/// Represents an exception that's raised when operation is canceled (see <see cref="OperationProgress.Cancel"/> method).
/// </summary>
[Serializable]
public class FileSystemOperationCanceledException : FileSystemException
{

/// <summary>
/// This is the only overload that lets the caller choose the status; the others always use
/// OperationCanceled.
/// </summary>
internal FileSystemOperationCanceledException(string message, FileSystemExceptionStatus status, FileInfoBase file) :  
base(message, null, status, true, file, null) 
{
}

/// <summary>
/// A null progress item leaves both the source and the destination file null. Otherwise both files
/// come from the progress item.
/// </summary>
internal FileSystemOperationCanceledException(string message, ProgressFileItem progressItem) : 
base(message, null, FileSystemExceptionStatus.OperationCanceled, true, progressItem == null ? null : progressItem.SourceFileInfo, progressItem == null ? null : progressItem.DestinationFileInfo) 
{
}

///<summary>
/// Initializes a new instance of the <see cref="FileSystemOperationCanceledException"/> class with a specified error message and a reference to the inner exception that is the cause of this exception.
///</summary>
///<param name="message">The error message that explains the reason for the exception. </param>
///<param name="file">The <see cref="FileInfoBase"/> object that exception is related to.</param>
public FileSystemOperationCanceledException(string message, FileInfoBase file) : 
base(message, null, FileSystemExceptionStatus.OperationCanceled, true, file, null) 
{
}

protected FileSystemOperationCanceledException(SerializationInfo info, StreamingContext context) : 
base(info, context)
{
}
}
}
