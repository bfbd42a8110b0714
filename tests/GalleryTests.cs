/*
 * Tests the ImageGallery control through real page requests. Each test builds a Site with gallery
 * markup, adds generated pictures, and then fetches the page with Get or follows a page link with
 * Click. It then checks the rendered HTML and the files written under the image folder. Most
 * galleries use a ThumbnailTemplate that wraps placeholders in square brackets, so Items can pull
 * the rendered values out in page order.
 */
using System;
using System.IO;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.Text.RegularExpressions;
using Xunit;

namespace Rebex.Web.Tests
{
	public class GalleryTests
	{
		/// <param name="strPage"></param>
		/// <returns>The items of the page: what the templates put in brackets, comma separated.</returns>
		private static string Items(string strPage)
		{
			string strItems="";
			// The pattern captures the text between "[" and "]" when it holds no "]" or newline.
			// Matches are joined with commas, and a page without brackets gives an empty string.
			foreach (Match m in Regex.Matches(strPage, "\\[([^\\]\n]*)\\]"))
			{
				strItems+=(strItems.Length>0 ? "," : "")+m.Groups[1].Value;
			}
			return strItems;
		}

		[Fact]
		public void TableLayoutListsPicturesAndWritesThumbnails()
		{
			// ImageExtension lists png and JPG, and the test expects b.jpg to be shown and d.bmp
			// to be left out. The non-numeric CellSpacing='x' is expected to be absent from the
			// table tag.
			using (Site site=new Site(
				"<rx:ImageGallery id='g' runat='server' ImageFolder='images' ImageExtension='png;JPG' Title='Holiday' Columns='2' Border='3' CellPadding='4' CellSpacing='x' CellAlign='center' CssClass='gal'/>"))
			{
				site.AddPicture("a.png", 40, 30);
				site.AddPicture("b.jpg", 40, 30);
				site.AddPicture("c.png", 40, 30);
				site.AddPicture("d.bmp", 40, 30);
				string strPage=site.Get();

				Assert.Contains("<table class='gal' cellpadding='4' border='3'><tr><th align='center' colspan='2'>Holiday</th></tr><tr><td align='center' >", strPage);
				// Three pictures match the extensions, and each is expected to get a .jpeg
				// thumbnail under _thumbs.
				MatchCollection thumbs=Regex.Matches(strPage, "<img src=\"images/(_thumbs/\\w+\\.jpeg)\"/>");
				Assert.Equal(3, thumbs.Count);
				foreach (Match m in thumbs)
				{
					Assert.True(File.Exists(Path.Combine(site.m_strImageDir, m.Groups[1].Value)), m.Value);
				}
				// Three pictures in two columns leave the second row with one empty cell.
				Assert.Contains("c.jpeg\"/><br/>c</a></td><td></td></tr>", strPage);
				Assert.DoesNotContain("d.", strPage);
				string strDescription=File.ReadAllText(Path.Combine(site.m_strImageDir, "_thumbs/description.xml"));
				Assert.Contains("<filename>b.jpg</filename>", strDescription);
				Assert.DoesNotContain("d.bmp", strDescription);
			}
			// Columns='0' is expected to put each picture in its own row.
			using (Site site=new Site("<rx:ImageGallery runat='server' ImageFolder='images' Columns='0'><ThumbnailTemplate>[{img_filename}]</ThumbnailTemplate></rx:ImageGallery>"))
			{
				site.AddPicture("a.png", 20, 20);
				site.AddPicture("b.png", 20, 20);
				Assert.Contains("<tr><td  >[a]</td></tr><tr><td  >[b]</td></tr>", site.Get());
			}
		}

