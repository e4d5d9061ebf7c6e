/*
 * Index-addressable list of PackageEntry items with plain Collection<T> behaviour.
 */
using System.Collections.ObjectModel;

namespace CitiesXL.Content.Packages {
	public class PackageEntryCollection : Collection<PackageEntry> {
		public PackageEntryCollection() {

		}
	}
}
