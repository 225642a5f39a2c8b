/*
 * Reports an operation the file system cannot perform, always with the NotSupported status and a
 * message naming the operation. The constructors differ in the context they attach: an extra
 * message, a progress item, or a source file.
 */
using System;
using System.Runtime.Serialization;

namespace ComponentPro.IO
{


/// <summary>
/// Represents a file system exception that's raised when trying to access unsupported operation.
/// </summary>
[Serializable]
public class FileSystemNotSupportedException : FileSystemException
{

internal FileSystemNotSupportedException(string operation) : 
base(string.Format("The '{0}' operation is not supported.", operation), FileSystemExceptionStatus.NotSupported) 
{
}

/// <summary>
/// With a null operation the message stands alone; otherwise it follows the standard text after a
/// space, so "Rename" and "x" give "The 'Rename' operation is not supported. x".
/// </summary>
internal FileSystemNotSupportedException(string operation, string message) : 
base(operation == null ? message : string.Format("The '{0}' operation is not supported.", operation) + " " + message, FileSystemExceptionStatus.NotSupported)
{
}


internal FileSystemNotSupportedException(string operation, ProgressFileItem progressItem) : 
base(string.Format("The '{0}' operation is not supported.", operation), null, FileSystemExceptionStatus.NotSupported, false, progressItem) 
{
}

internal FileSystemNotSupportedException(string operation, FileInfoBase sourceFile) : 
base(string.Format("The '{0}' operation is not supported.", operation), null, FileSystemExceptionStatus.NotSupported, sourceFile, null) 
{
}

protected FileSystemNotSupportedException(SerializationInfo info, StreamingContext context) : 
base(info, context)
{
}

}

}
