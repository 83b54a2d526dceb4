// Stands in for the Map value of the GroupLab.Networking shared dictionary, which cannot be had here.
using System;
using System.Collections;

namespace GroupLab.Networking
{
	/// <summary>A serializable set of named values; a missing key reads as null.</summary>
	[Serializable]
	public class Map : IEnumerable
	{
		private Hashtable values = new Hashtable();

		public object this[string key]
		{
			get { return values[key]; }
			set { values[key] = value; }
		}

		public bool Contains(string key)
		{
			return values.ContainsKey(key);
		}

		/// <summary>Gives a DictionaryEntry for each key.</summary>
		public IEnumerator GetEnumerator()
		{
			return values.GetEnumerator();
		}
	}
}
