using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;

namespace VelviVex
{
	/// <summary>
	/// Constructs a tree of IElement objects from XML, one element object for each XML element.
	/// </summary>
	public class XmlHelper
	{
		private XmlReader reader;

		private XmlHelper(XmlReader reader)
		{
			this.reader = reader;
		}


		/// <summary>
		/// Construct the elements of an XML document.
		/// </summary>
		/// <param name="reader">Reader positioned before or on the document's root element.</param>
		/// <param name="rootType">IElement type to create for the root element; each child's type
		/// comes from its parent's ChildTypes.</param>
		/// <returns>The constructed root element.</returns>
		/// <exception cref="XmlException">When an element contains a child that its ChildTypes
		/// does not list, or the XML is not well formed.</exception>
		public static IElement Construct(XmlReader reader, Type rootType)
		{
			XmlHelper helper = new XmlHelper(reader);
			reader.MoveToContent();
			return helper.ConstructElement(rootType);
		}


		/// <summary>
		/// Construct the element the reader is on, with all of its children, leaving the reader
		/// on the element's end.
		/// </summary>
		private IElement ConstructElement(Type type)
		{
			string xmlName = reader.Name;
			IElement element = (IElement)Activator.CreateInstance(type);
			SimpleContentElement simpleElement = element as SimpleContentElement;
			if (simpleElement != null)
			{
				simpleElement.SetXmlName(xmlName);
			}
			element.Start(this);

			Dictionary<string, Type> childTypes = element.ChildTypes;
			List<IElement> children = new List<IElement>();
			StringBuilder content = new StringBuilder();
			if (!reader.IsEmptyElement)
			{
				reader.Read();
				while (reader.NodeType != XmlNodeType.EndElement)
				{
					if (reader.NodeType == XmlNodeType.Element)
					{
						Type childType;
						if (!childTypes.TryGetValue(reader.Name, out childType))
						{
							throw new XmlException(string.Format(
								"Element <{0}> is not expected in <{1}>", reader.Name, xmlName));
						}
						children.Add(ConstructElement(childType));
					}
					else if ((reader.NodeType == XmlNodeType.Text) || (reader.NodeType == XmlNodeType.CDATA))
					{
						content.Append(reader.Value);
					}
					reader.Read();
				}
			}

			element.End(children.ToArray(), content.ToString());
			return element;
		}
	}
}
