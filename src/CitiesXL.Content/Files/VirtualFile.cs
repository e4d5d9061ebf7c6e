using System;
using System.IO;

namespace CitiesXL.Content.Files
{
  /// <summary>
  /// Electronic representation of a file within a virtual file system.
  /// Virtual files can be represented as disk files, as files within archives or
  /// other files or as in-memory streams.
  /// </summary>
  public class VirtualFile
  {
    #region Data


    /// <summary>
    /// Capacity 1 because a file usually has a single backing entry. Entries[0] is the primary
    /// source; further entries hold other sources for the same name.
    /// </summary>
    private VirtualFileSystemEntryCollection m_Entries = new VirtualFileSystemEntryCollection(1);


    #endregion
    #region Public: Properties. Inherit property


    /// <summary>
    /// FullName, Length and the path parts dereference Entry and throw when no entry is assigned.
    /// Only QualifiedFullName returns null in that case.
    /// </summary>
    public string FullName
    {
      get { return Entry.FullName; }
    }


    public string DirectoryName
    {
      get { return VirtualPath.GetDirectoryName(Entry.FullName); }
    }


    public string FileName
    {
      get { return VirtualPath.GetFileName(Entry.FullName); }
    }


    public string Extension
    {
      get { return VirtualPath.GetExtension(Entry.FullName); }
    }


    public long Length
    {
      get { return Entry.Length; }
    }


    public string QualifiedFullName
    {
      get
      {
        if( Entry == null ) { return null; }


        return Entry.QualifiedFullName;
      }
    }


    #endregion

    #region Public: Actions


    /// <summary>
    /// Extract the file data stream out of the virtual file system structures.
    /// </summary>
    /// <returns>Stream of this virtual file</returns>
    public Stream OpenRead()
    {
      if( Entry == null ) { throw new InvalidOperationException("No file system entries are assigned to this virtual file."); }

      return Entry.OpenRead();
    }


    public void SaveTo(string fileName)
    {
      using( Stream sourceStream = OpenRead() )
      {
        using( var stream = File.Create(fileName) )
        {
          // The buffer is capped at 4 MiB and shrinks to the file length for small files. For an
          // empty file the buffer has zero length, Read returns 0 and the loop ends at once.
          var buffer = new byte[Math.Min(4 * 1024 * 1024, Length)];


          while( true )
          {
            int bytesRead = sourceStream.Read(buffer, 0, buffer.Length);


            if( bytesRead == 0 ) { break; }


            stream.Write(buffer, 0, bytesRead);
          }
        }
      }
    }


    #endregion

    #region Public: Entry properties


    /// <summary>
    /// System entry (primary resource) that this file is represented with.
    /// </summary>
    public VirtualFileSystemEntry Entry
    {
      get
      {
        // The first entry wins; the result is null when no entry is assigned.
        return( m_Entries.Count > 0 ? m_Entries[0] : null );
      }
    }


    public VirtualFileSystemEntryCollection Entries
    {
      get
      {
        return m_Entries;
      }
    }


    #endregion

    #region Public: Overrides object methods


    /// <summary>
    /// Returns the file name.
    /// </summary>
    public override string ToString()
    {
      return string.Format("{{ \"{0}\" }}", FullName);
    }


    #endregion
  }
}
