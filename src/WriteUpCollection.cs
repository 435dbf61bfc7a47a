using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;

namespace E2Explorer
{
	/// <summary>
	/// Summary description for WriteUpCollection.
	/// </summary>
	public class WriteUpCollection : ICollection<WriteUp>
	{
		private ArrayList collection;

		/// <summary>
		/// Default constructor
		/// </summary>
		public WriteUpCollection()
		{
			collection = new ArrayList();
		}

		/// <summary>
		/// Index the WriteUpCollection
		/// </summary>
		public WriteUp this[int index]
		{
			get
			{
				return (WriteUp)collection[index];
			}
			set
			{
				collection[index] = value;
			}
		}

		/// <summary>
		/// the number of WriteUps in the collection
		/// </summary>
		public int Count
		{
			get
			{
				return collection.Count;
			}
		}

		/// <summary>
		/// Adds a WriteUp to the end of the collection
		/// </summary>
		public void Add(WriteUp writeUp)
		{
			collection.Add(writeUp);
		}

		/// <summary>
		/// Clears the collection of all WriteUps
		/// </summary>
		public void Clear()
		{
			collection.Clear();
		}

		/// <summary>
		/// Tells you if the collection contains a certain WriteUp (only checks for node id, not content)
		/// </summary>
		public bool Contains(WriteUp item)
		{
			// Equality is whatever WriteUp.Equals defines; the summary says node id only.
			int location = this.IndexOf( item );

			if ( location < 0 )
				return false;

			return true;
		}
		
		/// <summary>
		/// Generates content from title types, linktext, endorsedby and other saved info (instead of using the actual content of the node)
		/// </summary>
		public string GenerateContentFromProperties()
		{
			StringBuilder results = new StringBuilder();

			foreach ( WriteUp subNode in collection )
			{
				results.Append(subNode.GenerateContentFromProperties());
			}

			return results.ToString();
		}

		/// <summary>
		///  Returns the collection index of the point (-1 if it contains no such Writeup)
		/// </summary>
		public int IndexOf(WriteUp writeUp)
		{
			// Linear scan; the first match wins if equal WriteUps appear more than once.
			for ( int i = 0; i < collection.Count; i ++ )
			{
				if ( ((WriteUp)collection[i]).Equals( writeUp ) )
					return i;
			}

			return -1;
		}
		
		/// <summary>
		/// Removes a WriteUp in the collection (only based on OriginalId)
		/// </summary>
		public void Remove(WriteUp writeUp)
		{
			int location = this.IndexOf( writeUp );

			if ( location >= 0 )
				this.RemoveAt( location );
		}
		
		/// <summary>
		/// Removes a WriteUp at the given index
		/// </summary>
		public void RemoveAt(int index)
		{
			// Negative indexes are not filtered and reach ArrayList.RemoveAt, which throws;
			// indexes at or past Count are silently ignored.
			if ( index < collection.Count )
				collection.RemoveAt( index );
		}

		/// <summary>
		/// Generates html for the subnodes
		/// </summary>
		public string GetHtml()
		{
			StringBuilder html = new StringBuilder();

			html.Append("    <div class=\"SubNodes\">\r\n");

			foreach ( WriteUp subNode in collection )
			{
				html.Append(subNode.GetHtml());
			}

			html.Append("    </div>\r\n");

			return html.ToString();
		}

		#region IEnumerable Members

		/// <summary>
		/// Non-generic enumerator, so foreach over this type yields object unless the loop variable
		/// is typed.
		/// </summary>
		public IEnumerator GetEnumerator()
		{
			return collection.GetEnumerator();
		}

		#endregion

		#region ICollection<WriteUp> Members


		/// <summary>
		/// Explicit interface version; it behaves the same as the public Add.
		/// </summary>
		void ICollection<WriteUp>.Add(WriteUp item)
		{
			collection.Add(item);
		}

		

		#endregion

		#region ICollection<WriteUp> Members


		public void CopyTo(WriteUp[] array, int arrayIndex)
		{
			collection.CopyTo(array, arrayIndex);
		}

		public bool IsReadOnly
		{
			get { return collection.IsReadOnly; }
		}

		/// <summary>
		/// Unlike the public Remove, reports whether something was removed, as ICollection
		/// requires.
		/// </summary>
		bool ICollection<WriteUp>.Remove(WriteUp item)
		{
			Int32 location = this.IndexOf(item);

			if (location >= 0)
			{
				this.RemoveAt(location);

				return true;
			}

			return false;
		}

		#endregion

		#region IEnumerable<WriteUp> Members

		/// <summary>
		/// Casts each stored element, so a non-WriteUp stored through the object-typed list would
		/// throw here.
		/// </summary>
		IEnumerator<WriteUp> IEnumerable<WriteUp>.GetEnumerator()
		{
			foreach (WriteUp subNode in collection)
				yield return subNode;
		}

		#endregion
	}
}
