using System.Diagnostics;
using System.IO;
using System.Text;

namespace Lannevan.Diagnostics {
	public class DebugTextWriter : TextWriter {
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

		public override void Write(char value) {
			string category = Category;
			Debug.Write(value.ToString(), category);
		}

		public override void Write(string value) {
			string category = Category;
			Debug.Write(value, category);
		}

		public override void WriteLine(string value) {
			string category = Category;
			Debug.WriteLine(value, category);
		}

		public override void WriteLine(string format, params object[] arg) {
			string category = Category;
			Debug.WriteLine(string.Format(format, arg), category);
		}

		public override void WriteLine() {
			string category = Category;
			Debug.WriteLine(string.Empty, category);
		}
	}
}
