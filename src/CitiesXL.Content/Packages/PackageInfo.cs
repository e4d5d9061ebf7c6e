/*
 * Serializable record of a package file's header values: the file name, the position and length of
 * its index, the entry count and two version numbers. Copy returns a new instance with all six
 * fields carried across.
 */
using System;

namespace CitiesXL.Content.Packages
{
	[Serializable]
	public class PackageInfo
	{
		private string m_FileName;
		private int m_IndexOffset;
		private int m_IndexLength;
		private int m_EntryCount;
		/// <summary>
		/// PackageUtility.SetDefaultVersions fills Version and VersionBuild from its defaults.
		/// </summary>
		private int m_Version;
		private int m_VersionBuild;

		public string FileName
		{
			get { return m_FileName; }
			set { m_FileName = value; }
		}

		public int IndexOffset
		{
			get { return m_IndexOffset; }
			set { m_IndexOffset = value; }
		}

		public int IndexLength
		{
			get { return m_IndexLength; }
			set { m_IndexLength = value; }
		}

		public int EntryCount
		{
			get { return m_EntryCount; }
			set { m_EntryCount = value; }
		}

		public int Version
		{
			get { return m_Version; }
			set { m_Version = value; }
		}

		public int VersionBuild
		{
			get { return m_VersionBuild; }
			set { m_VersionBuild = value; }
		}

		public PackageInfo Copy()
		{
			PackageInfo instance = new PackageInfo();

			instance.m_EntryCount = m_EntryCount;
			instance.m_FileName = m_FileName;
			instance.m_IndexLength = m_IndexLength;
			instance.m_IndexOffset = m_IndexOffset;
			instance.m_Version = m_Version;
			instance.m_VersionBuild = m_VersionBuild;

			return instance;
		}
	}
}
