/*
 * Writes indented plain text to a TextWriter, a StringWriter by default, so that GetReportText
 * returns everything written. The indentation level repeats the Indentation string, four spaces
 * unless changed, and WriteTextIndented breaks multi-line text into lines so each gets that
 * prefix.
 */
using System;
using System.Globalization;
using System.IO;

namespace Lannevan.Diagnostics
{
	public class PlainTextReport
	{
		private string m_Indentation = new string(' ', 4);
		private int m_IndentationLevel;
		private CultureInfo m_Culture = CultureInfo.InvariantCulture;
		private TextWriter m_Writer;

		public PlainTextReport()
			: this(new StringWriter())
		{
		}

		public PlainTextReport(TextWriter output)
		{
			if (output == null)
				throw new ArgumentNullException("output");

			m_Writer = output;
		}

		public string Indentation
		{
			get { return m_Indentation; }
			set { m_Indentation = value; }
		}

		public int IndentationLevel
		{
			get { return m_IndentationLevel; }
			set
			{
				if (value < 0)
					throw new ArgumentOutOfRangeException();

				m_IndentationLevel = value;
			}
		}

		public void Indent()
		{
			m_IndentationLevel++;
		}

		public void UnIndent()
		{
			// Unlike the IndentationLevel setter, which throws on a negative value, extra UnIndent
			// calls stop at zero.
			m_IndentationLevel--;
			
			if (m_IndentationLevel < 0)
				m_IndentationLevel = 0;
		}

		public TextWriter Writer
		{
			get { return m_Writer; }
		}

		public CultureInfo Culture
		{
			get { return m_Culture; }
			set
			{
				if (value == null)
					throw new ArgumentNullException();

				m_Culture = value;
			}
		}
		
		public void WriteLine()
		{
			Writer.WriteLine();
		}

		public string GetReportText()
		{
			return Writer.ToString();
		}
		
		public void WriteIndentation()
		{
			for (int i = 0; i < IndentationLevel; i++)
			{
				Writer.Write(Indentation);
			}
		}

		public void WriteTextIndented(string value)
		{
			WriteTextIndented(value, false, null);
		}

		public void WriteTextIndented(string value, bool indentOnFirstLine, string indentation)
		{
			// A null value writes one empty line.
			if (value == null)
			{
				Writer.WriteLine();
				return;
			}

			int newLineIndex = 0;
			int index = 0;

			while (index < value.Length)
			{
				newLineIndex = value.IndexOf("\n", index);

				if (newLineIndex == -1)
				{
					// The first line is written without a prefix unless indentOnFirstLine is set;
					// a non-null indentation string replaces the level-based prefix.
					if (indentOnFirstLine || (!indentOnFirstLine && index != 0))
					{
						if (indentation == null)
							WriteIndentation();
						else
							Writer.Write(indentation);
					}

					Writer.WriteLine(value.Substring(index));

					return;
				}
				else
				{
					int count;

					// A "\r" before the "\n" is dropped too, so at level 1 "a\r\nb" writes "a" and
					// "    b"; a trailing newline adds no empty line, and an empty string writes
					// nothing.
					if (newLineIndex > 0 && value[newLineIndex - 1] == '\r')
					{
						newLineIndex--;
						count = 2;
					}
					else
						count = 1;

					if (indentOnFirstLine || (!indentOnFirstLine && index != 0))
					{
						if (indentation == null)
							WriteIndentation();
						else
							Writer.Write(indentation);
					}

					Writer.WriteLine(value.Substring(index, newLineIndex - index));

					index = newLineIndex + count;
				}
			}
		}
	}
}
