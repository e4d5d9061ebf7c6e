/*
 * Command-line tool that reads the first argument as a command word and runs the matching work on
 * packages, game directories, texts or installation values. Each command passes its work to the
 * package, virtual file system and text helpers and returns 0 on success, except that analyze
 * returns 1 when the package is not valid. Any exception is caught in Main, printed to standard
 * error as one message line and turned into exit code 1. Arguments that match no command print the
 * usage text and also return 1.
 */
using System;
using System.IO;
using CitiesXL.Content;
using CitiesXL.Content.Files;
using CitiesXL.Content.Packages;
using CitiesXL.Content.Texts;
using Lannevan.IO;


namespace cxlUnpack
{
  public static class Program
  {
    #region Public: Start


    public static int Main(string[] args)
    {
      try
      {
        // Each branch needs both the command word and an exact argument count, so a known command
        // with the wrong count falls through to usage.
        if( args.Length == 2 && args[0] == "list" )
        {
          return List(args[1]);
        }

        if( args.Length == 3 && args[0] == "unpack" )
        {
          // An existing directory is unpacked package by package; any other path is treated as a
          // single package file.
          if( Directory.Exists(args[1]) )
          {
            PackageUtility.ExtractAllPackages(args[1], args[2]);
          }
          else
          {
            PackageUtility.ExtractPackage(args[1], args[2]);
          }

          return 0;
        }

        if( args.Length == 3 && args[0] == "extract" )
        {
          PackageUtility.ExtractToFile(args[1], args[2]);
          return 0;
        }

        if( ( args.Length == 2 || args.Length == 3 ) && args[0] == "analyze" )
        {
          return Analyze(args[1], args.Length == 3 ? args[2] : null);
        }

        if( args.Length == 3 && args[0] == "pack" )
        {
          return Pack(args[1], args[2]);
        }

        if( args.Length == 2 && args[0] == "files" )
        {
          return Files(args[1]);
        }

        if( ( args.Length == 3 || args.Length == 4 ) && args[0] == "text" )
        {
          // The language is the optional fourth argument, otherwise TextManager.DefaultLanguage.
          string language = args.Length == 4 ? args[3] : TextManager.DefaultLanguage;

          // Texts must be cached from the game directory for this language before GetText can
          // resolve the id.
          TextManager.CacheAllTexts(new VirtualFileSystem(args[1]), language);
          Console.WriteLine(TextManager.GetText(args[2], language));
          return 0;
        }

        if( args.Length == 1 && args[0] == "install" )
        {
          Console.WriteLine("InstallationDirectoryName: {0}", Utility.InstallationDirectoryName);
          Console.WriteLine("InstallationId: {0}", Utility.InstallationId);
          Console.WriteLine("InstallationLanguage: {0}", Utility.InstallationLanguage);
          Console.WriteLine("InstallationLanguageSelected: {0}", Utility.InstallationLanguageSelected);
          return 0;
        }
      }
      catch( Exception exception )
      {
        Console.Error.WriteLine("Error: " + exception.Message);
        return 1;
      }

      Console.Error.WriteLine("Usage: cxlUnpack COMMAND ...");
      Console.Error.WriteLine("  list <package>");
      Console.Error.WriteLine("  unpack <package> <outputDirectory>");
      Console.Error.WriteLine("  unpack <packagesDirectory> <outputDirectory>");
      Console.Error.WriteLine("  extract <package>::<entryName> <targetFile>");
      Console.Error.WriteLine("  analyze <package> [<reportFile>]");
      Console.Error.WriteLine("  pack <sourceDirectory> <package>");
      Console.Error.WriteLine("  files <gameDirectory>");
      Console.Error.WriteLine("  text <gameDirectory> <textId> [<language>]");
      Console.Error.WriteLine("  install");
      return 1;
    }


    #endregion

    #region Private: Commands


    private static int List(string packageFileName)
    {
      foreach( PackageEntryInfo entry in PackageUtility.GetPackageEntries(packageFileName) )
      {
        // One tab-separated line per entry: full name, stored length, unpacked length and options.
        Console.WriteLine("{0}\t{1}\t{2}\t{3}", entry.FullName, entry.Length, entry.LengthUnpacked, entry.Options);
      }

      return 0;
    }


    private static int Analyze(string packageFileName, string reportFileName)
    {
      PackageAnalyzer analyzer = new PackageAnalyzer();
      analyzer.PackageFileName = packageFileName;
      analyzer.ReportOutput = Console.Out;

      if( reportFileName == null )
      {
        analyzer.Run();
      }
      else
      {
        // With a report file, output goes to both the console and the file, and the file is
        // disposed right after Run returns.
        using( StreamWriter reportFile = new StreamWriter(reportFileName) )
        {
          analyzer.ReportOutput = new SplittingTextWriter(Console.Out, reportFile);
          analyzer.Run();
        }
      }

      // Exit code 0 only when IsValid is exactly true.
      return analyzer.IsValid == true ? 0 : 1;
    }


    private static int Pack(string sourceDirectoryName, string packageFileName)
    {
      // Trimming the trailing separator lets root.Length + 1 skip exactly one separator, e.g. root
      // "C:\src" and file "C:\src\a\b.txt" give "a/b.txt".
      string root = Path.GetFullPath(sourceDirectoryName).TrimEnd(Path.DirectorySeparatorChar);
      // An existing package is updated in place; otherwise a new package is built.
      Package package = File.Exists(packageFileName) ? Package.FromFile(packageFileName) : new Package();
      string[] fileNames = Directory.GetFiles(root, "*", SearchOption.AllDirectories);
      // Ordinal sorting fixes the order in which new entries are added and names are printed.
      Array.Sort(fileNames, StringComparer.Ordinal);

      foreach( string fileName in fileNames )
      {
        string name = fileName.Substring(root.Length + 1).Replace(Path.DirectorySeparatorChar, '/');
        PackageEntry entry = null;

        // Names are compared ignoring case under the current culture, so "A/b.txt" replaces the
        // file of an existing entry "a/B.txt".
        foreach( PackageEntry existingEntry in package.Entries )
        {
          if( string.Equals(existingEntry.Name, name, StringComparison.CurrentCultureIgnoreCase) )
          {
            entry = existingEntry;
            break;
          }
        }

        if( entry != null )
        {
          entry.SetFile(fileName);
        }
        else
        {
          entry = new PackageEntry();
          entry.SetFile(fileName, name);
          // Only newly added entries are marked compressed; replaced entries keep their existing
          // setting.
          entry.IsCompressed = true;
          package.Entries.Add(entry);
        }

        Console.WriteLine(name);
      }

      package.SaveAs(packageFileName);
      return 0;
    }


    private static int Files(string gameDirectoryName)
    {
      foreach( VirtualFile file in new VirtualFileSystem(gameDirectoryName).Files )
      {
        // Prints each virtual file's full name and qualified full name, separated by a tab.
        Console.WriteLine("{0}\t{1}", file.FullName, file.QualifiedFullName);
      }

      return 0;
    }


    #endregion
  }
}
