/*
 * Describes one stored entry of a package: where its bytes lie (Offset, Length), how long they are
 * once unpacked, its flags and its path. It can open the entry's bytes either raw or decompressed,
 * and can extract them to a file. The container is either the package file on disk or, when
 * ContainerEntry is set, that entry's decoded stream, so entries can nest.
 */
using System;
using System.IO;
using System.IO.Compression;
using CitiesXL.Content.Files;
using Lannevan.IO;

namespace CitiesXL.Content.Packages {
	public class PackageEntryInfo {
		public string PackageFileName {
			get {
				return m_PackageFileName;
			}
			set {
				m_PackageFileName = value;
			}
		}
		private string m_PackageFileName;

		/// <summary>
		/// When set, Offset is measured inside the stream that ContainerEntry.OpenRead returns,
		/// instead of inside the package file.
		/// </summary>
		public PackageEntryInfo ContainerEntry {
			get {
				return m_ContainerEntry;
			}
			set {
				m_ContainerEntry = value;
			}
		}
		PackageEntryInfo m_ContainerEntry;

		public int Length {
			get {
				return m_Length;
			}
			set {
				m_Length = value;
			}
		}
		private int m_Length;

		public int LengthUnpacked {
			get {
				return m_LengthUnpacked;
			}
			set {
				m_LengthUnpacked = value;
			}
		}
		private int m_LengthUnpacked;

		public int Offset {
			get {
				return m_Offset;
			}
			set {
				m_Offset = value;
			}
		}
		private int m_Offset;

		public string FullName {
			get {
				return m_FullName;
			}
			set {
				m_FullName = value;
			}
		}
		private string m_FullName;

		/// <summary>
		/// Extension, DirectoryName and FileName are computed from FullName on each access, so they
		/// follow any change to FullName.
		/// </summary>
		public string Extension {
			get {
				return VirtualPath.GetExtension(FullName);
			}
		}

		public string DirectoryName {
			get {
				return VirtualPath.GetDirectoryName(FullName);
			}
		}

		public string FileName {
			get {
				return VirtualPath.GetFileName(FullName);
			}
		}

		public int Ordinal {
			get {
				return m_Ordinal;
			}
			set {
				m_Ordinal = value;
			}
		}
		private int m_Ordinal;

		public PackageEntryOptions Options {
			get {
				return m_Options;
			}
			set {
				m_Options = value;
			}
		}
		private PackageEntryOptions m_Options;

		/// <summary>
		/// Setting true or false changes only the Compressed bit and keeps every other option flag.
		/// </summary>
		public bool IsCompressed {
			get {
				return (Options & PackageEntryOptions.Compressed) == PackageEntryOptions.Compressed;
			}
			set {
				if (value) {
					Options |= PackageEntryOptions.Compressed;
				} else {
					Options &= ~PackageEntryOptions.Compressed;
				}
			}
		}

		public Stream OpenReadRaw() {
			return OpenReadRaw(false);
		}

		/// <summary>
		/// Returns exactly Length stored bytes from Offset without decompressing, so for a
		/// compressed entry the result includes the two bytes that OpenRead skips.
		/// </summary>
		public Stream OpenReadRaw(bool leaveOpen) {
			Stream fileStream = OpenContainerStream();
			fileStream.Position = Offset;

			return new PartialStream(fileStream, Length, false);
		} // OpenReadRaw ()

		public Stream OpenRead() {
			return OpenRead(false);
		} // OpenRead ()

		private Stream OpenContainerStream() {
			if (ContainerEntry != null) {
				return ContainerEntry.OpenRead();
			} else {
				return File.Open(PackageFileName, FileMode.Open, FileAccess.Read, FileShare.Read);
			}
		} // OpenContainerStream ()

		public Stream OpenRead(bool leaveOpen) {
			Stream stream = OpenContainerStream();

			// Compressed data starts two bytes after Offset, so both the start position and the
			// length move by 2 before the raw deflate data is handed to DeflateStream.
			if (IsCompressed) {
				stream.Position = Offset + 2;
				stream = new PartialStream(stream, Length - 2, false);
				stream = new DeflateStream(stream, CompressionMode.Decompress);
			} else {
				stream.Position = Offset;
				stream = new PartialStream(stream, Length, false);
			}

			return stream;
		} // OpenRead ()

		public void ExtractToDirectory(string directoryName) {
			// The buffer size is LengthUnpacked clamped to 1024..32768; for example, 300 gives
			// 1024, 5000 gives 5000 and 100000 gives 32768.
			ExtractToFile(PackageUtility.GetOutputFileName(directoryName, FullName), Math.Min(short.MaxValue + 1, Math.Max(1024, LengthUnpacked)));
		} // ExtractToDirectory (directoryName)

		public void ExtractToFile(string fileName) {
			ExtractToFile(fileName, Math.Min(short.MaxValue + 1, Math.Max(1024, LengthUnpacked)));
		} // ExtractToFile (fileName)

		public void ExtractToFile(string fileName, int bufferSize) {
			if (bufferSize < 1) throw new ArgumentOutOfRangeException("bufferSize");

			string directoryName = Path.GetDirectoryName(fileName);
			// Creates any missing parent folders; a bare file name has an empty directory part and
			// skips this.
			if (!String.IsNullOrEmpty(directoryName) && !Directory.Exists(directoryName)) Directory.CreateDirectory(directoryName);

			using (Stream targetStream = File.Create(fileName)) {
				using (Stream sourceStream = OpenRead()) {
					// Presizes the target to the expected unpacked length before copying.
					targetStream.SetLength(LengthUnpacked);
					byte[] buffer = new byte[bufferSize];
					int byteCount;
					// The loop stops once Read returns 0; writing that final zero-length chunk has
					// no effect on the file.
					while (true) {
						byteCount = sourceStream.Read(buffer, 0, buffer.Length);
						targetStream.Write(buffer, 0, byteCount);
						if (byteCount == 0) break;
					}
				} // using (source)
			} // using (target)
		} // ExtractToFile (fileName, bufferSize)

		public byte[] HashBytes {
			get {
				return m_HashBytes;
			}
			set {
				m_HashBytes = value;
			}
		}
		private byte[] m_HashBytes;

		/// <summary>
		/// For example, package "a.pak" and entry "x/y.dat" give "a.pak::x/y.dat".
		/// </summary>
		public string QualifiedFullName {
			get {
				return PackageFileName + "::" + FullName;
			}
		}

		public override string ToString() {
			return String.Format("{{ \"{0}\" }}", QualifiedFullName);
		} // ToString ()

		/// <summary>
		/// HashBytes is cloned so that the copy owns its own array, while ContainerEntry is shared
		/// by reference with the original.
		/// </summary>
		public PackageEntryInfo Copy() {
			PackageEntryInfo instance = new PackageEntryInfo();
			instance.m_HashBytes = (byte[])m_HashBytes.Clone();
			instance.m_Length = m_Length;
			instance.m_LengthUnpacked = m_LengthUnpacked;
			instance.m_FullName = m_FullName;
			instance.m_Offset = m_Offset;
			instance.m_Options = m_Options;
			instance.m_Ordinal = m_Ordinal;
			instance.m_PackageFileName = m_PackageFileName;
			instance.m_ContainerEntry = m_ContainerEntry;
			return instance;
		} // Copy ()
	}
}
