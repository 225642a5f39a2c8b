/*
 * Matches an item that has at least one of the given attributes; the one-argument constructor
 * applies it to every file type.
 */
using System;
using System.IO;

namespace ComponentPro.IO
{
    public class AttributeSearchCondition : SearchCondition
    {
        private readonly FileAttributes fileAttributes;

        public AttributeSearchCondition(FileAttributes attributes) : this(attributes, SearchConditionFileTypes.Any)
        {
        }

        public AttributeSearchCondition(FileAttributes attributes, SearchConditionFileTypes fileType) : base(fileType)
        {
            fileAttributes = attributes;
        }

        public override bool Matches(FileInfoBase file)
        {
            if (file == null) throw new ArgumentNullException("file");
            // Any shared flag is enough: Hidden|ReadOnly matches a file that is only ReadOnly,
            // while an empty attribute set matches nothing.
            return (file.Attributes & Attributes) != 0;
        }

        public FileAttributes Attributes
        {
            get { return fileAttributes; }
        }
    }
}
