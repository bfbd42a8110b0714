/*
 * Fills one gallery item's HTML from the gallery's thumbnail template by replacing placeholder
 * tokens such as {img_url_abs}, {thumb_width} or {img_size_kb} with values for a single image
 * file. The constructor works out folder paths, absolute URLs and the thumbnail format once, so
 * one instance can render items for many images. CreateItem checks the tokens in a fixed order and
 * opens the main image, the thumbnail or the file info only when a token needs them. It disposes
 * the opened images at the end. Names and descriptions come from the ImageDescriptionStore passed
 * to the constructor.
 */
using System;
using System.IO;
using System.Drawing;
using System.Drawing.Imaging;
using System.Web;

namespace Rebex.Web
{
	internal class ThumbHTMLCodeCreator
	{
		private ImageGallery m_ig;
		private ImageDescriptionStore m_ids;

		private string m_strThumbnailTemplateContent;
		/// <summary>
		/// Relative thumbnail folder, used for {thumb_url_rel}; the Full variant below is the
		/// physical folder from which thumbnails are opened for their sizes.
		/// </summary>
		private string m_strRelThumbFolderPath;
		private string m_strFullThumbFolderPath;
		private string m_strAbsImageUrl;
		private string m_strAbsThumbsUrl;
		/// <summary>
		/// Decides the thumbnail file extension that CreateItem appends to each image's base name.
		/// </summary>
		private ImageFormat m_imageformat;
		
		/// <param name="ig"></param>
		/// <param name="ids"></param>
		public ThumbHTMLCodeCreator(ImageGallery ig, ImageDescriptionStore ids)
		{
			this.m_ig=ig;
			this.m_ids=ids;
			
			this.m_strThumbnailTemplateContent=ig.ThumbnailTemplateContent;
			
			this.m_strRelThumbFolderPath=System.IO.Path.Combine(m_ig.ImageFolder, m_ig.ThumbnailFolder);
			this.m_strFullThumbFolderPath=System.IO.Path.Combine(m_ig.ImageFolderFull, m_ig.ThumbnailFolder);
			
			// GetDirectoryName drops the page name from the request URL, so the image and
			// thumbnail folders are combined onto the page's directory.
			this.m_strAbsImageUrl=System.IO.Path.GetDirectoryName(m_ig.Page.Request.Url.ToString());
			this.m_strAbsImageUrl=System.IO.Path.Combine(m_strAbsImageUrl, m_ig.ImageFolder);
			this.m_strAbsThumbsUrl=System.IO.Path.Combine(m_strAbsImageUrl, m_ig.ThumbnailFolder);
			
			this.m_strAbsImageUrl=this.m_strAbsImageUrl.Replace("\\", "/");
			this.m_strAbsImageUrl=this.m_strAbsImageUrl.Replace("http:/", "http://");
			this.m_strAbsThumbsUrl=this.m_strAbsThumbsUrl.Replace("\\", "/");
			this.m_strAbsThumbsUrl=this.m_strAbsThumbsUrl.Replace("http:/", "http://");

			// Only "gif" (in any case) selects GIF. "jpg" and every other value give JPEG.
			switch (m_ig.ThumbnailImageFormat.ToLower())
			{
				case "gif":
					this.m_imageformat=ImageFormat.Gif;
					break;

				case "jpg": default:
					this.m_imageformat=ImageFormat.Jpeg;
					break;
			}
		}

