/*
 * Contract for file systems that can set disk-style attributes on an item given by path or
 * FileInfoBase, directly or through an AsyncOperation; plus a per-item search callback returning a
 * SearchAction.
 */
namespace ComponentPro.IO {
    public interface IDiskCompatibleFileSystem {
        void SetAttributes(FileInfoBase info, System.IO.FileAttributes attributes);
        void SetAttributes(string file, System.IO.FileAttributes attributes);
        void SetAttributesSync(string file, System.IO.FileAttributes attributes, System.ComponentModel.AsyncOperation asyncOp);
        void SetAttributesSync(FileInfoBase file, System.IO.FileAttributes attributes, System.ComponentModel.AsyncOperation asyncOp);
    }

    public delegate SearchAction FileFoundDelegate(FileInfoBase f);
}
