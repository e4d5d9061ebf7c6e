/*
 * Tracks edits to one package entry against its original record. A loaded entry starts Unchanged
 * and reads from the original PackageEntryInfo; setters call BeginChange, which copies the
 * original and switches to Changed so edits land in the copy. CommitChanges promotes the copy to
 * be the original, CancelChanges drops it, and a disk file named by SetFile is what Extract copies
 * instead of the packed data.
 */
using System;
using System.Text;
using System.IO;

namespace CitiesXL.Content.Packages
{
	public class PackageEntry
	{
		private PackageEntryInfo m_Data;
		private PackageEntryInfo m_DataOriginal;
		private ItemState m_State;
		private string m_HashString;
		private string m_NewFileName;

		public PackageEntry()
		{
			// A new entry has no original; DataCurrent returns this blank record, and BeginChange
			// leaves it alone because the state is not Unchanged.
			this.State = ItemState.New;
			m_Data = new PackageEntryInfo();
		}

		public PackageEntry(PackageEntryInfo entryInfo)
		{
			this.State = ItemState.Unchanged;
			m_DataOriginal = entryInfo;
			m_Data = null;
		}

		public PackageEntryInfo DataCurrent
		{
			get
			{
				if (State == ItemState.Unchanged)
					return m_DataOriginal;
				else
					return m_Data;
			}
		}

		public PackageEntryInfo DataNew
		{
			get
			{
				return m_Data;
			}
		}

		public PackageEntryInfo DataOriginal
		{
			get
			{
				return m_DataOriginal;
			}
			set
			{
				m_DataOriginal = value;
			}
		}

		public ItemState State
		{
			get
			{
				return m_State;
			}
			set
			{
				m_State = value;
			}
		}

		public bool IsNew
		{
			get
			{
				return State == ItemState.New;
			}
		}

		public bool IsChanged
		{
			get
			{
				return State == ItemState.Changed;
			}
		}

		public string Name
		{
			get
			{
				return DataCurrent.FullName;
			}
			set
			{
				// The comparison ignores case, so renaming "a.dds" to "A.dds" changes nothing and
				// leaves the state as it was.
				if (!string.Equals(value, DataCurrent.FullName, StringComparison.CurrentCultureIgnoreCase))
				{
					// BeginChange must run before the write; otherwise an Unchanged entry would
					// write straight into DataOriginal and CancelChanges could not undo it.
					BeginChange();
					DataCurrent.FullName = value;
				}
			}
		}

		public int Offset
		{
			get
			{
				return DataCurrent.Offset;
			}
			set
			{
				if (value != DataCurrent.Offset)
				{
					BeginChange();
					DataCurrent.Offset = value;
				}
			}
		}

		public int Length
		{
			get
			{
				return DataCurrent.Length;
			}
			set
			{
				if (value != DataCurrent.Length)
				{
					BeginChange();
					DataCurrent.Length = value;
				}
			}
		}

		public int LengthUnpacked
		{
			get
			{
				return DataCurrent.LengthUnpacked;
			}
			set
			{
				if (value != DataCurrent.LengthUnpacked)
				{
					BeginChange();
					DataCurrent.LengthUnpacked = value;
				}
			}
		}

		public int Ordinal
		{
			get
			{
				return DataCurrent.Ordinal;
			}
			set
			{
				if (value != DataCurrent.Ordinal)
				{
					BeginChange();
					DataCurrent.Ordinal = value;
				}
			}
		}

		public byte[] Hash
		{
			get
			{
				return DataCurrent.HashBytes;
			}
			set
			{
				// Unlike the other setters, this marks the entry changed even when the same bytes
				// are assigned, and it clears the cached text so HashString rebuilds it.
				BeginChange();

				DataCurrent.HashBytes = value;
				
				m_HashString = null;
			}
		}

		public string HashString
		{
			get
			{
				if (m_HashString == null && Hash != null)
				{
					// Each byte becomes two uppercase hex digits, so { 0x0A, 0xFF } gives "0AFF";
					// the result is cached until Hash is set again.
					StringBuilder hashString = new StringBuilder(40);

					foreach (byte @byte in Hash)
					{
						hashString.Append(@byte.ToString("X2"));
					}

					m_HashString = hashString.ToString();
				}

				return m_HashString;
			}
		}

		public PackageEntryOptions Options
		{
			get
			{
				return this.DataCurrent.Options;
			}
			set
			{
				if (value != this.DataCurrent.Options)
				{
					this.BeginChange();
					this.DataCurrent.Options = value;
				}
			}
		}

		public bool IsCompressed
		{
			get
			{
				return this.DataCurrent.IsCompressed;
			}
			set
			{
				if (value != this.DataCurrent.IsCompressed)
				{
					this.BeginChange();
					this.DataCurrent.IsCompressed = value;
				}
			}
		}

		public void BeginChange()
		{
			if (State == ItemState.Unchanged)
			{
				m_Data = m_DataOriginal.Copy();
				
				State = ItemState.Changed;
			}
		}

		public void CancelChanges()
		{
			if (State == ItemState.Changed)
			{
				// A New entry stays New with its data kept; only the copy made by BeginChange is
				// thrown away.
				m_Data = null;
				
				State = ItemState.Unchanged;
			}

			m_NewFileName = null;
		}

		public void CommitChanges()
		{
			if (State == ItemState.Changed || State == ItemState.New)
			{
				// m_Data and m_DataOriginal now refer to the same record; the next BeginChange
				// copies it again before any edit.
				m_DataOriginal = m_Data;

				State = ItemState.Unchanged;
			}
			else if (State == ItemState.Deleted)
			{
				State = ItemState.Detached;
			}

			m_NewFileName = null;
		}

		public void ResetFile()
		{
			if (m_NewFileName != null)
				m_NewFileName = null;
		}

		public void SetFile(string newFileName)
		{
			BeginChange();

			this.m_NewFileName = newFileName;
			LengthUnpacked = (int)new FileInfo(newFileName).Length;
		}

		public void SetFile(string newFileName, string name)
		{
			BeginChange();

			this.m_NewFileName = newFileName;
			Name = name;
		}

		public string NewFileName
		{
			get
			{
				return m_NewFileName;
			}
		}

		public void Extract(string fileName)
		{
			if (NewFileName == null)
			{
				DataCurrent.ExtractToFile(fileName);
			}
			else
			{
				using (FileStream sourceFile = File.OpenRead(NewFileName))
				{
					using (FileStream targetFile = File.Create(fileName))
					{
						// The buffer is at most 4 MiB and no larger than the source, so an empty
						// source gives a zero-length buffer, the first Read returns 0 and an empty
						// target is written.
						byte[] buffer = new byte[Math.Min(4194304, sourceFile.Length)];

						while (true)
						{
							int count = sourceFile.Read(buffer, 0, buffer.Length);

							if (count == 0)
								break;

							targetFile.Write(buffer, 0, count);
						}
					}
				}
			}
		}
	}
}
