/*
 * Base class for a file seen through the virtual file system: subclasses supply the virtual
 * FullName, a QualifiedFullName, Length and OpenRead, and the directory, file name and extension
 * are computed from FullName through VirtualPath. ExtensionEquals compares extensions ignoring
 * case under the current culture.
 */
using System;
using System.IO;

namespace CitiesXL.Content.Files
{
	public abstract class VirtualFileSystemEntry
	{
		public abstract string FullName
		{
			get;
		}

		public virtual string DirectoryName
		{
			get
			{
				return VirtualPath.GetDirectoryName(FullName);
			}
		}

		public virtual string FileName
		{
			get
			{
				return VirtualPath.GetFileName(FullName);
			}
		}

		public virtual string Extension
		{
			get
			{
				return VirtualPath.GetExtension(FullName);
			}
		}

		public bool ExtensionEquals(string extension)
		{
			return string.Equals(Extension, extension, StringComparison.CurrentCultureIgnoreCase);
		}

		public abstract string QualifiedFullName
		{
			get;
		}

		public abstract long Length
		{
			get;
		}

		public override string ToString()
		{
			return string.Format("{{ \"{0}\" }}", this.QualifiedFullName);
		}

		public abstract Stream OpenRead();
	}
}
