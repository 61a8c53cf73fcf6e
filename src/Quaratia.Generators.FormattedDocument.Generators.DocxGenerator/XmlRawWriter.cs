/*
 * Writes XML through an XmlWriter in two modes: raw strings for hand-built tags and text, and
 * node-by-node copying from an XmlReader. A raw start tag is left without its ">" so that
 * attribute calls can follow; the next content, start or end call writes the ">" first. Raw start
 * tags are closed from a stack by WriteEndElement, while copied elements are closed by the inner
 * XmlWriter. XmlShallowWriter offers the copy as a static method.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;

namespace Quaratia.Generators.FormattedDocument.Generators.DocxGenerator
{
	public class XmlRawWriter : IDisposable
	{
		readonly XmlWriter _Writer;

		/// <summary>
		/// Prefix and name of each raw start tag not yet closed.
		/// </summary>
		readonly Stack<XmlNodeStruct> _OpenTags = new Stack<XmlNodeStruct>();

		bool _TagOpen = false;

		private struct XmlNodeStruct
		{
			public readonly string Prefix;
			public readonly string Name;

			public XmlNodeStruct(string prefix, string name)
			{
				Prefix = prefix;
				Name = name;
			}
		}

		public XmlRawWriter(Stream output)
		{
			// ConformanceLevel.Auto allows fragments, such as the style snippets, as well as whole
			// documents.
			var settings = new XmlWriterSettings()
			{
				OmitXmlDeclaration = true,
				ConformanceLevel = ConformanceLevel.Auto,
			};
			_Writer = XmlWriter.Create(output, settings);
		}

		public XmlRawWriter(StringBuilder output)
		{
			var settings = new XmlWriterSettings
			{
				ConformanceLevel = ConformanceLevel.Auto,
				OmitXmlDeclaration = true,
			};
			_Writer = XmlWriter.Create(output, settings);
		}

		public void WriteStartDocument()
		{
			_Writer.WriteStartDocument();
		}

		public void WriteEndDocument()
		{
			_Writer.WriteEndDocument();
		}

		public void WriteStartElementWord(string elementName)
		{
			if (_TagOpen)
			{
				_Writer.WriteRaw(">");
			}
			_Writer.WriteRaw("<w:");
			_Writer.WriteRaw(elementName);
			_TagOpen = true;

			_OpenTags.Push(new XmlNodeStruct("w", elementName));
		}

		public void WriteStartElement(string prefix, string elementName)
		{
			if (_TagOpen)
			{
				_Writer.WriteRaw(">");
			}

			_Writer.WriteRaw("<");
			_Writer.WriteRaw(prefix);
			_Writer.WriteRaw(":");
			_Writer.WriteRaw(elementName);
			_TagOpen = true;

			_OpenTags.Push(new XmlNodeStruct(prefix, elementName));
		}


		/// <summary>
		/// Writes value raw, unescaped; it closes an open tag first but pushes nothing onto the
		/// stack.
		/// </summary>
		public void WriteElementStringWord(string elementName, string value)
		{
			if (_TagOpen)
			{
				_Writer.WriteRaw(">");
				_TagOpen = false;
			}
			_Writer.WriteRaw("<w:");
			_Writer.WriteRaw(elementName);
			_Writer.WriteRaw(">");
			_Writer.WriteRaw(value);
			_Writer.WriteRaw("</w:");
			_Writer.WriteRaw(elementName);
			_Writer.WriteRaw(">");
		}

		/// <summary>
		/// Does not check the open-tag state, so it must come straight after a start call and
		/// before any content.
		/// </summary>
		public void WriteAttributeString(string attName, string attValue)
		{
			_Writer.WriteRaw(" ");
			_Writer.WriteRaw(attName);
			_Writer.WriteRaw("=\"");
			_Writer.WriteRaw(attValue);
			_Writer.WriteRaw("\"");
		}

		public void WriteAttributeString(string prefix, string attName, string attValue)
		{
			_Writer.WriteRaw(" ");
			_Writer.WriteRaw(prefix);
			_Writer.WriteRaw(":");
			_Writer.WriteRaw(attName);
			_Writer.WriteRaw("=\"");
			_Writer.WriteRaw(attValue);
			_Writer.WriteRaw("\"");
		}

		public void WriteAttributeStringWord(string attName, string value)
		{
			_Writer.WriteRaw(" w:");
			_Writer.WriteRaw(attName);
			_Writer.WriteRaw("=\"");
			_Writer.WriteRaw(value);
			_Writer.WriteRaw("\"");
		}

		/// <summary>
		/// Pops the latest raw start tag; with none pushed, Stack.Pop throws
		/// InvalidOperationException.
		/// </summary>
		public void WriteEndElement()
		{
			if (_TagOpen)
			{
				_Writer.WriteRaw(">");
				_TagOpen = false;
			}
			var node = _OpenTags.Pop();
			_Writer.WriteRaw("</");
			_Writer.WriteRaw(node.Prefix);
			_Writer.WriteRaw(":");
			_Writer.WriteRaw(node.Name);
			_Writer.WriteRaw(">");
		}

		public void WriteRaw(string rawContent)
		{
			if (_TagOpen)
			{
				_Writer.WriteRaw(">");
				_TagOpen = false;
			}
			_Writer.WriteRaw(rawContent);
		}

		/// <summary>
		/// This function should not be used in near future please use escape control characters provided by 
		/// XmlWriter Class instead of doing it yourself
		/// </summary>
		/// <param name="stringToBeEscaped">String that needs to be escape</param>
		private string EscapeChararcters(string stringToBeEscaped)
		{
			// '&' is replaced first so that the ampersands of later references are not escaped
			// again; e.g. "a<b" becomes "a&#60;b".
			var sb = new StringBuilder(stringToBeEscaped);

			foreach (char c in new char[] { '&', '<', '>', '"', '=', '\'' })
				sb = sb.Replace(c.ToString(), "&#" + ((int)c).ToString() + ";");

			return sb.ToString();
		}

		/// <summary>
		/// Copy a Node from XmlReader to a XmlWriter
		/// </summary>
		public void WriteShallowNode(XmlReader reader)
		{
			if (_TagOpen)
			{
				_Writer.WriteRaw(">");
				_TagOpen = false;
			}
			switch (reader.NodeType)
			{
				case XmlNodeType.Element:

					_Writer.WriteStartElement(reader.Prefix, reader.LocalName, reader.NamespaceURI);
					_Writer.WriteAttributes(reader, defattr: true);

					// An empty reader element has no separate end node, so it is closed here.
					if (reader.IsEmptyElement)
						_Writer.WriteEndElement();

					break;

				case XmlNodeType.Text:
					_Writer.WriteString(reader.Value);
					break;
				case XmlNodeType.Whitespace:
				case XmlNodeType.SignificantWhitespace:
					_Writer.WriteWhitespace(reader.Value);
					break;
				case XmlNodeType.CDATA:
					_Writer.WriteCData(reader.Value);
					break;
				case XmlNodeType.EntityReference:
					_Writer.WriteEntityRef(reader.Name);
					break;
				case XmlNodeType.XmlDeclaration:
				case XmlNodeType.ProcessingInstruction:
					_Writer.WriteProcessingInstruction(reader.Name, reader.Value);
					break;
				case XmlNodeType.DocumentType:
					_Writer.WriteDocType(reader.Name, reader.GetAttribute("PUBLIC"), reader.GetAttribute("SYSTEM"), reader.Value);
					break;
				case XmlNodeType.Comment:
					_Writer.WriteComment(reader.Value);
					break;
				case XmlNodeType.EndElement:
					// WriteEndElement writes a copied element that has no content as a
					// self-closing tag.
					_Writer.WriteEndElement();
					break;
			}
		}

		/// <summary>
		/// The caller must be inside a w:t element, because each "\n" left after ToSoftReturns
		/// closes the text, adds w:br and reopens w:t; e.g. "a\nb" gives
		/// "a&lt;/w:t&gt;&lt;w:br/&gt;&lt;w:t xml:space=\"preserve\"&gt;b".
		/// </summary>
		public void WriteTextWithLineBreaks(string text)
		{
			text = EscapeChararcters(text);
			var newText = text.ToSoftReturns();
			newText = newText.Replace("\n", "</w:t><w:br/><w:t xml:space=\"preserve\">");
			WriteRaw(newText);
		}

		public void Flush()
		{
			_Writer.Flush();
		}

		public void Dispose()
		{
			_Writer.Close();
		}

		public void Close()
		{
			_Writer.Close();
		}

	}

	/// <summary>
	/// Static node copy to any XmlWriter; it throws ArgumentNullException on a null reader or
	/// writer.
	/// </summary>
	public class XmlShallowWriter
	{
		public static void WriteShallowNode(XmlReader reader, XmlWriter writer)
		{
			if (reader == null)
				throw new ArgumentNullException("reader");
			if (writer == null)
				throw new ArgumentNullException("writer");
			switch (reader.NodeType)
			{
				case XmlNodeType.Element:
					writer.WriteStartElement(reader.Prefix, reader.LocalName, reader.NamespaceURI);
					writer.WriteAttributes(reader, true);
					if (reader.IsEmptyElement)
						writer.WriteEndElement();
					break;
				case XmlNodeType.Text:
					writer.WriteString(reader.Value);
					break;
				case XmlNodeType.Whitespace:
				case XmlNodeType.SignificantWhitespace:
					writer.WriteWhitespace(reader.Value);
					break;
				case XmlNodeType.CDATA:
					writer.WriteCData(reader.Value);
					break;
				case XmlNodeType.EntityReference:
					writer.WriteEntityRef(reader.Name);
					break;
				case XmlNodeType.XmlDeclaration:
				case XmlNodeType.ProcessingInstruction:
					writer.WriteProcessingInstruction(reader.Name, reader.Value);
					break;
				case XmlNodeType.DocumentType:
					writer.WriteDocType(reader.Name, reader.GetAttribute("PUBLIC"), reader.GetAttribute("SYSTEM"), reader.Value);
					break;
				case XmlNodeType.Comment:
					writer.WriteComment(reader.Value);
					break;
				case XmlNodeType.EndElement:
					// WriteFullEndElement always writes a separate closing tag, even for an
					// element with no content.
					writer.WriteFullEndElement();
					break;
			}
		}
	}
}
