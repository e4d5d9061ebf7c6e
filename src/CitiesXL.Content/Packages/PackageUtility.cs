/*
 * Reads package indexes and extracts their entries to disk. GetPackageEntries opens a
 * PackageReader, returns its entry list and disposes the reader; the extraction methods build on
 * it, either writing entries of one package through a fixed buffer, merging every .pak and .patch
 * file in a folder so later files replace earlier entries of the same name, or finding one entry
 * by a package::entry name. GetOutputFileName keeps extracted paths inside the chosen output
 * directory.
 */
using Lannevan.IO;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;

namespace CitiesXL.Content.Packages
{
	public static class PackageUtility
	{
		public static readonly int MagicNumber = 0x4B50434D;
		public static readonly byte[] DefaultEncryptionKey = new byte[]
		{
			0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00,
			0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00,
		};
		public static readonly int DefaultPackageVersion = 3;
		public static readonly int DefaultPackageVersionBuild = 373;

		public static ReadOnlyCollection<PackageEntryInfo> GetPackageEntries(string packageFileName)
		{
			using (PackageReader reader = new PackageReader(packageFileName))
			{
				return reader.Entries;
			}
		}

		public static ReadOnlyCollection<PackageEntryInfo> GetPackageEntries(Stream stream)
		{
			return GetPackageEntries(stream, null, true);
		}

		public static ReadOnlyCollection<PackageEntryInfo> GetPackageEntries(Stream stream, string streamName, bool leaveOpen)
		{
			using (PackageReader reader = new PackageReader(stream, streamName, leaveOpen))
			{
				return reader.Entries;
			}
		}

		public static ReadOnlyCollection<PackageEntryInfo> GetPackageEntries(PackageEntryInfo entry)
		{
			// Reads a package nested inside another entry and sets ContainerEntry on every
			// sub-entry to that outer entry.
			ReadOnlyCollection<PackageEntryInfo> subEntries = GetPackageEntries(entry.OpenRead(), null, false);
			foreach (PackageEntryInfo subEntry in subEntries)
				subEntry.ContainerEntry = entry;

			return subEntries;
		}

		delegate void ExtractPackageAction(string fileName, string outputDirectoryName);

		public static void ExtractPackage(string fileName, string outputDirectoryName)
		{
			// Extract package
			using (PackageReader packageReader = new PackageReader(fileName))
			{
				byte[] buffer = new byte[32 * 1024];
				
				foreach (PackageEntryInfo entry in packageReader.Entries)
				{
					// Entries at offset 0 carrying UnknownOption_0x1 are skipped, and so are
					// entries without the Compressed flag, so only compressed entries are written.
					if (entry.Offset == 0 && (entry.Options & PackageEntryOptions.UnknownOption_0x1) == PackageEntryOptions.UnknownOption_0x1)
						continue;

					if ((entry.Options & PackageEntryOptions.Compressed) != PackageEntryOptions.Compressed)
						continue;

					string localFileName = GetOutputFileName(outputDirectoryName, entry.FullName);
					
					string localDirectoryName = Path.GetDirectoryName(localFileName);
					if (!Directory.Exists(localDirectoryName))
						Directory.CreateDirectory(localDirectoryName);

					using (Stream unpackedStream = entry.OpenRead())
					{
						using (FileStream fileStream = File.Create(localFileName))
						{
							// The file is sized to LengthUnpacked up front and filled in 32 KiB
							// reads: for 70000 bytes that is 32768, 32768 and 4464, and a stream
							// that ends early throws EndOfStreamException.
							fileStream.SetLength(entry.LengthUnpacked);
							int lengthCurrent = entry.LengthUnpacked;
							
							do
							{
								int lengthRequested = Math.Min(buffer.Length, lengthCurrent);
								int lengthRead = unpackedStream.Read(buffer, 0, lengthRequested);

								if (lengthRead == 0)
									throw new EndOfStreamException();

								fileStream.Write(buffer, 0, lengthRead);

								lengthCurrent -= lengthRead;
							}
							while (lengthCurrent > 0);
						}
					}
				}
			}
		}