		/// <param name="strImageFilePath"></param>
		/// <returns></returns>
		public string CreateItem(string strImageFilePath)
		{
			string strItemCode=this.m_strThumbnailTemplateContent;

			string strImageFileName=Path.GetFileName(strImageFilePath);
			string strThumbFileName=Path.GetFileNameWithoutExtension(strImageFilePath);
			// For example, photo.png with JPEG gives photo.jpeg, and with GIF gives photo.gif.
			strThumbFileName=strThumbFileName+"."+this.m_imageformat.ToString().ToLower();

			Image img=null;
			Image thumb=null;
			FileInfo fi=null;


			// description_template
			if (strItemCode.IndexOf("{description_template}")>=0)
			{
				// The description template is inserted first so that the tokens it contains are
				// replaced by the steps that follow.
				strItemCode=
					strItemCode.Replace("{description_template}", m_ig.DescriptionTemplateContent);
			}

			// img_url_abs
			if (strItemCode.IndexOf("{img_url_abs}")>=0)
			{
				// The file name is HTML-encoded before it goes into the URL, and the Path.Combine
				// separator is then turned into a slash.
				string strTemp=Path.Combine(this.m_strAbsImageUrl, HttpUtility.HtmlEncode(strImageFileName));
				strTemp=strTemp.Replace("\\", "/");
				strItemCode=
					strItemCode.Replace("{img_url_abs}", strTemp);
			}

			// img_url_rel
			if (strItemCode.IndexOf("{img_url_rel}")>=0)
			{
				string strTemp=Path.Combine(m_ig.ImageFolder, HttpUtility.HtmlEncode(strImageFileName));
				strTemp=strTemp.Replace("\\", "/");
				strItemCode=
					strItemCode.Replace("{img_url_rel}", strTemp);
			}

			// img_width
			if (strItemCode.IndexOf("{img_width}")>=0)
			{
				if (img==null) 
				{
					// The image is loaded once and shared by the width and height tokens. It is
					// disposed at the end of the method.
					img=Image.FromFile(strImageFilePath);
				}
				string strTemp=img.Width.ToString();
				strItemCode=
					strItemCode.Replace("{img_width}", strTemp);
			}

			// img_height
			if (strItemCode.IndexOf("{img_height}")>=0)
			{
				if (img==null) 
				{
					img=Image.FromFile(strImageFilePath);
				}
				string strTemp=img.Height.ToString();
				strItemCode=
					strItemCode.Replace("{img_height}", strTemp);
			}

			// thumb_url_abs
			if (strItemCode.IndexOf("{thumb_url_abs}")>=0)
			{
				string strTemp=Path.Combine(this.m_strAbsThumbsUrl, HttpUtility.HtmlEncode(strThumbFileName));
				strTemp=strTemp.Replace("\\", "/");
				strItemCode=
					strItemCode.Replace("{thumb_url_abs}", strTemp);
			}

			// thumb_url_rel
			if (strItemCode.IndexOf("{thumb_url_rel}")>=0)
			{
				string strTemp=Path.Combine(this.m_strRelThumbFolderPath, HttpUtility.HtmlEncode(strThumbFileName));
				strTemp=strTemp.Replace("\\", "/");
				strItemCode=
					strItemCode.Replace("{thumb_url_rel}", strTemp);
			}

			// thumb_width
			if (strItemCode.IndexOf("{thumb_width}")>=0)
			{
				// If the thumbnail file cannot be opened, the exception is swallowed and
				// {thumb_width} stays in the output unreplaced. The same applies to {thumb_height}
				// below.
				try
				{
					if (thumb==null) 
					{
						string strThumbPath=Path.Combine(m_strFullThumbFolderPath, strThumbFileName);
						thumb=Image.FromFile(strThumbPath);
					}
					string strTemp=thumb.Width.ToString();
					strItemCode=
						strItemCode.Replace("{thumb_width}", strTemp);
				}
				catch {}
			}

			// thumb_height
			if (strItemCode.IndexOf("{thumb_height}")>=0)
			{
				try
				{
					if (thumb==null) 
					{
						string strThumbPath=Path.Combine(m_strFullThumbFolderPath, strThumbFileName);
						thumb=Image.FromFile(strThumbPath);
					}
					string strTemp=thumb.Height.ToString();
					strItemCode=
						strItemCode.Replace("{thumb_height}", strTemp);
				}
				catch {}
			}

			// img_name
			if (strItemCode.IndexOf("{img_name}")>=0)
			{
				string strTemp="";
				// With ShowDescription off, the name, description, file name and size tokens are
				// all replaced by empty strings.
				if (m_ig.ShowDescription)
				{
					strTemp=m_ids.ReadName(strImageFilePath);
				}
				strItemCode=
					strItemCode.Replace("{img_name}", HttpUtility.HtmlEncode(strTemp));
			}

			// img_description
			if (strItemCode.IndexOf("{img_description}")>=0)
			{
				string strTemp="";
				if (m_ig.ShowDescription)
				{
					strTemp=this.m_ids.ReadDescription(strImageFilePath);
				}
				// The description is inserted as read, without HTML-encoding, unlike the name and
				// the file name.
				strItemCode=
					strItemCode.Replace("{img_description}", strTemp);
			}

			// img_filename
			if (strItemCode.IndexOf("{img_filename}")>=0)
			{
				string strTemp="";
				if (m_ig.ShowDescription)
				{
					if (m_ig.HideExtension)
					{
						strTemp=Path.GetFileNameWithoutExtension(strImageFilePath);
					}
					else
					{
						strTemp=strImageFileName;
					}
				}
				strItemCode=
					strItemCode.Replace("{img_filename}", HttpUtility.HtmlEncode(strTemp));
			}
			
			// img_size_kb
			if (strItemCode.IndexOf("{img_size_kb}")>=0)
			{
				string strTemp="";
				if (m_ig.ShowDescription)
				{
					if (fi==null) 
					{
						fi=new FileInfo(strImageFilePath);
					}
					// Kilobytes are rounded up: 1500 bytes is 1500/1024 = 1.46, which gives 2, and
					// 0 bytes gives 0.
					strTemp=((long)Math.Ceiling(fi.Length*1.0/1024)).ToString();
				}
				strItemCode=
					strItemCode.Replace("{img_size_kb}", strTemp);
			}

			// img_size_b
			if (strItemCode.IndexOf("{img_size_b}")>=0)
			{
				string strTemp="";
				if (m_ig.ShowDescription)
				{
					if (fi==null) 
					{
						fi=new FileInfo(strImageFilePath);
					}
					strTemp=fi.Length.ToString();
				}
				strItemCode=
					strItemCode.Replace("{img_size_b}", strTemp);
			}

			// Image.FromFile keeps the file open until disposal.
			if (img!=null)
			{
				img.Dispose();
			}
			if (thumb!=null)
			{
				thumb.Dispose();
			}
			return strItemCode;
		}

	}
}
