using System;
using System.Collections.Generic;

namespace VelviVex
{
	/// <summary>
	/// Describes the minimum requirements of an IElement implementer that can participate
	/// in XML construction where each element is to only contain simple text content and no child elements.
	/// </summary>
	/// <remarks>
	/// No actions are taken when the element starts. The ChildTypes property is always empty.
	/// When the element finishes, the content is stored in a member variable. Code using this element
	/// can then access the content via the Content property.
	/// </remarks>
	public class SimpleContentElement : IElement
	{
		/// <summary>
		/// Set only through SetXmlName; no constructor assigns it.
		/// </summary>
		private string xmlName;
		private string content;

		/// <summary>
		/// Get the XML name of the element to be constructed.
		/// </summary>
		public string XmlName
		{
			get { return xmlName; }
		}

		/// <summary>
		/// Get the content of the element. The content is set when the element finishes.
		/// </summary>
		public string Content
		{
			get { return content; }
		}


		/// <summary>
		/// Get a Dictionary, of XML names to Types, that lists the types to use
		/// for any child elements this element might contain. The dictionary is empty
		/// since it is not expected that the element will contain any child elements.
		/// </summary>
		public Dictionary<string, Type> ChildTypes
		{
			// A new empty dictionary is built on every read, so callers that add to it change
			// nothing and get no shared state.
			get { return new Dictionary<string, Type>(); }
		}


		/// <summary>
		/// No actions are performed when the element starts.
		/// </summary>
		/// <param name="helper"></param>
		public void Start(XmlHelper helper)
		{
		}


		/// <summary>
		/// Store the contents when the element is finished.
		/// </summary>
		/// <param name="children"></param>
		/// <param name="content"></param>
		public void End(IElement[] children, string content)
		{
			// Content stays null until End runs; reading Content before the element finishes
			// yields null.
			this.content = content;
		}


		/// <summary>
		/// Set the name of the XML element that corresponds to element being constructed.
		/// </summary>
		/// <param name="xmlName"></param>
		internal void SetXmlName(string xmlName)
		{
			// Internal so only library code can name the element; XmlName is null until this is
			// called.
			this.xmlName = xmlName;
		}
	}
}