		[Fact]
		public void ThumbnailsFollowTransformationStyleAndFormat()
		{
			string strGalleries="";
			foreach (string strAttributes in new string[] {
				"ThumbnailFolder='s' ThumbnailTransformationStyle='stretch' ThumbnailWidth='50' ThumbnailHeight='40'",
				"ThumbnailFolder='c' ThumbnailTransformationStyle='crop_center' ThumbnailWidth='50' ThumbnailHeight='40'",
				"ThumbnailFolder='w' ThumbnailTransformationStyle='preserve_width' ThumbnailWidth='50' ThumbnailHeight='40'",
				"ThumbnailFolder='h' ThumbnailTransformationStyle='preserve_height' ThumbnailWidth='50' ThumbnailHeight='40'",
				"ThumbnailFolder='g' ThumbnailImageFormat='gif'" })
			{
				// Each gallery has its own ThumbnailFolder, so the five settings never write the
				// same thumbnail file.
				strGalleries+="<rx:ImageGallery runat='server' ImageFolder='images' "+strAttributes+
					"><ThumbnailTemplate>[{thumb_url_rel} {thumb_width}x{thumb_height}]</ThumbnailTemplate></rx:ImageGallery>";
			}
			using (Site site=new Site(strGalleries))
			{
				site.AddPicture("a.png", 200, 100);
				string strPage=site.Get();

				// The source is 200x100. Stretch and crop keep the 50x40 box, preserve_width gives
				// 50 wide and 100*50/200 = 25 high, and preserve_height gives 200*40/100 = 80 wide
				// and 40 high. The GIF gallery sets no size and so gets the default 100x100.
				Assert.Equal("images/s/a.jpeg 50x40,images/c/a.jpeg 50x40,images/w/a.jpeg 50x25,images/h/a.jpeg 80x40,images/g/a.gif 100x100", Items(strPage));
				// Cropping scales by 0.4 to 80x40 at x offset -15, so pixel (1,10) comes from
				// source point (40,25). That point lies inside the ellipse. Stretching maps the
				// same pixel to (4,25), which lies outside it.
				using (Bitmap crop=new Bitmap(Path.Combine(site.m_strImageDir, "c/a.jpeg")))
				{
					// Cut from the middle, the ellipse reaches the left edge here; stretched or cut from the left, the background shows.
					Color color=crop.GetPixel(1, 10);
					Assert.True(color.R>100 && color.B<100, color.ToString());
				}
				using (Image gif=Image.FromFile(Path.Combine(site.m_strImageDir, "g/a.gif")))
				{
					Assert.Equal(ImageFormat.Gif, gif.RawFormat);
				}

				// Writing a square picture over a.png makes the image newer than its thumbnail, so
				// the thumbnail is expected to be redrawn at 50x100/100 = 50 high.
				site.AddPicture("a.png", 100, 100);
				Assert.Contains("images/w/a.jpeg 50x50", Items(site.Get()));
			}
		}

		[Fact]
		public void TemplatePlaceholdersAndShowDescription()
		{
			string strTemplate="<ThumbnailTemplate>[{img_url_rel}|{img_url_abs}|{thumb_url_abs}|{img_width}x{img_height}|{img_name}|{img_description}|{img_filename}|{img_size_kb}|{img_size_b}|{description_template}]</ThumbnailTemplate>"+
				"<DescriptionTemplate><i>{img_name}</i></DescriptionTemplate>";
			using (Site site=new Site(
				"<rx:ImageGallery runat='server' ImageFolder='images'>"+strTemplate+"</rx:ImageGallery>"+
				"<rx:ImageGallery runat='server' ImageFolder='images' ThumbnailFolder='t' ShowDescription='false' HideExtension='false'>"+strTemplate+"</rx:ImageGallery>"))
			{
				site.AddPicture("my_pic.png", 30, 20);
				long nSize=new FileInfo(Path.Combine(site.m_strImageDir, "my_pic.png")).Length;
				string strPage=site.Get();

				// The size in KB rounds up, so 1025 bytes shows as 2. The name turns underscores
				// into spaces, and img_filename drops the extension. With ShowDescription='false',
				// every field from img_name onward is expected to be empty.
				Assert.Equal(
					"images/my_pic.png|http://127.0.0.1/images/my_pic.png|http://127.0.0.1/images/_thumbs/my_pic.jpeg|30x20|my pic| |my_pic|"+((nSize+1023)/1024)+"|"+nSize+"|<i>my pic</i>,"+
					"images/my_pic.png|http://127.0.0.1/images/my_pic.png|http://127.0.0.1/images/t/my_pic.jpeg|30x20||||||",
					Items(strPage));
			}
		}

