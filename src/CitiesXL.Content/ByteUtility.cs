/*
 * Compares byte arrays element by element and renders byte ranges as uppercase two-digit hex,
 * either separated by spaces (ToString) or packed together (ToStringShort). Each public overload
 * only fills in the start index and count, then hands off to one of two private core loops. When
 * the count is omitted, the range runs to the end of the buffer.
 */
using System.Text;
using System.IO;


namespace CitiesXL.Content
{
  public static class ByteUtility
  {
    #region Public: Data methods


    /// <summary>
    /// Two nulls count as equal and a single null as unequal. Otherwise the lengths must match
    /// before any byte is compared.
    /// </summary>
    public static bool Equals(byte[] bytes1, byte[] bytes2)
    {
      if( bytes1 == null && bytes2 == null ) { return true; }
      if( bytes1 == null || bytes2 == null ) { return false; }
      if( bytes1.Length != bytes2.Length ) { return false; }

      for( int i = 0 ; i < bytes1.Length ; i++ )
      {
        if( bytes1[i] != bytes2[i] ) { return false; }
      }


      return true;
    }


    #endregion

    #region Public: ToString methods


      #region Long


    public static string ToString(byte[] buffer)
    {
      return ToStringCore(buffer, 0, buffer.Length);
    }


    public static string ToString(byte[] buffer, int startIndex)
    {
      return ToStringCore(buffer, startIndex, (buffer.Length - startIndex));
    }


    public static string ToString(byte[] buffer, int startIndex, int length)
    {
      return ToStringCore(buffer, startIndex, length);
    }


      #endregion

      #region Short


    public static string ToStringShort(byte[] buffer)
    {
      return ToStringShortCore(buffer, 0, buffer.Length);
    }


    public static string ToStringShort(byte[] buffer, int startIndex)
    {
      return ToStringShortCore(buffer, startIndex, (buffer.Length - startIndex));
    }


    public static string ToStringShort(byte[] buffer, int startIndex, int length)
    {
      return ToStringShortCore(buffer, startIndex, length);
    }


      #endregion


    #endregion

    #region Private: ToString core methods


    private static string ToStringCore(byte[] buffer, int startIndex, int length)
    {
      // A capacity of three characters per byte covers two hex digits plus a separator. The last
      // byte gets no trailing space, so {0x0A, 0xFF} gives "0A FF".
      var stringWriter = new StringWriter(new StringBuilder(length * 3));


      for( int i = startIndex ; i < (startIndex + length) ; i++ )
      {
        if( i != startIndex ) { stringWriter.Write(' '); }
        stringWriter.Write(buffer[i].ToString("X2"));
      }


      return stringWriter.ToString();
    }


    private static string ToStringShortCore(byte[] buffer, int startIndex, int length)
    {
      // This is the same loop without separators, so {0x0A, 0xFF} gives "0AFF" and two characters
      // per byte is the exact capacity.
      var stringWriter = new StringWriter(new StringBuilder(length * 2));


      for( int i = startIndex ; i < (startIndex + length) ; i++ )
      {
        stringWriter.Write(buffer[i].ToString("X2"));
      }


      return stringWriter.ToString();
    }


    #endregion
  }
}
