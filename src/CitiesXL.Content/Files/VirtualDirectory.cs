/*
 * Holds the directory and file model of a virtual file system. A VirtualDirectory keeps child
 * directories in a VirtualDirectoryCollection and files in a VirtualFileDictionary keyed by each
 * file's FullName, while listing subdirectories is handed to the owning VirtualFileSystem by path.
 * RealVirtualFileSystemEntry binds a file on disk to a slash-separated virtual name, and a lookup
 * that misses raises VirtualFileSystemException with the NotFound error.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;

namespace CitiesXL.Content.Files
{
	public class VirtualDirectoryCollection : Collection<VirtualDirectory>
	{
		private List<VirtualDirectory> InnerList;

		public VirtualDirectoryCollection()
			: base(new List<VirtualDirectory>())
		{
			InnerList = (List <VirtualDirectory>) this.Items;
		}

		public VirtualDirectoryCollection(IEnumerable<VirtualDirectory> directories)
			: base(Fill(directories))
		{
		}

		/// <summary>
		/// Copies the sequence into a new list, sizing it up front when the source is an IList, so
		/// later changes to the source do not reach this collection.
		/// </summary>
		static private IList<VirtualDirectory> Fill(IEnumerable<VirtualDirectory> directories)
		{
			IList<VirtualDirectory> directoryList = directories as IList<VirtualDirectory>;
			List<VirtualDirectory> directoryListCopy;
			
			if (directoryList != null)
				directoryListCopy = new List<VirtualDirectory>(directoryList.Count);
			else
				directoryListCopy = new List<VirtualDirectory>();

			foreach (VirtualDirectory directory in directories)
			{
				directoryListCopy.Add(directory);
			}

			return directoryListCopy;
		}
	}
	
	public class VirtualFileDictionary : KeyedCollection<string, VirtualFile>
	{
		/// <summary>
		/// Keys compare with the current culture ignoring case, so "UI/a.dds" and "ui/a.dds" are
		/// the same file and adding both throws.
		/// </summary>
		public VirtualFileDictionary()
			: base(StringComparer.CurrentCultureIgnoreCase)
		{
		}

		protected override string GetKeyForItem(VirtualFile item)
		{
			return item.FullName;
		}

		public VirtualFile GetFile(string fullName)
		{
			VirtualFile file;

			if (!TryGetFile(fullName, out file))
				throw VirtualFileSystemException.CreateNotFound(fullName);

			return file;
		}

		public bool TryGetFile(string fullName, out VirtualFile file)
		{
			// KeyedCollection creates its lookup dictionary only when the first item is added, so
			// Dictionary is null on an empty collection and must not be touched.
			if (this.Count == 0)
			{
				file = null;
				return false;
			}
			else
				return this.Dictionary.TryGetValue(fullName, out file);
		}
	}

	public class RealVirtualFileSystemEntry : VirtualFileSystemEntry
	{
		public RealVirtualFileSystemEntry(string fileName, string virtualFullName)
			: this(new FileInfo(fileName), virtualFullName)
		{
		}

		public RealVirtualFileSystemEntry(FileInfo fileInfo, string virtualFullName)
		{
			if (fileInfo == null)
				throw new ArgumentNullException("fileInfo");

			if (virtualFullName == null)
				throw new ArgumentNullException("virtualFullName");

			if (virtualFullName.Length == 0)
				throw new ArgumentException("Argument cannot be an empty string.", "virtualFullName");

			// Backslashes become forward slashes, so "maps\city.dat" is stored as "maps/city.dat";
			// the disk path in fileInfo is kept as given.
			m_FullName = virtualFullName.Replace('\\', '/');
			m_FileInfo = fileInfo;
		}

		private FileInfo m_FileInfo;
		public FileInfo FileInfo
		{
			get
			{
				return m_FileInfo;
			}
		}

		private string m_FullName;
		public override string FullName
		{
			get
			{
				return m_FullName;
			}
		}

		public override long Length
		{
			get
			{
				return m_FileInfo.Length;
			}
		}

		/// <summary>
		/// The qualified name is the absolute disk path from FileInfo, while FullName stays the
		/// virtual name.
		/// </summary>
		public override string QualifiedFullName
		{
			get
			{
				return m_FileInfo.FullName;
			}
		}

		public override Stream OpenRead()
		{
			return m_FileInfo.OpenRead();
		}
	}

	public class VirtualDirectory
	{
		public static VirtualDirectory CreateVirtual(VirtualFileSystem fileSystem, string directoryName)
		{
			if (fileSystem == null)
				throw new ArgumentNullException("fileSystem");

			if (directoryName == null)
				throw new ArgumentNullException("directoryName");

			// Trimming whitespace and then slashes turns "/maps/" into "maps"; a name made only of
			// slashes trims to empty and becomes the root "/".
			directoryName = VirtualPath.Normalize(directoryName).Trim().Trim(new char[] { '/' });
			
			if (directoryName.Length == 0)
				directoryName = "/";

			return new VirtualDirectory()
			{
				FileSystem = fileSystem,
				FullName = directoryName,
				IsVirtual = true
			};
		}

		protected internal VirtualDirectory()
		{
		}

		private string m_FullName;
		public string FullName
		{
			get
			{
				return m_FullName;
			}
			set
			{
				// Setting FullName also derives IsRootDirectory and Name; Name is the text after
				// the last '/', so "maps/city" gives "city", a name with no slash is kept whole,
				// and "/" gives an empty Name. A null value fails at value.Length.
				m_FullName = value;
				m_IsRootDirectory = (value == "/") || (value.Length == 0);
				m_Name = value.Substring(value.LastIndexOf("/") + 1);
			}
		}

		private string m_Name;
		public string Name
		{
			get
			{
				return m_Name;
			}
		}

		private bool m_IsVirtual;
		public bool IsVirtual
		{
			get
			{
				return m_IsVirtual;
			}
			protected set
			{
				m_IsVirtual = value;
			}
		}

		private VirtualFileSystem m_FileSystem;
		public VirtualFileSystem FileSystem
		{
			get
			{
				return m_FileSystem;
			}
			set
			{
				m_FileSystem = value;
			}
		}

		private bool m_IsRootDirectory;
		public bool IsRootDirectory
		{
			get
			{
				return m_IsRootDirectory;
			}
			protected set
			{
				m_IsRootDirectory = value;
			}
		}

		/// <summary>
		/// The listing is not taken from Directories; it asks the owning FileSystem by FullName, so
		/// FileSystem must be set first.
		/// </summary>
		public IEnumerable<VirtualDirectory> GetDirectories()
		{
			return this.FileSystem.GetDirectories(this.FullName);
		}

		private VirtualDirectoryCollection m_Directories = new VirtualDirectoryCollection();
		private VirtualFileDictionary m_Files = new VirtualFileDictionary();
		private VirtualDirectory m_ParentDirectory;
		public VirtualDirectory ParentDirectory
		{
			get { return m_ParentDirectory; }
			set { m_ParentDirectory = value; }
		}

		public VirtualDirectoryCollection Directories
		{
			get
			{
				// A null assigned through the setter is replaced by a fresh empty collection on
				// the next read, so this getter does not return null.
				if (m_Directories == null)
					m_Directories = new VirtualDirectoryCollection();

				return m_Directories;
			}
			set
			{
				m_Directories = value;
			}
		}

		public VirtualFileDictionary Files
		{
			get
			{
				return m_Files;
			}
		}

		public override string ToString()
		{
			return string.Format("{{ \"{0}\" }}", FullName);
		}
	}

	[Serializable]
	public class VirtualFileSystemException  : Exception
	{
		/// <summary>
		/// Constructors that take no VirtualFileSystemError leave Error at the enum's default
		/// value.
		/// </summary>
		private VirtualFileSystemError m_Error;
		/// <summary>
		/// Builds the exception with the NotFound error and the missing name in its message;
		/// VirtualFileDictionary.GetFile throws it.
		/// </summary>
		public static VirtualFileSystemException CreateNotFound(string name)
		{
			return new VirtualFileSystemException(VirtualFileSystemError.NotFound, string.Format("Could not find virtual file system entry. Name: \"{0}\"", name));
		}

		public VirtualFileSystemException() { }

		public VirtualFileSystemException(string message) : base(message) { }
		public VirtualFileSystemException(string message, Exception inner) : base(message, inner) { }

		protected VirtualFileSystemException(
		  System.Runtime.Serialization.SerializationInfo info,
		  System.Runtime.Serialization.StreamingContext context)
			: base(info, context) { }

		public VirtualFileSystemException(VirtualFileSystemError error)
		{
			m_Error = error;
		}

		public VirtualFileSystemException(VirtualFileSystemError error, string message)
			: base(message)
		{
			m_Error = error;
		}

		public VirtualFileSystemError Error
		{
			get
			{
				return m_Error;
			}
		}
	}
}
