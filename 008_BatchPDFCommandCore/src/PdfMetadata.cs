using System.IO;
using System.util;
using iTextSharp.text.xml.xmp;

namespace BatchPDFCommand.Core
{
	/// <summary>
	/// Each property can be set only once, because a second set hits Dictionary.Add with an
	/// existing key and throws. Reading a property that was never set gives null.
	/// </summary>
	public class PdfMetadata : BaseOption
	{
		private readonly NullValueDictionary<string, string> _info = new NullValueDictionary<string, string>();

		public string Author
		{
			get { return _info["Author"]; }
			set { _info.Add("Author", value); }
		}

		public string Title
		{
			get { return _info["Title"]; }
			set { _info.Add("Title", value); }
		}

		public string Subject
		{
			get { return _info["Subject"]; }
			set { _info.Add("Subject", value); }
		}

		public string Keywords
		{
			get { return _info["Keywords"]; }
			set { _info.Add("Keywords", value); }
		}

		public string Creator
		{
			get { return _info["Creator"]; }
			set { _info.Add("Creator", value); }
		}

		public string Producer
		{
			get { return _info["Producer"]; }
			set { _info.Add("Producer", value); }
		}

		public NullValueDictionary<string, string> Data { get { return _info; } }

		public byte[] GetStreamedMetadata()
		{
			MemoryStream os = new MemoryStream();
			XmpWriter xmp = new XmpWriter(os, _info);
			// Closing the writer flushes the XMP packet into the stream before it is copied out.
			xmp.Close();
			return os.ToArray();
		}
	}
}
