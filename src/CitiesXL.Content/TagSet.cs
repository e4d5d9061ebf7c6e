/*
 * Holds a set of non-empty string tags, kept in a list sorted case-insensitively under the current
 * culture, so binary search handles lookup, insertion and removal. Adding a tag that differs from
 * an existing one only in case is rejected. Text caches the tags joined with ";" and is cleared by
 * every successful Add or Remove.
 */
#region Using Directives

using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;

#endregion

namespace CitiesXL.Content {
	// Performance optimized for rare modifications of the tag set (ie. add/remove).
	public class TagSet: IEnumerable<string> {
		private List<string> Tags;
		/// <summary>
		/// Running total of the characters in all tags, used only to presize the builder in
		/// ToSeparatedText.
		/// </summary>
		private int ConcatLength;
		private string m_Text;

		public TagSet() {
			Tags = new List<string>();
		}

		public TagSet(int capacity) {
			Tags = new List<string>(capacity);
		}

		public TagSet(params string[] tags) {
			Tags = new List<string>();
			AddRange(tags);
		}

		public TagSet(IEnumerable<string> tags) {
			Tags = new List<string>();
			AddRange(tags);
		}

		public void AddRange(params string[] tags) {
			AddRange((IEnumerable<string>)tags);
		}

		public void AddRange(IEnumerable<string> tags) {
			if (tags == null) return;
			// For a collection source, capacity is grown once up front instead of once per
			// inserted tag.
			if (tags is ICollection<string>) Tags.Capacity = Tags.Count + ((ICollection<string>)tags).Count;

			foreach (string tag in tags) Add(tag);
		}

		public bool Add(string tag) {
			if (tag == null || tag.Length == 0) return false;

			// A negative result is the bitwise complement of the insertion point, so ~tagIndex
			// keeps the list sorted; for example, adding "Beta" to ["alpha", "gamma"] returns -2,
			// and ~(-2) = 1 puts it in the middle.
			int tagIndex = Tags.BinarySearch(tag, StringComparer.CurrentCultureIgnoreCase);
			if (tagIndex >= 0) return false;

			Tags.Insert(~tagIndex, tag);
			ConcatLength += tag.Length;
			m_Text = null;

			return true;
		} // Add (tag)

		public bool Remove(string tag) {
			if (tag == null || tag.Length == 0) return false;

			int tagIndex = Tags.BinarySearch(tag, StringComparer.CurrentCultureIgnoreCase);
			if (tagIndex < 0) return false;

			// Removes the stored entry found by the case-insensitive search, which may differ in
			// case from the argument.
			Tags.RemoveAt(tagIndex);
			ConcatLength -= tag.Length;
			m_Text = null;

			return true;
		} // Remove (tag)

		public bool Contains(string tag) {
			return Tags.BinarySearch(tag, StringComparer.CurrentCultureIgnoreCase) >= 0;
		}

		public string Text {
			get {
				if (m_Text == null) m_Text = ToSeparatedText();
				return m_Text;
			}
		}

		public string ToSeparatedText() {
			// Capacity is the tag characters plus Count - 1 separators; for example, "a", "b" and
			// "c" give 3 + 2 = 5 for "a;b;c". Math.Max keeps an empty set's -1 from becoming a
			// negative capacity.
			StringBuilder text = new StringBuilder(Math.Max(0, ConcatLength + (Tags.Count - 1)));
			foreach (string tag in Tags) {
				if (text.Length != 0) text.Append(";");
				text.Append(tag);
			}

			return text.ToString();
		}

		public override string ToString() {
			return String.Format("{{ \"{0}\" }}", Text);
		}

		public IEnumerator<string> GetEnumerator() {
			return Tags.GetEnumerator();
		}

		System.Collections.IEnumerator IEnumerable.GetEnumerator() {
			return Tags.GetEnumerator();
		}
	} // class TagSet
} // namespace CitiesXL.Content
