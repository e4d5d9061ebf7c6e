/*
 * A TextWriter that passes its output, flushes, closes and disposal on to every writer in its
 * Writers collection, in collection order, so one stream of text reaches several targets. Writers
 * can also be added after construction through the public collection.
 */
using System.IO;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Text;


namespace Lannevan.IO
{
  public class SplittingTextWriter : TextWriter
  {
    private Collection<TextWriter> m_Writers = new Collection<TextWriter>();


    #region Constructor/destructor


    public SplittingTextWriter()
    {
    }


    public SplittingTextWriter(params TextWriter[] writers) : this((IEnumerable<TextWriter>) writers)
    {
    }


    public SplittingTextWriter(IEnumerable<TextWriter> writers)
    {
      // A null sequence leaves the writer with no targets. Null elements are added as they are.
      if( writers != null )
      {
        foreach( TextWriter writer in writers )
        {
          this.Writers.Add(writer);
        }
      }
    }


    #endregion


    #region Properties


    public override Encoding Encoding
    {
      get
      {
        // Reports the first writer's encoding, or Encoding.Default when there are no writers.
        // Other writers may use different encodings.
        if( Writers.Count > 0 )
        {
          return Writers[0].Encoding;
        }


        return Encoding.Default;
      }
    }


    public Collection<TextWriter> Writers
    {
      get { return m_Writers; }
    }


    #endregion


    public override void Write(string value)
    {
      foreach( TextWriter writer in Writers )
      {
        writer.Write(value);
      }
    }


    public override void Write(char value)
    {
      foreach( TextWriter writer in Writers )
      {
        writer.Write(value);
      }
    }


    public override void WriteLine()
    {
      foreach( TextWriter writer in Writers )
      {
        writer.WriteLine();
      }
    }


    public override void Flush()
    {
      foreach( TextWriter writer in Writers )
      {
        writer.Flush();
      }
    }


    public override void Close()
    {
      foreach( TextWriter writer in Writers )
      {
        writer.Close();
      }
    }


    /// <summary>
    /// Disposes every target writer whether or not disposing is true, so this writer owns the
    /// lifetime of its targets.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
      foreach( TextWriter writer in Writers )
      {
        writer.Dispose();
      }
    }


    public override void WriteLine(string value)
    {
      foreach( TextWriter writer in Writers )
      {
        writer.WriteLine(value);
      }
    }
  }
}