		internal static string GetOutputFileName(string outputDirectoryName, string entryName)
		{
			// An empty output name means the current directory. The resolved path must start with
			// the base plus one separator, so "ui/a.dds" under "out" passes, while "../a.dds" or a
			// rooted name elsewhere resolves outside and throws InvalidDataException.
			string baseDirectoryName = Path.GetFullPath(string.IsNullOrEmpty(outputDirectoryName) ? "." : outputDirectoryName);
			string fileName = Path.GetFullPath(Path.Combine(baseDirectoryName, entryName));
			// Trimming before appending one separator gives the same prefix whether or not the
			// base ends with a slash, and the separator stops a sibling such as "out2" from
			// matching "out".
			string prefix = baseDirectoryName.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;

			if (!fileName.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
				throw new InvalidDataException(string.Format("Package entry name points outside the output directory. Name: {0}", entryName));

			return fileName;
		}

		public static void ExtractAllPackages(string directoryName, string outputDirectoryName)
		{
			if (!Directory.Exists(directoryName))
				throw new DirectoryNotFoundException(string.Format("Could not find directory. Directory: {0}", directoryName));
			
			List<string> packageFileNames = new List<string>();
			packageFileNames.AddRange(Directory.GetFiles(directoryName, "*.pak", SearchOption.TopDirectoryOnly));
			packageFileNames.AddRange(Directory.GetFiles(directoryName, "*.patch", SearchOption.TopDirectoryOnly));
			// Sorting sets the override order: entries from files later in the sorted list replace
			// earlier ones with the same name, compared ignoring case.
			packageFileNames.Sort();

			Dictionary<string, PackageEntryInfo> allEntries = new Dictionary<string, PackageEntryInfo>(StringComparer.CurrentCultureIgnoreCase);

			// Get all entries.
			foreach (string packageFileName in packageFileNames)
			{
				ReadOnlyCollection<PackageEntryInfo> entries = GetPackageEntries(packageFileName);

				foreach (PackageEntryInfo entry in entries)
				{
					if (allEntries.ContainsKey(entry.FullName))
						allEntries[entry.FullName] = entry;
					else
						allEntries.Add(entry.FullName, entry);
				}
			}

			List<PackageEntryInfo> uniqueAllEntries = new List<PackageEntryInfo>(allEntries.Count);

			foreach (PackageEntryInfo entry in allEntries.Values)
			{
				uniqueAllEntries.Add(entry);
			}

			// Finding no entries means nothing is extracted and the output directory is not
			// touched here.
			if (uniqueAllEntries.Count == 0)
				return;

			#region Extract Entries to Directory
			
			foreach (PackageEntryInfo entry in uniqueAllEntries)
			{
				entry.ExtractToDirectory(outputDirectoryName);
			}
			
			#endregion
		}

		public static void SetDefaultVersions(Package package)
		{
			// Applies the defaults to the package's DataCurrent record.
			SetDefaultVersions(package.DataCurrent);
		}

		public static void SetDefaultVersions(PackageInfo package)
		{
			package.Version = DefaultPackageVersion;
			package.VersionBuild = DefaultPackageVersionBuild;
		}
		
		delegate void ExtractToFileDelegate(string fileName);

		public static void ExtractToFile(string qualifiedFullName, string targetFileName)
		{
			if (qualifiedFullName == null)
				throw new ArgumentNullException("qualifiedFullName");

			if (targetFileName == null)
				throw new ArgumentNullException("targetFileName");

			// The name splits at the first "::", so "data.pak::ui/a.dds" opens data.pak and looks
			// for "ui/a.dds".
			int index = qualifiedFullName.IndexOf("::");
			
			if (index == -1)
				throw new ArgumentException("Name is not a qualified fullname.");

			string packageFileName = qualifiedFullName.Substring(0, index);
			string fullName  = qualifiedFullName.Substring(index + 2);
			
			PackageEntryInfo entry = null;
			
			foreach (PackageEntryInfo localEntry in GetPackageEntries(packageFileName))
			{
				// This match is case-sensitive and ordinal, unlike the name comparisons in
				// ExtractAllPackages, and the first match wins.
				if (localEntry.FullName.Equals(fullName))
				{
					entry = localEntry;
					break;
				}
			}

			if (entry == null)
				throw new ApplicationException(string.Format("Could not find asset \"{0}\" within package \"{1}\".", fullName, packageFileName));

			entry.ExtractToFile(targetFileName);
		}

		public static void ExtractToDirectory(string qualifiedFullName, string targetDirectoryName)
		{
			if (qualifiedFullName == null)
				throw new ArgumentNullException("qualifiedFullName");

			if (targetDirectoryName == null)
				throw new ArgumentNullException("targetDirectoryName");

			// The parsing and lookup match ExtractToFile; only the final extraction call differs.
			int index = qualifiedFullName.IndexOf("::");
			
			if (index == -1)
				throw new ArgumentException("Name is not a qualified fullname.");

			string packageFileName = qualifiedFullName.Substring(0, index);
			string fullName  = qualifiedFullName.Substring(index + 2);
			
			PackageEntryInfo entry = null;
			
			foreach (PackageEntryInfo localEntry in GetPackageEntries(packageFileName))
			{
				if (localEntry.FullName.Equals(fullName))
				{
					entry = localEntry;
					break;
				}
			}

			if (entry == null)
				throw new ApplicationException(string.Format("Could not find asset \"{0}\" within package \"{1}\".", fullName, packageFileName));

			entry.ExtractToDirectory(targetDirectoryName);
		}
	}
}
