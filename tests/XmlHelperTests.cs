/*
 * Builds a Catalog root from short XML strings with XmlHelper.Construct and checks what reaches
 * Start and End: the helper, the direct text and the child elements in document order. Catalog
 * accepts "title" and "note" as children and records its arguments; other facts check that an
 * unlisted child fails with an XmlException naming both elements.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using Xunit;

namespace VelviVex.Tests
{
	public class XmlHelperTests
	{
		public class Catalog : BaseElement
		{
			public XmlHelper Helper;
			public IElement[] Children;
			public string Content;

			public override void Start(XmlHelper helper)
			{
				Helper = helper;
			}

			public override Dictionary<string, Type> ChildTypes
			{
				get
				{
					// A new dictionary on each read; both names map to SimpleContentElement, whose
					// XmlName the helper sets from the tag.
					return new Dictionary<string, Type>
					{
						{ "title", typeof(SimpleContentElement) },
						{ "note", typeof(SimpleContentElement) },
					};
				}
			}

			public override void End(IElement[] children, string content)
			{
				Children = children;
				Content = content;
			}
		}

		private static IElement Construct(string xml)
		{
			using (XmlReader reader = XmlReader.Create(new StringReader(xml)))
			{
				return XmlHelper.Construct(reader, typeof(Catalog));
			}
		}

		[Fact]
		public void ConstructBuildsRootAndChildrenInOrder()
		{
			Catalog root = (Catalog)Construct(
				"<?xml version=\"1.0\"?>\n<catalog>\n  Root <title>First</title>text<note><![CDATA[a < b]]></note><title/></catalog>");

			Assert.NotNull(root.Helper);
			// Only the root's own text nodes are joined, "\n  Root " and "text"; text inside
			// children goes to those children.
			Assert.Equal("\n  Root text", root.Content);
			Assert.Equal(3, root.Children.Length);
			SimpleContentElement first = (SimpleContentElement)root.Children[0];
			SimpleContentElement note = (SimpleContentElement)root.Children[1];
			SimpleContentElement empty = (SimpleContentElement)root.Children[2];
			Assert.Equal("title", first.XmlName);
			Assert.Equal("First", first.Content);
			Assert.Equal("note", note.XmlName);
			// CDATA content is kept literally, so "a < b" needs no escaping.
			Assert.Equal("a < b", note.Content);
			Assert.Equal("title", empty.XmlName);
			// A self-closing element still ends with empty content, not null.
			Assert.Equal("", empty.Content);
		}

		[Fact]
		public void UnlistedChildIsAnError()
		{
			XmlException error = Assert.Throws<XmlException>(() => Construct("<catalog><title>x</title><other/></catalog>"));
			// The message names both the unexpected child and its parent.
			Assert.Contains("other", error.Message);
			Assert.Contains("catalog", error.Message);

			// A simple content element lists no children at all.
			Assert.Throws<XmlException>(() => Construct("<catalog><title><b>x</b></title></catalog>"));
		}
	}
}
