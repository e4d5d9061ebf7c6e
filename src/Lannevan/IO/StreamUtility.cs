using System;
using System.IO;


namespace Lannevan.IO
{
  public static class StreamUtility
  {
    #region PipeAll method for stream types


    /// <summary>Reads all bytes from <paramref name="inputStream"/> and writes them to the file <paramref name="fileName"/>.</summary>
    public static void PipeAll(Stream inputStream, string fileName)
    {
      if( inputStream == null ) { throw new ArgumentNullException("inputStream"); }
      if( fileName == null ) { throw new ArgumentNullException("fileName"); }


      // File.Create overwrites an existing file. The input stream is left open.
      using( Stream outputStream = File.Create(fileName) )
      {
        PipeAllCore(inputStream, outputStream);
      }
    }


    /// <summary>Reads all bytes from <paramref name="inputStream"/> and writes them to <paramref name="outputStream"/>.</summary>
    public static void PipeAll(Stream inputStream, Stream outputStream)
    {
      if( inputStream == null ) { throw new ArgumentNullException("inputStream"); }
      if( outputStream == null ) { throw new ArgumentNullException("outputStream"); }


      PipeAllCore(inputStream, outputStream);
    }


    /// <summary>Reads all bytes from <paramref name="inputStream"/> and writes them to <paramref name="outputStream"/>.</summary>
    public static void PipeAll(Stream inputStream, Stream outputStream, byte[] buffer)
    {
      if( inputStream == null ) { throw new ArgumentNullException("inputStream"); }
      if( outputStream == null ) { throw new ArgumentNullException("outputStream"); }


      PipeAllCore(inputStream, outputStream, buffer);
    }


    private static void PipeAllCore(Stream inputStream, Stream outputStream)
    {
      // A new 32 KB buffer is made on each call. Use the buffer overload to reuse one.
      byte[] buffer = new byte[32 * 1024];


      PipeAllCore(inputStream, outputStream, buffer);
    }


    private static void PipeAllCore(Stream inputStream, Stream outputStream, byte[] buffer)
    {
      int bytesRead;


      do
      {
        bytesRead = inputStream.Read(buffer, 0, buffer.Length);
        // Copying starts at the input's current position. Short reads keep the loop going, and
        // only a read of 0 bytes (end of stream) ends it. The final zero-length Write does
        // nothing.
        outputStream.Write(buffer, 0, bytesRead);
      }
      while( bytesRead != 0 );
    }


    #endregion
  }
}