		[Fact]
		public void SortExpressions()
		{
			string strGalleries="";
			foreach (string strAttributes in new string[] {
				"", "SortExpression='size'", "SortExpression='date'", "SortExpression='sorttag' SortTagName='rank'", "SortAscending='false'" })
			{
				strGalleries+="<rx:ImageGallery runat='server' ImageFolder='images' ThumbnailFolder='t' "+strAttributes+
					"><ThumbnailTemplate>[{img_filename}]</ThumbnailTemplate></rx:ImageGallery>";
			}
			using (Site site=new Site(strGalleries))
			{
				site.AddPicture("a.png", 10, 10);
				site.AddPicture("b.png", 300, 300);
				site.AddPicture("c.png", 100, 100);
				// The dates give an order that differs from both the name order and the size
				// order.
				File.SetLastWriteTime(Path.Combine(site.m_strImageDir, "a.png"), new DateTime(2020, 1, 3));
				File.SetLastWriteTime(Path.Combine(site.m_strImageDir, "b.png"), new DateTime(2020, 1, 1));
				File.SetLastWriteTime(Path.Combine(site.m_strImageDir, "c.png"), new DateTime(2020, 1, 2));
				Directory.CreateDirectory(Path.Combine(site.m_strImageDir, "t"));
				// The rank tags mix letter case so that the tag sort's comparison shows in the
				// result.
				File.WriteAllText(Path.Combine(site.m_strImageDir, "t/description.xml"),
					"<images><image><filename>a.png</filename><rank>y</rank></image><image><filename>b.png</filename><rank>Z</rank></image>"+
					"<image><filename>c.png</filename><rank>x</rank></image></images>");
				string strPage=site.Get();

				// The expected list has five groups of three. By name: a,b,c. By size: a (10), c
				// (100), b (300). By date: b, c, a. By tag: c (x), a (y), b (Z), which is a
				// case-insensitive order, since ordinal comparison would put Z first. Descending:
				// c,b,a.
				Assert.Equal("a,b,c,a,c,b,b,c,a,c,a,b,c,b,a", Items(strPage));
			}
		}

		/// <param name="strAttributes">More attributes of the gallery.</param>
		/// <param name="strAppSettings">appSettings entries of web.config.</param>
		/// <returns>A site whose gallery shows five pictures, two on a page.</returns>
		private static Site PagedSite(string strAttributes, string strAppSettings="")
		{
			// With Columns='2' and PageSize='1', each page is expected to show one row of two
			// pictures, so the five pictures fill three pages.
			Site site=new Site("<rx:ImageGallery runat='server' ImageFolder='images' Columns='2' AllowPaging='true' PageSize='1' "+strAttributes+
				"><ThumbnailTemplate>[{img_filename}]</ThumbnailTemplate></rx:ImageGallery>", strAppSettings);
			foreach (string strName in new string[] { "a", "b", "c", "d", "e" })
			{
				site.AddPicture(strName+".png", 20, 20);
			}
			return site;
		}

		[Fact]
		public void PagingShowsPageLinksThatPostBack()
		{
			using (Site site=PagedSite(""))
			{
				string strPage=site.Get();
				Assert.Equal("a,b", Items(strPage));
				// The current page number is plain text, and the other pages are links.
				Assert.Contains("align='right'>1&nbsp;<a", strPage);

				// Click posts back with the hidden fields of the page passed in, so each step must
				// use the page returned by the step before it.
				strPage=site.Click(strPage, "2");
				Assert.Equal("c,d", Items(strPage));
				Assert.Equal("e", Items(site.Click(strPage, "3")));
			}
		}

