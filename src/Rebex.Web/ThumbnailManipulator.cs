/*
 * Renders and caches thumbnail files for a gallery's images, using the gallery's settings for
 * folder, format, size, transformation style and JPEG quality. The constructor reads those
 * settings once into fields. GetThumbFilePath maps an image path to its thumbnail path, which
 * ExistsThumbnail checks and CreateThumbnail writes. CreateThumbnail does nothing when the
 * thumbnail is at least as new as the image; otherwise it scales the image into a new bitmap and
 * saves it.
 */
using System;
using System.IO;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;

namespace Rebex.Web
{
	internal class ThumbnailManipulator
	{
		private ImageGallery m_ig;

		private string m_strFullThumbFolderPath;
		private ImageFormat m_imageformat;
		private int m_nThumbWidth;
		private int m_nThumbHeight;

		/// <param name="ig"></param>
		public ThumbnailManipulator(ImageGallery ig)
		{
			this.m_ig=ig;

			// Thumbnails live in the ThumbnailFolder subfolder beneath the full image folder.
			this.m_strFullThumbFolderPath=System.IO.Path.Combine(m_ig.ImageFolderFull, m_ig.ThumbnailFolder);

			// Only "gif", in any letter case, selects GIF; every other value, unknown ones
			// included, gives JPEG.
			switch (m_ig.ThumbnailImageFormat.ToLower())
			{
				case "gif":
					this.m_imageformat=ImageFormat.Gif;
					break;

				case "jpg": default:
					this.m_imageformat=ImageFormat.Jpeg;
					break;
			}

			// A missing or non-numeric width makes int.Parse throw, and the catch falls back to
			// 100; ThumbnailWidth='abc' gives 100.
			try
			{
				this.m_nThumbWidth=int.Parse(m_ig.ThumbnailWidth);
			}
			catch
			{
				this.m_nThumbWidth=100;
			}

			try
			{
				this.m_nThumbHeight=int.Parse(m_ig.ThumbnailHeight);
			}
			catch
			{
				this.m_nThumbHeight=100;
			}
		}

		/// <param name="strImageFilePath"></param>
		/// <returns></returns>
		private string GetThumbFilePath(string strImageFilePath)
		{
			string strThumbFileName=Path.GetFileNameWithoutExtension(strImageFilePath);
			// The extension comes from the lowercased format name, so a.png becomes a.jpeg, or
			// a.gif for GIF.
			strThumbFileName=strThumbFileName+"."+this.m_imageformat.ToString().ToLower();
			return Path.Combine(this.m_strFullThumbFolderPath, strThumbFileName);
		}

		/// <param name="strImageFilePath"></param>
		/// <returns></returns>
		public bool ExistsThumbnail(string strImageFilePath)
		{
			return File.Exists(GetThumbFilePath(strImageFilePath));
		}

		/// <param name="strImageFilePath"></param>
		public void CreateThumbnail(string strImageFilePath)
		{
			string strThumbFilePath=GetThumbFilePath(strImageFilePath);
			// Equal write times count as up to date, so nothing is redrawn or rewritten.
			if (File.Exists(strThumbFilePath) && 
				File.GetLastWriteTime(strThumbFilePath)>=File.GetLastWriteTime(strImageFilePath))
			{
				return;
			}
			Directory.CreateDirectory(this.m_strFullThumbFolderPath);

			using (Image img=Image.FromFile(strImageFilePath))
			{
				int nWidth=this.m_nThumbWidth;
				int nHeight=this.m_nThumbHeight;
				Rectangle rectDest=new Rectangle(0, 0, nWidth, nHeight);

				switch (m_ig.ThumbnailTransformationStyle.ToLower())
				{
					case "crop_center":
						// The larger ratio fills the whole box, and the overflow is split evenly.
						// For example, 200x100 into 50x40 gives a scale of max(0.25, 0.4) = 0.4, a
						// size of 80x40 and an x offset of -15, so 15 pixels are cut on each side.
						double dScale=Math.Max(nWidth*1.0/img.Width, nHeight*1.0/img.Height);
						int nScaledWidth=(int)Math.Round(img.Width*dScale);
						int nScaledHeight=(int)Math.Round(img.Height*dScale);
						rectDest=new Rectangle((nWidth-nScaledWidth)/2, (nHeight-nScaledHeight)/2, nScaledWidth, nScaledHeight);
						break;

					case "preserve_width":
						// The height follows the aspect ratio, so 200x100 at width 50 gives 25.
						// Math.Max keeps very wide images at least 1 pixel high.
						nHeight=Math.Max(1, (int)Math.Round(img.Height*nWidth*1.0/img.Width));
						rectDest=new Rectangle(0, 0, nWidth, nHeight);
						break;

					case "preserve_height":
						nWidth=Math.Max(1, (int)Math.Round(img.Width*nHeight*1.0/img.Height));
						rectDest=new Rectangle(0, 0, nWidth, nHeight);
						break;

					// The whole image is squeezed into the configured box, whatever its aspect
					// ratio.
					case "stretch": default:
						break;
				}

				using (Bitmap thumb=new Bitmap(nWidth, nHeight))
				{
					using (Graphics g=Graphics.FromImage(thumb))
					{
						g.InterpolationMode=InterpolationMode.HighQualityBicubic;
						g.DrawImage(img, rectDest);
					}

					// To pass the quality setting, the JPEG encoder is looked up and the method
					// returns once it has saved. If no JPEG encoder is found, the save below runs
					// without a quality setting.
					if (this.m_imageformat.Equals(ImageFormat.Jpeg))
					{
						foreach (ImageCodecInfo codec in ImageCodecInfo.GetImageEncoders())
						{
							if (codec.FormatID==ImageFormat.Jpeg.Guid)
							{
								EncoderParameters eps=new EncoderParameters(1);
								eps.Param[0]=new EncoderParameter(Encoder.Quality, m_ig.ThumbnailQuality);
								thumb.Save(strThumbFilePath, codec, eps);
								return;
							}
						}
					}
					thumb.Save(strThumbFilePath, this.m_imageformat);
				}
			}
		}

	}
}
