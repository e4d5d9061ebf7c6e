/*
 * Parses localisation text files into a case-insensitive map from field ID to text for one
 * language, and answers lookups against that map. Repeated ReadTexts calls accumulate entries, and
 * a later value replaces an earlier one with the same ID. Clear empties the map before a fresh
 * load.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;


namespace CitiesXL.Content.Texts
{
  public class TextCache
  {
    #region Data


    private static Encoding DefaultEncoding = Encoding.GetEncoding(1252);                   // ANSI


    private string m_Language;


    private Dictionary<string, string> Texts = new Dictionary<string, string>(StringComparer.CurrentCultureIgnoreCase);


    #endregion

    #region Public: Constructor


    public TextCache(string language)
    {
      m_Language = language;
    }


    #endregion

    #region Public: Properties


    public string Language
    {
      get { return m_Language; }
    }


    #endregion

    #region Public: Reading texts


    public void ReadTexts(Stream stream)
    {
      // Key is at line starting with "#FIELD_ID ".
      // Value is all other non-empty line content.
      // Entry ends with the next key line.


      int? fileVersion = null;
      string currentKey = null;
      int lineNumber = 0;
      string currentText = null;
      var streamReader = new StreamReader(stream, DefaultEncoding);


      for( ; ; )
      {
        string line = streamReader.ReadLine();
        lineNumber++;


        if( line == null ) { break; }


        if( line.Length == 0 ) { continue; }


        if( line[0] == '#' )
        {
          // Header line of some sort


          if( line.StartsWith("#FILE_VERSION ") )
          {
            // The number follows the 14-character "#FILE_VERSION " prefix, and int.Parse throws if
            // it is not numeric. Clearing currentKey means the following lines are ignored until
            // the next #FIELD_ID.
            fileVersion = int.Parse(line.Substring(14));
            currentKey = null;
            continue;
          }


          if( line.StartsWith("#FIELD_ID ") )
          {
            // End old value (if any)
            if( currentKey != null )
            {
              if( Texts.ContainsKey(currentKey) )
              {
                Texts[currentKey] = currentText;
              }
              else
              {
                Texts.Add(currentKey, currentText);
              }
            }


            // Begin new value
            currentKey = line.Substring(10);
            // The key is everything after the 10-character "#FIELD_ID " prefix, untrimmed. A key
            // followed by no text lines is stored with a null value.
            currentText = null;
            continue;
          }
        }


        // Other lines starting with '#' reach this point as text. Lines before the first key are
        // dropped. Each text line is trimmed and joined to the previous one with CRLF, so "  Hello
        // " then "World" yields "Hello\r\nWorld".
        if( currentKey != null )
        {
          // Within a key value
          if( currentText != null )
          {
            currentText = currentText + "\r\n" + line.Trim();
          }
          else
          {
            currentText = line.Trim();
          }
        }
      }


      // The last entry has no following key line to close it, so it is stored here once the stream
      // ends.
      if( currentKey != null )
      {
        if( Texts.ContainsKey(currentKey) )
        {
          Texts[currentKey] = currentText;
        }
        else
        {
          Texts.Add(currentKey, currentText);
        }
      }
    }


    #endregion

    #region Public: Getting texts


    public string GetText(string textId)
    {
      if( textId == null )
      {
        return null;
      }


      if( textId.Length == 0 )
      {
        return string.Empty;
      }


      // A leading '&' is stripped, so "&MENU" looks up "MENU". An unknown ID comes back as that
      // stripped ID rather than as null.
      if( textId[0] == '&' )
      {
        textId = textId.Substring(1);
      }


      string text;
      if( Texts.TryGetValue(textId, out text) == false )
      {
        text = textId;
      }


      return text;
    }


    public string GetTextOrDefault(string textId, string defaultText)
    {
      string text;
      // Unlike GetText, this does no '&' stripping, and a null ID makes TryGetValue throw.
      if( Texts.TryGetValue(textId, out text) == false )
      {
        return defaultText;
      }


      return text;
    }


    public bool TryGetText(string textId, out string text)
    {
      return Texts.TryGetValue(textId, out text);
    }


    public void Clear()
    {
      Texts.Clear();
    }


    #endregion
  }
}
