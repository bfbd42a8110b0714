/*
 * Caches rendered item HTML per page in _thumbhtmlcodelist.xml inside the thumbnail folder. The
 * constructor loads that file or falls back to an empty <pages/> root, so TotalPageNumber reads 0
 * when there is no cache. A write follows a fixed order: OpenNewThumbHTMLCodeList starts an XML
 * string, each AddThumbHTMLCodeList call appends one <page number='n'> of escaped <thumb> items,
 * and SaveThumbHTMLCodeList closes the root, reparses it, stamps creationtime and writes it to
 * disk.
 */
using System;
using System.IO;
using System.Collections.Specialized;
using System.Drawing.Imaging;
using System.Xml;
using System.Web;

namespace Rebex.Web
{
	internal class ThumbHTMLCodeListStore
	{
		private string m_strThumbHTMLCodeList="";
		private string m_strFullThumbHTMLCodeListFilePath;
		private XmlDocument m_xmldThumbHTMLCodeList;

		/// <param name="ig"></param>
		public ThumbHTMLCodeListStore(ImageGallery ig)
		{
			m_strFullThumbHTMLCodeListFilePath=System.IO.Path.Combine(ig.ImageFolderFull, ig.ThumbnailFolder);
			m_strFullThumbHTMLCodeListFilePath=System.IO.Path.Combine(m_strFullThumbHTMLCodeListFilePath, "_thumbhtmlcodelist.xml");
			
			m_xmldThumbHTMLCodeList=new XmlDocument();
			// With no resolver, external resources referenced by the loaded document are not
			// fetched.
			m_xmldThumbHTMLCodeList.XmlResolver=null;
			try
			{
				m_xmldThumbHTMLCodeList.Load(this.m_strFullThumbHTMLCodeListFilePath);
			}
			catch
			{
				m_xmldThumbHTMLCodeList.LoadXml("<?xml version=\"1.0\"?><pages/>");
			}
		}

		public int TotalPageNumber
		{
			get
			{
				return this.m_xmldThumbHTMLCodeList.SelectNodes("//page").Count;
			}
		}

		public DateTime GetLastModTime
		{
			get
			{
				try
				{
					XmlNode pages=m_xmldThumbHTMLCodeList.SelectSingleNode("pages");
					// creationtime is written with DateTime.Now.ToString() and parsed back here.
					// If it is missing or cannot be parsed, DateTime.MinValue is returned.
					string strLastModTime=pages.Attributes.GetNamedItem("creationtime").Value;
					return DateTime.Parse(strLastModTime);
				}
				catch
				{
					return DateTime.MinValue;
				}
			}
		}

		/// <param name="nPageNumber"></param>
		/// <returns></returns>
		public StringCollection GetThumbHTMLCodeList(int nPageNumber)
		{
			StringCollection thumbHTMLCodeList=new StringCollection();
			
			// The caller passes a zero-based index, and page 0 maps to number='1'. Each child's
			// InnerXml is decoded back into the original HTML.
			XmlNodeList nl=m_xmldThumbHTMLCodeList.SelectNodes("pages/page[@number='"+(nPageNumber+1)+"']/*");
			foreach(XmlNode node in nl)
			{
				thumbHTMLCodeList.Add(this.XMLDecode(node.InnerXml));
			}

			return thumbHTMLCodeList;
		} 

		/// <param name="sc"></param>
		/// <param name="nPageNumber"></param>
		public void AddThumbHTMLCodeList(StringCollection sc, int nPageNumber)
		{
			string page="<page number='"+nPageNumber+"'>";
			foreach(string strItem in sc)
			{
				// Items are escaped so the HTML is stored as text inside each thumb element, not
				// as markup.
				page=page+"<thumb>"+this.XMLEncode(strItem)+"</thumb>";
			}
			page=page+"</page>";
			this.m_strThumbHTMLCodeList=this.m_strThumbHTMLCodeList+page;
		}

		public void OpenNewThumbHTMLCodeList()
		{
			this.m_strThumbHTMLCodeList="<?xml version=\"1.0\"?><pages>";
		}

		public void SaveThumbHTMLCodeList()
		{
			this.m_strThumbHTMLCodeList=this.m_strThumbHTMLCodeList+"</pages>";
			this.m_xmldThumbHTMLCodeList=new XmlDocument();
			try
			{
				this.m_xmldThumbHTMLCodeList.LoadXml(this.m_strThumbHTMLCodeList);
			}
			catch
			{
				// If the assembled string does not parse, it is replaced by one page holding a
				// message.
				this.m_xmldThumbHTMLCodeList.LoadXml("<?xml version=\"1.0\"?><pages><page number='1'><thumb><b>Thumbnail template code must be in XHTML format.</b></thumb></page></pages>");
			}
			XmlAttribute att=this.m_xmldThumbHTMLCodeList.CreateAttribute("creationtime");
			att.Value=DateTime.Now.ToString();
			XmlNode pagesNode=this.m_xmldThumbHTMLCodeList.SelectSingleNode("pages");
			pagesNode.Attributes.Append(att);
			// Save errors are ignored, so the in-memory document keeps the new pages even if the
			// file is not written.
			try
			{
			this.m_xmldThumbHTMLCodeList.Save(this.m_strFullThumbHTMLCodeListFilePath);
			}
			catch
			{
			}
		}

		/// <param name="strInput"></param>
		/// <returns></returns>
		private string XMLEncode(string strInput)
		{
			string strOutput=strInput;
			// "&" is escaped first so the entities added afterwards are not escaped again.
			strOutput=strOutput.Replace("&","&amp;");
			strOutput=strOutput.Replace("\"","&quot;");
			strOutput=strOutput.Replace("'","&apos;");
			strOutput=strOutput.Replace("<","&lt;");
			strOutput=strOutput.Replace(">","&gt;");
			strOutput=strOutput.Replace("%","&#37;");
			return strOutput;
		}

		/// <param name="strInput"></param>
		/// <returns></returns>
		private string XMLDecode(string strInput)
		{
			string strOutput=strInput;
			strOutput=strOutput.Replace("&quot;","\"");
			strOutput=strOutput.Replace("&apos;","'");
			strOutput=strOutput.Replace("&lt;","<");
			strOutput=strOutput.Replace("&gt;",">");
			strOutput=strOutput.Replace("&#37;","%");
			// "&amp;" is decoded last, so "&amp;lt;" becomes "&lt;" and not "<".
			strOutput=strOutput.Replace("&amp;","&");
			return strOutput;
		}

	}
}
