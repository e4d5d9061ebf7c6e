/*
 * Keeps one TextCache per language in a static case-insensitive dictionary and routes every lookup
 * to it, using DefaultLanguage when no language is given. Caches are created empty on first
 * request. Until CacheAllTexts has run, lookups therefore return the ID itself, the default text,
 * or false. CacheAllTexts clears a language's cache and refills it from the matching files of a
 * virtual file system.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Text;
using CitiesXL.Content.Files;

namespace CitiesXL.Content.Texts
{
  public static class TextManager
  {
    #region Data


    private static Encoding DefaultEncoding = Encoding.GetEncoding(1252);                   // ANSI
    private static Dictionary<string, TextCache> Texts = new Dictionary<string, TextCache>(1, StringComparer.CurrentCultureIgnoreCase);


    private static string m_DefaultLanguage = GetSystemLanguage();


    #endregion


    public static string GetText(string textId)
    {
      return GetText(textId, DefaultLanguage);
    }


    public static string GetText(string textId, string language)
    {
      TextCache textCache = GetTextCache(language);


      return textCache.GetText(textId);
    }


    private static TextCache GetTextCache(string language)
    {
      TextCache textCache;
      // An empty cache is created and registered on first use. A null language makes TryGetValue
      // throw.
      if( Texts.TryGetValue(language, out textCache) == false )
      {
        textCache = new TextCache(language);


        Texts.Add(language, textCache);
      }


      return textCache;
    }


    public static string GetTextOrDefault(string textId, string defaultText)
    {
      return GetTextOrDefault(textId, defaultText, DefaultLanguage);
    }


    public static string GetTextOrDefault(string textId, string defaultText, string language)
    {
      TextCache textCache = GetTextCache(language);


      return textCache.GetTextOrDefault(textId, defaultText);
    }


    public static bool TryGetText(string textId, out string text)
    {
      return TryGetText(textId, DefaultLanguage, out text);
    }


    public static bool TryGetText(string textId, string language, out string text)
    {
      TextCache textCache = GetTextCache(language);


      return textCache.TryGetText(textId, out text);
    }


    public static void CacheAllTexts(VirtualFileSystem vfs, string language)
    {
      TextCache textCache = GetTextCache(language);
      textCache.Clear();


      // For language "de", this selects files in "data/localization/de" that end in ".de",
      // compared case-insensitively. Files are read in the order vfs.Files yields them, so a later
      // file wins when IDs repeat.
      string directoryName = "data/localization/" + language;
      string extension = "." + language;


      foreach( VirtualFile virtualFile in vfs.Files )
      {
        if( string.Equals(virtualFile.DirectoryName, directoryName, StringComparison.CurrentCultureIgnoreCase) &&
            string.Equals(virtualFile.Extension, extension, StringComparison.CurrentCultureIgnoreCase) )
        {
          using( Stream stream = virtualFile.OpenRead() )
          {
            textCache.ReadTexts(stream);
          }
        }
      }
    }


    public static string DefaultLanguage
    {
      get { return m_DefaultLanguage; }


      set
      {
        // Null and empty strings are rejected. Any other string is accepted, even one that has no
        // cache or files yet.
        if( value == null )
        {
          throw new ArgumentNullException();
        }


        if( value.Length == 0 )
        {
          throw new ArgumentOutOfRangeException();
        }


        m_DefaultLanguage = value;
      }
    }


    public static string GetSystemLanguage()
    {
      // Only German, English and French are recognised. Any other two-letter culture code, such as
      // "es", falls back to "en".
      string language = System.Globalization.CultureInfo.CurrentCulture.TwoLetterISOLanguageName;


      if( !( string.Equals(language, "de", StringComparison.CurrentCultureIgnoreCase) ||
             string.Equals(language, "en", StringComparison.CurrentCultureIgnoreCase) ||
             string.Equals(language, "fr", StringComparison.CurrentCultureIgnoreCase) ) )
      {
        // Default
        language = "en";
      }


      return language;
    }
  }
}
