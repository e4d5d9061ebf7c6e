/*
 * Lets any code that writes to a TextWriter send its lines to System.Diagnostics.Debug under a
 * chosen category. The Debug methods are marked Conditional("DEBUG"), so these calls do nothing in
 * builds of this assembly without DEBUG defined.
 */
using System.Diagnostics;
using System.IO;
using System.Text;

namespace Lannevan.Diagnostics {
	public class DebugTextWriter : TextWriter {
		/// <summary>
		/// A single shared instance; setting Category on Default affects every caller that uses it.
		/// </summary>
		private static DebugTextWriter m_Default = new DebugTextWriter();
		public static DebugTextWriter Default {
			get { return m_Default; }
		}

		public string Category {
			get { return m_Category; }
			set { m_Category = value; }
		}
		private string m_Category;

		public override Encoding Encoding {
			get { return Encoding.Unicode; }
		}

		/// <summary>
		/// Single characters are sent one Debug.Write call each, and the base TextWriter overloads
		/// that are not overridden here route their output through this method.
		/// </summary>
		public override void Write(char value) {
			Debug.Write(value.ToString(), Category);
		}

		public override void Write(string value) {
			Debug.Write(value, Category);
		}

		public override void WriteLine(string value) {
			Debug.WriteLine(value, Category);
		}

		public override void WriteLine(string format, params object[] arg) {
			Debug.WriteLine(string.Format(format, arg), Category);
		}

		public override void WriteLine() {
			Debug.WriteLine(string.Empty, Category);
		}
	}
}
