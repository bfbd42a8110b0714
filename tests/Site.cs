using System;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Drawing;
using System.Drawing.Imaging;
using System.Web;
using System.Web.Hosting;

namespace Rebex.Web.Tests
{
	/// <summary>
	/// A temporary web site with Default.aspx, hosted in-process by ASP.NET.
	/// </summary>
	internal class Site : IDisposable
	{
		public string m_strDir;
		public string m_strImageDir;
		private Host m_host;

		/// <param name="strForm">Markup inside the page's form.</param>
		/// <param name="strAppSettings">appSettings entries of web.config.</param>
		public Site(string strForm, string strAppSettings="")
		{
			// A new folder per site keeps tests from seeing each other's pictures, thumbnails and
			// cached pages.
			this.m_strDir=Path.Combine(Path.GetTempPath(), "ig"+Guid.NewGuid().ToString("N"));
			this.m_strImageDir=Path.Combine(m_strDir, "images");
			string strBinDir=Path.Combine(m_strDir, "bin");
			Directory.CreateDirectory(m_strImageDir);
			Directory.CreateDirectory(strBinDir);
			// ASP.NET loads types from the site's bin folder, so both Host and the gallery control
			// must be copied there.
			foreach (string strAssembly in new string[] { typeof(Site).Assembly.Location, typeof(ImageGallery).Assembly.Location })
			{
				File.Copy(strAssembly, Path.Combine(strBinDir, Path.GetFileName(strAssembly)));
			}
			File.WriteAllText(Path.Combine(m_strDir, "web.config"),
				"<?xml version=\"1.0\"?><configuration><appSettings>"+strAppSettings+"</appSettings></configuration>");
			File.WriteAllText(Path.Combine(m_strDir, "Default.aspx"),
				"<%@ Page Language=\"C#\" %>\n<%@ Register TagPrefix=\"rx\" Namespace=\"Rebex.Web\" Assembly=\"Rebex.Web\" %>\n"+
				"<html><body><form runat=\"server\">"+strForm+"</form></body></html>");
		}

		/// <param name="strFileName">Name in the image folder; its extension gives the format.</param>
		/// <param name="nWidth"></param>
		/// <param name="nHeight"></param>
		public void AddPicture(string strFileName, int nWidth, int nHeight)
		{
			// The picture is a sky blue background with a dark red ellipse touching all four
			// edges. The crop test reads these colors.
			using (Bitmap bmp=new Bitmap(nWidth, nHeight))
			{
				using (Graphics g=Graphics.FromImage(bmp))
				{
					g.Clear(Color.SkyBlue);
					g.FillEllipse(Brushes.DarkRed, 0, 0, nWidth, nHeight);
				}
				// Only a name ending in lowercase ".jpg" is saved as JPEG. Every other name is
				// saved as PNG.
				ImageFormat format=strFileName.EndsWith(".jpg") ? ImageFormat.Jpeg : ImageFormat.Png;
				bmp.Save(Path.Combine(m_strImageDir, strFileName), format);
			}
		}

		/// <returns>The page as a first request gets it.</returns>
		public string Get()
		{
			// One application per site is created on first use and then reused, so later requests
			// see what earlier ones cached or wrote.
			if (m_host==null)
			{
				m_host=(Host)ApplicationHost.CreateApplicationHost(typeof(Host), "/", m_strDir);
			}
			return m_host.Process(null);
		}

		/// <param name="strPage">The page before, with its hidden fields.</param>
		/// <param name="strLinkText">Text of the page link to follow.</param>
		/// <returns>The page that the postback gives.</returns>
		public string Click(string strPage, string strLinkText)
		{
			// The postback target may appear with its quotes HTML-encoded as &#39;.
			Match m=Regex.Match(strPage, "__doPostBack\\((?:'|&#39;)([^'&]+)(?:'|&#39;)[^>]*>"+strLinkText+"</a>");
			StringBuilder sbForm=new StringBuilder("__EVENTARGUMENT=&__EVENTTARGET="+HttpUtility.UrlEncode(m.Groups[1].Value));
			// View state and event validation are sent back as the page held them: HTML-decoded,
			// then URL-encoded, so the postback raises the link's event.
			foreach (Match field in Regex.Matches(strPage, "name=\"(__VIEWSTATE\\w*|__EVENTVALIDATION)\"[^>]*value=\"([^\"]*)\""))
			{
				sbForm.Append("&"+field.Groups[1].Value+"="+HttpUtility.UrlEncode(HttpUtility.HtmlDecode(field.Groups[2].Value)));
			}
			return m_host.Process(sbForm.ToString());
		}

		public void Dispose()
		{
			// Any failure to delete is ignored, so Dispose never throws.
			try
			{
				Directory.Delete(m_strDir, true);
			}
			catch {}
		}
	}

	/// <summary>
	/// Runs inside the site's ASP.NET application domain.
	/// </summary>
	public class Host : MarshalByRefObject
	{
		/// <param name="strForm">The posted form, or null for a GET.</param>
		/// <returns></returns>
		public string Process(string strForm)
		{
			// The whole response is collected into a string and returned across the application
			// domain.
			StringWriter writer=new StringWriter();
			HttpRuntime.ProcessRequest(new Request(strForm, writer));
			return writer.ToString();
		}

		/// <summary>
		/// Null gives the remoting proxy an unlimited lease, so the reference held by Site stays
		/// valid between requests.
		/// </summary>
		public override object InitializeLifetimeService()
		{
			return null;
		}
	}

	/// <summary>
	/// Feeds ASP.NET a GET, or a POST whose form is the preloaded body.
	/// </summary>
	internal class Request : SimpleWorkerRequest
	{
		private byte[] m_abBody;

		/// <param name="strForm"></param>
		/// <param name="writer"></param>
		public Request(string strForm, TextWriter writer) : base("Default.aspx", "", writer)
		{
			if (strForm!=null)
			{
				// The form is URL-encoded, so ASCII holds every character.
				this.m_abBody=Encoding.ASCII.GetBytes(strForm);
			}
		}

		public override string GetHttpVerbName()
		{
			return m_abBody==null ? "GET" : "POST";
		}

		public override byte[] GetPreloadedEntityBody()
		{
			return m_abBody;
		}

		/// <summary>
		/// The body is handed over whole, so ASP.NET does not try to read more of it.
		/// </summary>
		public override bool IsEntireEntityBodyIsPreloaded()
		{
			return true;
		}

		/// <param name="nIndex"></param>
		/// <returns></returns>
		public override string GetKnownRequestHeader(int nIndex)
		{
			// Without these headers, ASP.NET would not parse the POST body as form fields.
			if (m_abBody!=null && nIndex==HeaderContentType)
			{
				return "application/x-www-form-urlencoded";
			}
			if (m_abBody!=null && nIndex==HeaderContentLength)
			{
				return m_abBody.Length.ToString();
			}
			return base.GetKnownRequestHeader(nIndex);
		}
	}
}