		[Fact]
		public void PrecreatedPagesOnFileChange()
		{
			using (Site site=PagedSite("PrecreatingMode='onfilechange'"))
			{
				string strPage=site.Get();
				Assert.Equal("a,b", Items(strPage));
				Assert.True(File.Exists(Path.Combine(site.m_strImageDir, "_thumbs/_thumbhtmlcodelist.xml")));
				Assert.Equal("c,d", Items(site.Click(strPage, "2")));

				// a0 sorts between a and b. With onfilechange, the new file is expected to rebuild
				// the precreated pages.
				site.AddPicture("a0.png", 20, 20);
				Assert.Equal("a,a0", Items(site.Get()));
			}
		}

		[Fact]
		public void PrecreatedPagesOnFirstTimeFromWebConfig()
		{
			// The mode comes from appSettings rather than from a gallery attribute. With
			// onfirsttime, the pages built first are kept, so a0 is expected never to appear.
			using (Site site=PagedSite("", "<add key='ImageGalleryItemPrecreatingMode' value='onfirsttime'/>"))
			{
				Assert.Equal("a,b", Items(site.Get()));

				site.AddPicture("a0.png", 20, 20);
				string strPage=site.Get();
				Assert.Equal("a,b", Items(strPage));
				Assert.Equal("c,d", Items(site.Click(strPage, "2")));
			}
		}

		[Fact]
		public void DescriptionStoreReadsWhatTheGalleryWrote()
		{
			// In descending order the store holds z, my_pic, a. Next and Previous follow that
			// order and return an empty string at either end.
			using (Site site=new Site("<rx:ImageGallery runat='server' ImageFolder='images' SortAscending='false'/>"))
			{
				site.AddPicture("a.png", 20, 20);
				site.AddPicture("my_pic.png", 20, 20);
				site.AddPicture("z.png", 20, 20);
				site.Get();

				ImageDescriptionStore ids=new ImageDescriptionStore(site.m_strImageDir, "_thumbs");
				string strPicture=Path.Combine(site.m_strImageDir, "my_pic.png");
				Assert.Equal("my pic", ids.ReadName(strPicture));
				Assert.Equal("", ids.ReadDescription(strPicture));
				// The filename element is looked up without regard to letter case.
				Assert.Equal("MY_PIC.PNG", ids.ReadElement("filename", "MY_PIC.PNG").ToUpper());
				Assert.Equal("", ids.ReadName("other.png"));
				Assert.Equal("a.png", ids.NextImageName(strPicture));
				Assert.Equal("z.png", ids.PreviousImageName(strPicture));
				Assert.Equal("", ids.PreviousImageName("z.png"));
				Assert.Equal("", ids.NextImageName("a.png"));
			}
		}

		[Fact]
		public void EveryOfferedRepeatLayoutRenders()
		{
			string strGalleries="";
			// Each standard value offered by the RepeatLayout converter gets its own gallery,
			// titled with that value.
			foreach (string strLayout in TypeDescriptor.GetProperties(typeof(ImageGallery))["RepeatLayout"].Converter.GetStandardValues())
			{
				strGalleries+="<rx:ImageGallery runat='server' ImageFolder='images' Columns='2' Title='"+strLayout+"' RepeatLayout='"+strLayout+
					"'><ThumbnailTemplate>[{img_filename}]</ThumbnailTemplate></rx:ImageGallery>";
			}
			using (Site site=new Site(strGalleries))
			{
				site.AddPicture("a.png", 20, 20);
				site.AddPicture("b.png", 20, 20);
				site.AddPicture("c.png", 20, 20);
				string strPage=site.Get();

				Assert.DoesNotContain("is not supported", strPage);
				// One layout is expected to put all pictures in a single cell. The expected items
				// list each picture twice, so the converter is expected to offer exactly two
				// layouts.
				Assert.Contains("<tr><td>[a][b][c]</td></tr>", strPage);
				Assert.Equal("a,b,c,a,b,c", Items(strPage));
			}
		}
	}
}
