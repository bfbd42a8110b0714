/*
 * Keeps an in-memory XML list of image entries under an images root, each with filename, name and
 * description, loaded from description.xml in the thumbnail folder. WriteDescription appends
 * entries, the Read methods and Next/PreviousImageName query them, and SaveDescription writes
 * additions back. Lookups match an entry by the file-name part of the given path. Missing values
 * come back as empty strings rather than null.
 */
namespace Rebex.Web
{
	using System;
	using System.IO;
	using System.Web;
	using System.Xml;

	public class ImageDescriptionStore
	{
		private XmlDocument m_xmldDescription;
		private bool m_bModified = false;
		private string m_strFullDescriptionFilePath;

		public ImageDescriptionStore(string imageFolderFull, string thumbnailFolder)
		{
			// For example "C:\gallery" and "thumbs" become "C:\gallery\thumbs\description.xml".
			m_strFullDescriptionFilePath = Path.Combine(imageFolderFull, thumbnailFolder);
			m_strFullDescriptionFilePath = Path.Combine(m_strFullDescriptionFilePath, "description.xml");
			m_xmldDescription = new XmlDocument();
			try 
			{
				m_xmldDescription.Load(m_strFullDescriptionFilePath);
			}
			catch
			{
				// Any load failure, such as a missing file or invalid XML, falls back to an empty
				// images root. Later appends then still have a DocumentElement to attach to.
				m_xmldDescription.LoadXml("<?xml version=\"1.0\" encoding=\"UTF-8\"?><images/>");
			}
		}

		public ImageDescriptionStore(ImageGallery ig) :
			this(ig.ImageFolderFull, ig.ThumbnailFolder)
		{
		}

		public void SaveDescription()
		{
			// The file is written only after WriteDescription has added an entry; otherwise it is
			// left untouched.
			if (m_bModified)
			{
				m_xmldDescription.Save(m_strFullDescriptionFilePath);
			}
		}

		public string ReadDescription(string strImageFilePath)
		{
			return ReadElement("description", strImageFilePath);
		}

		public string ReadName(string strImageFilePath)
		{
			return ReadElement("name", strImageFilePath);
		}

		public string ReadElement(string strElementName, string strImageFilePath)
		{
			XmlNode xmldImageNode = GetNodeByFilename(strImageFilePath);
			if (null != xmldImageNode)
			{
				XmlNode xmldElementNode = xmldImageNode.SelectSingleNode(strElementName);
				try 
				{
					// A missing child element or any exception while reading it both end in the
					// empty-string return.
					if (xmldElementNode != null && xmldElementNode.InnerText != null)
					{
						return xmldElementNode.InnerText;
					}
				}
				catch (Exception e)
				{
					System.Diagnostics.Trace.WriteLine(e);
				}
			}
			return "";
		}

		private XmlNode GetNodeByFilename(string path)
		{
			// Only the file name is compared, ignoring case, so "C:\a\Photo.JPG" matches an entry
			// "photo.jpg". The first matching entry wins.
			string strFilename = Path.GetFileName(path);
			XmlNodeList xmlNodeList = m_xmldDescription.SelectNodes("//images/image");
			foreach (XmlNode xmldNode in xmlNodeList)
			{
				XmlNode xmldFilenameNode = xmldNode.SelectSingleNode("filename"); 
				if (xmldFilenameNode != null && xmldFilenameNode.InnerText != null && 
					xmldFilenameNode.InnerText.ToUpper() == strFilename.ToUpper())
				{
					return xmldNode;
				}
			}
			return null;
		}

		public void WriteDescription(string strImageFilePath)
		{
			string strFilename = Path.GetFileName(strImageFilePath);
			bool bExists = false;
			foreach (XmlNode xmldFilenameNode in m_xmldDescription.SelectNodes("//images/image/filename"))
			{
				// This comparison is exact and case-sensitive, against the unescaped file name.
				if (xmldFilenameNode.InnerText == strFilename)
				{
					bExists = true;
				}
			}
			// Escaping comes after the existence check because InnerText holds unescaped text. The
			// escaped form is used only to build markup.
			strFilename = String2Xml(strFilename);
			if (!bExists)
			{
				string strNode = "<image><filename>"+strFilename+"</filename>";
				// The default name is the file name without extension, with underscores turned
				// into spaces: "my_cat.jpg" gives "my cat".
				strNode+="<name>" + String2Xml(Path.GetFileNameWithoutExtension(strImageFilePath).Replace("_", " "))+"</name>";
				strNode+="<description> </description></image>";
				XmlDocumentFragment xmldNodeFragment = m_xmldDescription.CreateDocumentFragment();
				xmldNodeFragment.InnerXml = strNode;
				XmlNode xmldImagesNode = m_xmldDescription.DocumentElement;
				// The new entry goes last under the root, so it ends the Next/Previous order.
				xmldImagesNode.AppendChild(xmldNodeFragment);m_bModified = true;
			}
		}

		/// <summary>
		/// Copies the input character by character. The apostrophe, &lt;, &gt; and &amp; become
		/// named entities, # and @ become numeric references, and every other character is copied
		/// as is, so "a&amp;b" gives "a&amp;amp;b".
		/// </summary>
		public string String2Xml(string strInput)
		{
			string strOutput = "";
			for (int i = 0; i < strInput.Length; i++)
			{
				switch (strInput[i])
				{
					case '\'':
						strOutput+="&apos;";
						break;
					case '<':
						strOutput+="&lt;";
						break;
					case '>':
						strOutput+="&gt;";
						break;
					case '&':
						strOutput+="&amp;";
						break;
					case '#':
						strOutput+="&#35;";
						break;
					case '@':
						strOutput+="&#64;";
						break;
					case '%':
					case '?':
					case '$':
					case '=':
					default:
						strOutput+=strInput[i];	
						break;
				}
			}
			return strOutput;
		}

		public string NextImageName(string imageFilePath)
		{
			XmlNode xmldImageNode = GetNodeByFilename(imageFilePath);
			if (null != xmldImageNode)
			{
				try
				{
					// The adjacent sibling follows document order. For the last entry it is null
					// and "" is returned; a sibling without a filename child throws, which is also
					// caught and gives "".
					XmlNode xmldNextImageNode = xmldImageNode.NextSibling;
					if (xmldNextImageNode != null)
					{
						return xmldNextImageNode.SelectSingleNode("filename").InnerText;
					}
				}
				catch {}
			}
			return "";
		}

		public string PreviousImageName(string imageFilePath)
		{
			XmlNode xmldImageNode = GetNodeByFilename(imageFilePath);
			if (null != xmldImageNode)
			{
				try
				{
					XmlNode xmldPreviousImageNode = xmldImageNode.PreviousSibling;
					if (xmldPreviousImageNode != null)
					{
						return xmldPreviousImageNode.SelectSingleNode("filename").InnerText;
					}
				}
				catch {}
			}
			return "";
		}
	}
}
