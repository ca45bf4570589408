/*
 * Helpers for grid code: two load XML from a string or file and return it saved into a rewound
 * MemoryStream, a private one wraps a stream in an XmlReader, and one copies web font settings.
 */
using System.IO;
using System.Data;
using System.Xml;
using System.Web.UI.WebControls;

namespace GridX
{

	public class GridUtils
	{
		public GridUtils()
		{
		}

		public Stream ConvertXmlStringToStream(string input)
		{
			XmlDocument _xd = new XmlDocument();
			_xd.XmlResolver = null;
			_xd.LoadXml(input);
			Stream outputStream = new System.IO.MemoryStream();
			_xd.Save(outputStream);
			outputStream.Position = 0;
			return outputStream;
		}

		public Stream ConvertXmlFileToStream(string filename)
		{
			XmlDocument _xd = new XmlDocument();
			_xd.XmlResolver = null;
			_xd.Load(filename);
			Stream outputStream = new System.IO.MemoryStream();
			_xd.Save(outputStream);
			outputStream.Position = 0;
			return outputStream;
		}

		private XmlReader ConvertStreamToXmlReader(Stream s)
		{
			XmlReader xmlReader = null;
			try
			{
				if (s != null)
				{
					// A null stream gives a null reader; otherwise the stream is rewound so
					// reading starts at its beginning.
					s.Position = 0;
					xmlReader = XmlReader.Create(s);
				}
			}
			catch (System.Exception ex)
			{
				throw ex;
			}
			return xmlReader;
		}

		public void SetFontInfo(FontInfo source, FontInfo dest)
		{
			dest.Name = source.Name;
			dest.Bold = source.Bold;
			dest.Italic = source.Italic;
			// Names is assigned after Name because the two FontInfo setters update each other, so
			// the full font list survives.
			dest.Names = source.Names;
			dest.Overline = source.Overline;
			dest.Size = source.Size;
			dest.Strikeout = source.Strikeout;
			dest.Underline = source.Underline;
		}

	}

}
