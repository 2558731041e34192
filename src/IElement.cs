using System;
using System.Collections.Generic;

namespace VelviVex
{
	/// <summary>
	/// An element that takes part in XML construction: XmlHelper creates one for each XML element,
	/// starts it, builds its children from the types it lists and then ends it.
	/// </summary>
	public interface IElement
	{
		/// <summary>
		/// Called when the element starts, before any of its children are constructed.
		/// </summary>
		/// <param name="helper">The helper doing the construction.</param>
		void Start(XmlHelper helper);

		/// <summary>
		/// Get a Dictionary, of XML names to Types, that lists the types to use
		/// for any child elements this element might contain.
		/// </summary>
		Dictionary<string, Type> ChildTypes { get; }

		/// <summary>
		/// Called when the element finishes, with its children and its own text content.
		/// </summary>
		/// <param name="children">The constructed child elements, in document order.</param>
		/// <param name="content">The text directly inside the element; empty when there is none.</param>
		void End(IElement[] children, string content);
	}
}
