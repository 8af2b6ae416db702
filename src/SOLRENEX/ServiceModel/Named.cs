/*
 * Tree of named nodes. Each node keeps its children in a dictionary keyed by name, and a pointer
 * to its parent. Resolve follows a dotted path downward, and FullName joins the names up to the
 * root. Insert, Remove and SetParent keep the dictionary and the parent pointer in step.
 * Enumerating a node gives only its direct children.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace SOLRENEX.ServiceModel
{
	public class Named : IEnumerable<Named>
	{
		private Dictionary<string, Named> dict = new Dictionary<string, Named>();
		private Named parent;

		public string Name { get; protected set; }
		public string FullName { get { return GetFullName(); } }
		public Named Parent { get { return parent; } set { SetParent(value); } }

		public Named(string name)
		{
			Name = name;
		}

		public Named(string name, Named parent)
		{
			Name = name;
			parent.Insert(this);
		}

		public Named Resolve(string name)
		{
			if (string.IsNullOrEmpty(name)) return this;
			int dot = name.IndexOf('.');
			var mine = dot >= 0 ? name.Substring(0, dot) : name;
			var other = dot >= 0 ? name.Substring(dot + 1) : string.Empty;
			// Walks one segment at a time: "a.b" looks up child a and resolves "b" there. An empty
			// path returns this node, and a missing segment returns null.
			if (dict.ContainsKey(mine)) return dict[mine].Resolve(other);
			return null;
		}

		public void Insert(Named item)
		{
			// A child with the same name is replaced.
			dict[item.Name] = item;
			item.parent = this;
		}

		public void Remove(Named item)
		{
			dict.Remove(item.Name);
			item.parent = null;
		}

		/// <summary>
		/// Detaches the node from its old parent before it attaches to the new one, and a null
		/// argument just detaches it.
		/// </summary>
		public void SetParent(Named item)
		{
			if (parent != null) parent.Remove(this);
			parent = item;
			if (parent != null) parent.Insert(this);
		}

		private string GetFullName()
		{
			// For example, child "a" under root "r" gives "r.a".
			return parent != null ? string.Join(".", parent.FullName, Name) : Name;
		}

		#region IEnumerable<Named> Members

		public IEnumerator<Named> GetEnumerator()
		{
			return dict.Values.GetEnumerator();
		}

		#endregion

		#region IEnumerable Members

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return this.GetEnumerator();
		}

		#endregion
	}
}
