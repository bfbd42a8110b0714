/*
 * Server control that renders image thumbnails as one literal HTML block, followed by pager
 * controls, a notice row and a closing tag. Its string and numeric properties come from page
 * markup. The three templates are parsed as inner properties, and CreateChildControls copies their
 * literal text over the default content strings. CreateChilds asks ThumbHTMLCodeListCreator for
 * the HTML fragments of the page in CurrentPageIndex and lays them out in flow or table form. It
 * then adds a LinkButton for each other page, and a pager click stores the new index in view state
 * and rebuilds the children.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Collections.Specialized;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;


namespace Rebex.Web
{
	/// <summary>
	/// A class that represents serverside ImageGallery control.
	/// </summary>
	[
	DefaultProperty("Text"),
	ToolboxData("<{0}:ImageGallery id='ImageGallery1' runat=server></{0}:ImageGallery>"),
	ParseChildren(true, ChildrenAsProperties=true),
	PersistChildren(true),
	Designer("Rebex.Web.Design.ImageGalleryDesigner")
	]
	public class ImageGallery : System.Web.UI.Control, INamingContainer
	{
		/// <summary>
		/// Fixed notice text, added as the last row before the closing table tag on every build.
		/// </summary>
		private const string m_strDemoNotice = "<font size='1'><center>Created with <a href='http://www.gallery-vendor.example/ImageGallery/'>free Rebex Image Gallery</a>.</center></font>";

		#region Gallery Properties

		#region method ThumbnailTransformationStyleConverter.StringConverter

		/// <summary>
		/// Gives the designer's property grid a fixed drop-down list for
		/// ThumbnailTransformationStyle. GetStandardValuesExclusive returning true limits the grid
		/// to the listed values, and the static collection is built once per converter type.
		/// </summary>
		internal class ThumbnailTransformationStyleConverter : StringConverter
		{
			static private string[] defaultThumbnailTransformationStyle = new string[] { "stretch", "crop_center", "preserve_width", "preserve_height" };
			static private StandardValuesCollection svc = new StandardValuesCollection(defaultThumbnailTransformationStyle);

			public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
			{
				return true;
			}

			public override bool GetStandardValuesExclusive(ITypeDescriptorContext context)
			{
				return true;
			}

			public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
			{
				return svc;
			}
		}

		#endregion


		#region method RepeatLayoutConverter.StringConverter

		/// <summary>
		/// The same drop-down pattern for RepeatLayout; its two values match the cases CreateChilds
		/// handles.
		/// </summary>
		internal class RepeatLayoutConverter : StringConverter
		{
			static private string[] defaultRepeatLayout = new string[] { "table", "flow" };
			static private StandardValuesCollection svc = new StandardValuesCollection(defaultRepeatLayout);

			public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
			{
				return true;
			}

			public override bool GetStandardValuesExclusive(ITypeDescriptorContext context)
			{
				return true;
			}

			public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
			{
				return svc;
			}
		}

		#endregion


		#region method SortExpressionConverter.StringConverter

		/// <summary>
		/// Drop-down values for SortExpression; they are only offered in the designer, and the
		/// setter does not check them.
		/// </summary>
		internal class SortExpressionConverter : StringConverter
		{
			static private string[] defaultSortExpression = new string[] { "filename", "name", "description", "date", "size", "sorttag" };
			static private StandardValuesCollection svc = new StandardValuesCollection(defaultSortExpression);

			public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
			{
				return true;
			}

			public override bool GetStandardValuesExclusive(ITypeDescriptorContext context)
			{
				return true;
			}

			public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
			{
				return svc;
			}
		}

		#endregion


		#region method PrecreatingModeConverter.StringConverter

		/// <summary>
		/// Drop-down values for PrecreatingMode, offered in the designer only.
		/// </summary>
		internal class PrecreatingModeConverter : StringConverter
		{
			static private string[] defaultPrecreatingMode = new string[] { "noprecreating", "onfilechange", "onfirsttime" };
			static private StandardValuesCollection svc = new StandardValuesCollection(defaultPrecreatingMode);

			public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
			{
				return true;
			}

			public override bool GetStandardValuesExclusive(ITypeDescriptorContext context)
			{
				return true;
			}

			public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
			{
				return svc;
			}
		}

		#endregion


		#region method ThumbnailImageFormatConverter.StringConverter

		/// <summary>
		/// Drop-down values for ThumbnailImageFormat, offered in the designer only.
		/// </summary>
		internal class ThumbnailImageFormatConverter : StringConverter
		{
			static private string[] defaultThumbnailImageFormat = new string[] { "jpg", "gif" };
			static private StandardValuesCollection svc = new StandardValuesCollection(defaultThumbnailImageFormat);

			public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
			{
				return true;
			}

			public override bool GetStandardValuesExclusive(ITypeDescriptorContext context)
			{
				return true;
			}

			public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
			{
				return svc;
			}
		}

		#endregion

		/// <summary>
		/// Kept as a string; the designer parses it with int.Parse and falls back to 100 when it is
		/// not a number.
		/// </summary>
		private string m_strThumbnailHeight = "100";

		/// <summary>
		/// Height of the thumbnail image.
		/// </summary>
		[Category("Appearance"),
		Description("Height of the thumbnail image in pixels."),
		DefaultValue("100"),
		Browsable(true)]
		public string ThumbnailHeight
		{
			get
			{
				return m_strThumbnailHeight;
			}
			set
			{
				m_strThumbnailHeight = value;
			}
		}


		/// <summary>
		/// Has no initial value, so it starts null and the designer preview falls back to 100
		/// pixels.
		/// </summary>
		private string m_strThumbnailWidth;

		/// <summary>
		/// Width of the thumbnail image.
		/// </summary>		
		[Category("Appearance"),
		Description("Width of the thumbnail image in pixels."),		
		Browsable(true)]
		public string ThumbnailWidth
		{
			get
			{
				return m_strThumbnailWidth;
			}
			set
			{
				m_strThumbnailWidth = value;
			}
		}


		private string m_strThumbnailFolder = "_thumbs";

		/// <summary>
		/// Folder with thumbnails.
		/// </summary>
		[Category("Behavior"),
		Description("Name of folder  to store thumbnails in."),
		DefaultValue("_thumbs"),
		Browsable(true)]
		public string ThumbnailFolder
		{
			get
			{
				// An empty stored folder reads back as the default name.
				if (m_strThumbnailFolder.Length == 0)
					return "_thumbs";

				return m_strThumbnailFolder;
			}
			set
			{
				// Strips at most one leading and one trailing backslash, so \thumbs\ becomes
				// thumbs; inner separators are kept.
				string strValue = value;
				strValue = strValue.EndsWith("\\") ? strValue.Substring(0, strValue.Length - 1) : strValue;
				strValue = strValue.StartsWith("\\") ? strValue.Substring(1) : strValue;

				m_strThumbnailFolder = strValue;
			}
		}


		private string m_strThumbnailTransformationStyle = "stretch";

		/// <summary>
		/// Transformation style of the thumbnail image.
		/// </summary>
		[Category("Appearance"),
		Description("Determines the way the thumbnails are created."),
		DefaultValue("stretch"),
		Browsable(true),
		TypeConverterAttribute(typeof(ThumbnailTransformationStyleConverter))]
		public string ThumbnailTransformationStyle
		{
			get
			{
				return m_strThumbnailTransformationStyle;
			}
			set
			{
				m_strThumbnailTransformationStyle = value;
			}
		}


		/// <summary>
		/// Cells per table row; CreateChilds uses at least 1 even for 0 or negative values, and
		/// uses this value as the colspan of the title, pager and notice rows.
		/// </summary>
		private int m_nColumns = 4;

		/// <summary>
		/// Number of thumbnail columns.
		/// </summary>
		[Category("Appearance"),
		Description("Number of thumbnail columns."),
		DefaultValue(4),
		Browsable(true)]
		public int Columns
		{
			get
			{
				return m_nColumns;
			}
			set
			{
				m_nColumns = value;
			}
		}


		private bool m_bAllowPaging = false;

		/// <summary>
		/// Allow paging
		/// </summary>
		[Category("Appearance"),
		Description("Enables thumbnails paging."),
		DefaultValue(false),
		Browsable(true)]
		public bool AllowPaging
		{
			get
			{
				return m_bAllowPaging;
			}
			set
			{
				m_bAllowPaging = value;
			}
		}


		/// <summary>
		/// Rows per page; the getter reports any zero or negative value as 0, which the designer
		/// shows as 8 preview rows.
		/// </summary>
		private int m_nPageSize;

		/// <summary>
		/// Number of rows on one page
		/// </summary>
		[Category("Appearance"),
		Description("Number of rows on one page."),
		Browsable(true)]
		public int PageSize
		{
			get
			{
				if (m_nPageSize <= 0)
					return 0;

				return m_nPageSize;
			}
			set
			{
				m_nPageSize = value;
			}
		}


		private string m_strRepeatLayout = "table";

		/// <summary>
		/// Layout of repeated thumbnails
		/// </summary>
		[Category("Appearance"),
		Description("Style in which thumbnails are placed on the page."),
		DefaultValue("table"),
		Browsable(true),
		TypeConverterAttribute(typeof(RepeatLayoutConverter))]
		public string RepeatLayout
		{
			get
			{
				return m_strRepeatLayout;
			}
			set
			{
				m_strRepeatLayout = value;
			}
		}


		/// <summary>
		/// CellPadding, CellSpacing and Border are strings. CreateChilds writes each one only when
		/// it parses as an integer and drops other text, while the designer copies any non-empty
		/// value as it is.
		/// </summary>
		private string m_strCellPadding;

		/// <summary>
		/// Cell padding 
		/// </summary>
		[Category("Appearance"),
		Description("CellPadding if RepeatLayout is set to 'table'."),
		Browsable(true)]
		public string CellPadding
		{
			get
			{
				return m_strCellPadding;
			}
			set
			{
				m_strCellPadding = value;
			}
		}


		private string m_strCellSpacing;

		/// <summary>
		/// Cell spacing 
		/// </summary>
		[Category("Appearance"),
		Description("CellSpacing if RepeatLayout is set to 'table'."),
		Browsable(true)]
		public string CellSpacing
		{
			get
			{
				return m_strCellSpacing;
			}
			set
			{
				m_strCellSpacing = value;
			}
		}


		private string m_strCellAlign;

		/// <summary>
		/// Cell align 
		/// </summary>
		[Category("Appearance"),
		Description("CellAlign if RepeatLayout is set to 'table'."),
		Browsable(true)]
		public string CellAlign
		{
			get
			{
				// Null reads as empty, so CreateChilds can test Length without a null check; an
				// empty value leaves out the align attribute.
				if (m_strCellAlign == null)
					return "";

				return m_strCellAlign;
			}
			set
			{
				m_strCellAlign = value;
			}
		}

		private string m_strCellVAlign;

		/// <summary>
		/// Cell vertical align 
		/// </summary>
		[Category("Appearance"),
		Description("CellVAlign if RepeatLayout is set to 'table'."),
		Browsable(true)]
		public string CellVAlign
		{
			get
			{
				// Null reads as empty, and an empty value leaves out the valign attribute in
				// CreateChilds.
				if (m_strCellVAlign == null)
					return "";

				return m_strCellVAlign;
			}
			set
			{
				m_strCellVAlign = value;
			}
		}


		private string m_strBorder;

		/// <summary>
		/// Table border 
		/// </summary>
		[Category("Appearance"),
		Description("Border if RepeatLayout is set to 'table'."),
		Browsable(true)]
		public string Border
		{
			get
			{
				return m_strBorder;
			}
			set
			{
				m_strBorder = value;
			}
		}


		private string m_strPagerTemplateContent = "";

		/// <summary>
		/// Content of pager 
		/// </summary>
		[Browsable(false)]
		public string PagerTemplateContent
		{
			get
			{
				// Null reads back as an empty string.
				if (m_strPagerTemplateContent != null)
					return m_strPagerTemplateContent;

				return "";
			}
			set
			{
				m_strPagerTemplateContent = value;
			}
		}



		private string m_strImageFolder = "";

		/// <summary>
		/// Gallery image folder
		/// </summary>
		[Category("Behavior"),
		Description("Path to images."),
		Browsable(true)]
		public string ImageFolder
		{
			get
			{
				return m_strImageFolder;
			}
			set
			{
				m_strImageFolder = value;
			}
		}
		
		
		/// <summary>
		/// Maps ImageFolder to a physical path through MapPathSecure, or maps an empty path when
		/// ImageFolder is null or empty.
		/// </summary>
		[Browsable(false)]
		public string ImageFolderFull
		{
			get
			{	
				string directory = ImageFolder;
				if (directory == null || directory.Length == 0)
					directory = MapPathSecure("");
				else 
					directory = MapPathSecure(ImageFolder);
				
				return directory;
			}
		}

		/// <summary>
		/// Written as it is into a header row when non-empty; the designer shows it whenever it is
		/// non-null.
		/// </summary>
		private string m_strTitle;

		/// <summary>
		/// Gallery title
		/// </summary>
		[Category("Appearance"),
		Description("Title displayed on the top of image gallery."),
		Browsable(true)]
		public string Title
		{
			get
			{
				return m_strTitle;
			}
			set
			{
				m_strTitle = value;
			}
		}



		/// <summary>
		/// Default thumbnail markup with brace-delimited placeholders, replaced in
		/// CreateChildControls when ThumbnailTemplate yields literal text.
		/// </summary>
		private string m_strThumbnailTemplateContent = "<a href=\"{img_url_rel}\"><img src=\"{thumb_url_rel}\"/><br/>{img_name}</a>";

		/// <summary>
		/// Content of thumbnails template
		/// </summary>
		[Browsable(false)]
		public string ThumbnailTemplateContent
		{
			get
			{
				return m_strThumbnailTemplateContent;
			}
			set
			{
				m_strThumbnailTemplateContent = value;
			}
		}


		private bool m_bShowDescription = true;

		/// <summary>
		/// Show description
		/// </summary>
		[Category("Appearance"),
		Description("Enables displaying description for thumbnails."),
		DefaultValue(true),
		Browsable(true)]
		public bool ShowDescription
		{
			get
			{
				return m_bShowDescription;
			}
			set
			{
				m_bShowDescription = value;
			}
		}



		private string m_strDescriptionTemplateContent = "";

		/// <summary>
		/// Content of description template
		/// </summary>
		[Browsable(false)]
		public string DescriptionTemplateContent
		{
			get
			{
				// Turning ShowDescription off hides the stored content without clearing it, so
				// turning it back on restores it.
				if (ShowDescription == true)
					return m_strDescriptionTemplateContent;
				else
					return "";
			}
			set
			{
				m_strDescriptionTemplateContent = value;
			}
		}


		private bool m_bHideExtension = true;

		/// <summary>
		/// Hide file extension
		/// </summary>
		[Category("Appearance"),
		Description("Hides file extension if filename is used for thumbnail description."),
		DefaultValue(true),
		Browsable(true)]
		public bool HideExtension
		{
			get
			{
				return m_bHideExtension;
			}
			set
			{
				m_bHideExtension = value;
			}
		}


		private string m_strSortExpression = "filename";

		/// <summary>
		/// Sort expression
		/// </summary>
		[Category("Behavior"),
		Description("Sort expression thumbnails are sorted according to."),
		DefaultValue("filename"),
		Browsable(true),
		TypeConverterAttribute(typeof(SortExpressionConverter))]
		public string SortExpression
		{
			get
			{
				return m_strSortExpression;
			}
			set
			{
				m_strSortExpression = value;
			}
		}


		private bool m_bSortAscending = true;

		/// <summary>
		/// Sort ascending
		/// </summary>
		[Category("Behavior"),
		Description("Determines ascending or descending sorting."),
		DefaultValue(true),
		Browsable(true)]
		public bool SortAscending
		{
			get
			{
				return m_bSortAscending;
			}
			set
			{
				m_bSortAscending = value;
			}
		}

		private string m_strSortTagName = "description";

		/// <summary>
		/// Sort tag name
		/// </summary>
		[Category("Behavior"),
		Description("Name of tag in description file. According it's value is done sorting."),
		DefaultValue("description"),
		Browsable(true)]
		public string SortTagName
		{
			get
			{
				return m_strSortTagName;
			}
			set
			{
				m_strSortTagName = value;
			}
		}


		private string m_strImageExtension = "jpg;jpeg;gif;png;bmp";

		/// <summary>
		/// Extension of images
		/// </summary>
		[Category("Behavior"),
		Description("Files extensions that are treated as images, separated by ';'."),
		DefaultValue("jpg;jpeg;gif;png;bmp"),
		Browsable(true)]
		public string ImageExtension
		{
			get
			{
				return m_strImageExtension;
			}
			set
			{
				m_strImageExtension = value;
			}
		}


		private string m_strPrecreatingMode;

		/// <summary>
		/// PrecreatingMode
		/// </summary>
		[Category("Behavior"),
		Description("Determines when is created HTML code for thumbnails."),
		DefaultValue("noprecreating"),
		Browsable(true),
		TypeConverterAttribute(typeof(PrecreatingModeConverter))]
		public string PrecreatingMode
		{
			get
			{
				return m_strPrecreatingMode;
			}
			set
			{
				m_strPrecreatingMode = value;
			}
		}


		private string m_strThumbnailImageFormat = "jpg";

		/// <summary>
		/// Image format
		/// </summary>
		[Category("Behavior"),
		Description("Determines the image format of thumbnails."),
		DefaultValue("jpg"),
		Browsable(true),
		TypeConverterAttribute(typeof(ThumbnailImageFormatConverter))]
		public string ThumbnailImageFormat
		{
			get
			{
				return m_strThumbnailImageFormat;
			}
			set
			{
				m_strThumbnailImageFormat = value;
			}
		}


		private int m_nThumbnailQuality = 80;

		/// <summary>
		/// Image quality
		/// </summary>
		[Category("Behavior"),
		Description("Determines the quality of thumbnails."),
		DefaultValue(80),
		Browsable(true)]
		public int ThumbnailQuality
		{
			get
			{
				// Zero or negative quality reads as 80, the same as the initial value.
				if (m_nThumbnailQuality <= 0)
					return 80;

				return m_nThumbnailQuality;
			}
			set
			{
				m_nThumbnailQuality = value;
			}
		}

		#endregion

		#region ITemplate Members

		/// <summary>
		/// The page parser fills the template fields from inner elements (ParseChildren(true)); any
		/// of them stays null when the markup leaves it out, and CreateChildControls tolerates
		/// that.
		/// </summary>
		private ITemplate m_itPagerTemplate;
		/// <summary>
		/// A TemplateContainerAttribute that gets a template for Image Gallery pager.
		/// </summary>
		[Browsable(false)]
		public ITemplate PagerTemplate
		{
			get
			{
				return m_itPagerTemplate;
			}
			set
			{
				m_itPagerTemplate = value;
			}
		}

		
		private ITemplate m_itThumbnailTemplate;
		/// <summary>
		/// A TemplateContainerAttribute that gets a template for Image Gallery thumbnails.
		/// </summary>
		[Browsable(false)]
		public ITemplate ThumbnailTemplate
		{
			get
			{
				return m_itThumbnailTemplate;
			}
			set
			{
				m_itThumbnailTemplate = value;
			}
		}

		private ITemplate m_itDescriptionTemplate;
		/// <summary>
		/// A TemplateContainerAttribute that gets a template for Image Gallery description.
		/// </summary>
		[Browsable(false)]
		public ITemplate DescriptionTemplate
		{
			get
			{
				return m_itDescriptionTemplate;
			}
			set
			{
				m_itDescriptionTemplate = value;
			}
		}

		#endregion

		/// <summary>
		/// The index of the page currently displayed.
		/// </summary>
		[Category("Behavior"),
		Description("The index of the page currently displayed."),
		DefaultValue(0),
		Browsable(true)]
		public int CurrentPageIndex
		{
			get
			{
				// View state holds the index as a string; a missing entry or unparsable text
				// throws and is caught, giving page 0.
				try
				{
					return int.Parse(ViewState["CurrentPageIndex"].ToString());
				}
				catch
				{
					return 0;
				}
			}
			set
			{
				// Stored in ViewState so the index persists across postbacks.
				ViewState["CurrentPageIndex"] = value.ToString();
			}
		}



		/// <summary>
		/// Written as the outer table's class attribute in both layouts when not null; an empty
		/// string still produces an empty class attribute.
		/// </summary>
		private string m_strCssClass;

		/// <summary>
		/// Gets or sets CSS Class applied to the controll
		/// </summary>
		[Category("Appearance"),
		Description("CSS Class name applied to the controll"),
		DefaultValue(""),
		Browsable(true)]
		public string CssClass
		{
			get
			{
				return m_strCssClass;
			}
			set
			{
				m_strCssClass = value;
			}
		}


		#region create galleryt

		/// <summary>
		/// Creates child controls, overriden from base class
		/// </summary>
		protected override void CreateChildControls()
		{
			// Instantiates the pager template into a scratch control and takes the text of its
			// first child. A null template, no child or a non-literal first child throws and is
			// swallowed, leaving PagerTemplateContent unchanged, and empty text also keeps the
			// previous content.
			try
			{
				Control ctr = new Control();
				PagerTemplate.InstantiateIn(ctr);

				LiteralControl cnt = (LiteralControl)ctr.Controls[0];

				if (cnt.Text != null && cnt.Text.Length > 0)
				{
					PagerTemplateContent = cnt.Text;
				}
			}
			catch { }

			// The same extraction for ThumbnailTemplate; on any failure the default markup in
			// m_strThumbnailTemplateContent stays.
			try
			{
				Control ctr = new Control();
				ThumbnailTemplate.InstantiateIn(ctr);

				LiteralControl cnt = (LiteralControl)ctr.Controls[0];

				if (cnt.Text != null && cnt.Text.Length > 0)
				{
					ThumbnailTemplateContent = cnt.Text;
				}
			}
			catch { }

			// The same extraction for DescriptionTemplate; the setter stores the text even when
			// ShowDescription is false.
			try
			{
				Control ctr = new Control();
				DescriptionTemplate.InstantiateIn(ctr);

				LiteralControl cnt = (LiteralControl)ctr.Controls[0];

				if (cnt.Text != null && cnt.Text.Length > 0)
				{
					DescriptionTemplateContent = cnt.Text;
				}
			}
			catch { }

			// Runs after the template text is copied into the content properties, so
			// ThumbHTMLCodeListCreator, which receives this control, is created with them already
			// set.
			CreateChilds();
		}


		/// <summary>
		/// Command handler for pager LinkButtons, whose CommandArgument holds the zero-based page
		/// index; the button labelled 3 carries 2.
		/// </summary>
		private void PageClick(object sender, CommandEventArgs e) 
		{
			
			LinkButton b = (LinkButton)sender;
			string strPage = b.CommandArgument;
			try
			{
				// An unparsable argument resets the gallery to the first page.
				CurrentPageIndex = int.Parse(strPage);
			}
			catch
			{
				CurrentPageIndex = 0;
			}

			// Rebuilds at once so the chosen page appears in this response, replacing the children
			// built earlier by CreateChildControls.
			CreateChilds();
		}


		#region OnDataBinding

		/// <summary>
		/// Creates control child controls
		/// </summary>
		/// <param name="e">Event arguments</param>
		protected override void OnDataBinding(EventArgs e)
		{
			// Makes sure CreateChildControls has run and the gallery is built before the base
			// class raises DataBinding.
			this.EnsureChildControls();
			base.OnDataBinding(e);
		}

		#endregion

		#endregion



		#region Hidden

		private DataGrid dg = new DataGrid();

		/// <summary>
		/// vytvoreni ctr
		/// </summary>
		private void CreateChilds()
		{
			// Clearing first lets PageClick rebuild without duplicating the literal and pager
			// controls.
			this.Controls.Clear();

			string html = "";


			ThumbHTMLCodeListCreator htmlCreator = new ThumbHTMLCodeListCreator(this);

			// Fragments for the current page only; TotalPages on the same creator is read later
			// for the pager.
			StringCollection strcHTMLCodeList = htmlCreator.GetThumbHTMLCodeList(CurrentPageIndex);

			switch (this.RepeatLayout.ToLower())
			{
				case "flow":
				{
					// Flow layout joins all fragments into one cell with no separator between
					// them.
					html += "<table";
					if (CssClass != null)
						html += " class='" + CssClass + "'";
					html += " >";
					if (this.Title != null && this.Title.Length > 0)
						html += "<tr><th align='center'>" + this.Title + "</th></tr>";

					html += "<tr><td>";

					int nCount = strcHTMLCodeList.Count;
					if (nCount > 0)
					{
						for (int i = 0; i < nCount; i++)
						{
							html += strcHTMLCodeList[i];
						}
					}

					// The outer table stays open; the pager, the notice and the closing tag are
					// added as separate controls below.
					html += "</td></tr>";

					break;
				}

				case "table":
				{
					string align = "";
					string valign = "";
					html += "<table";
					if (CssClass != null)
						html += " class='" + CssClass + "'";
					// Each numeric attribute is written only if int.Parse succeeds, so CellPadding
					// "4" gives cellpadding='4' while "4px" is dropped.
					if (CellPadding != null)
					{
						try
						{
							int cp = int.Parse(CellPadding);
							html += " cellpadding='" + cp.ToString() + "'";
						}
						catch { }
					}
					if (CellSpacing != null)
					{
						try
						{
							int cs = int.Parse(CellSpacing);
							html += " cellspacing='" + cs.ToString() + "'";
						}
						catch { }
					}
					if (Border != null)
					{
						try
						{
							int bw = int.Parse(this.Border);
							html += " border='" + bw.ToString() + "'";
						}
						catch { }
					}
					html += ">";

					// Built once and reused in every cell.
					if (CellAlign.Length > 0)
						align = "align='" + CellAlign + "'";
					if (CellVAlign.Length > 0)
						valign = "valign='" + CellVAlign + "'";

					if (this.Title != null && this.Title.Length > 0)
						html += "<tr><th align='center' colspan='" + Columns.ToString() + "'>" + this.Title + "</th></tr>";

					int nCount = strcHTMLCodeList.Count;
					if (nCount > 0)
					{															
						// nInd advances in the inner loop, even past nCount for padding cells, so
						// the outer loop ends after the row holding the last fragment. With 10
						// fragments and Columns 4 this gives rows of 4, 4, then 2 fragments plus 2
						// empty cells.
						for (int nInd = 0; nInd < nCount; )
						{
							html += "<tr>";
							// Math.Max keeps at least one cell per row, so Columns 0 or negative
							// still moves nInd forward.
							for (int i = 0; i < Math.Max(Columns, 1); i++)
							{
								if (nInd < nCount)
									html += "<td " + align + " " + valign + ">" + strcHTMLCodeList[nInd] + "</td>";
								else
									html += "<td></td>";

								nInd++;
							}
							html += "</tr>";
						}
					}
					else
					{
						// An empty page still produces one row with an empty cell.
						html += "<tr><td></td></tr>";
					}

					break;
				}
				default:
				{
					// An unsupported layout renders a message row instead of thumbnails, inside a
					// table that is closed below like the others.
					html += "<table><tr><td><b>" + "RepeatLayout attribute value : '" + this.RepeatLayout + "' is not supported." + "</b></td></tr>";
					break;
				}
			}

			// The gallery markup goes in as one literal, so the pager LinkButtons that follow can
			// be real controls.
			LiteralControl cntHTML = new LiteralControl(html);
			this.Controls.Add(cntHTML);

			//
			// Paging
			//
			if (AllowPaging)
			{
				// TotalPages comes from the creator built above; with one page or none, no pager
				// row is added.
				int nCount = htmlCreator.TotalPages;
				if (nCount > 1)
				{
					// The pager row uses Columns as its colspan, matching the width of the table
					// layout.
					cntHTML = new LiteralControl("<tr><td colspan='" + Columns.ToString() + "' align='right'>");
					this.Controls.Add(cntHTML);

					for (int i = 0; i < nCount; i++)
					{
						// The current page is plain text and the others are LinkButtons; labels
						// are one-based and arguments zero-based.
						if (i == CurrentPageIndex)
						{
							cntHTML = new LiteralControl((i + 1).ToString());
							this.Controls.Add(cntHTML);
						}
						else
						{
							LinkButton b = new LinkButton();
							b.Text = (i + 1).ToString();

							b.CommandArgument = i.ToString();
							// The handler is attached on each build; because CreateChildControls
							// rebuilds these buttons on postback, the clicked button exists again
							// to raise Command.
							b.Command += new CommandEventHandler(this.PageClick);

							this.Controls.Add(b);
						}

						cntHTML = new LiteralControl("&nbsp;");
						this.Controls.Add(cntHTML);

					}
					cntHTML = new LiteralControl("</td></tr>");
					this.Controls.Add(cntHTML);
				}
			}
			// The notice row is added whether or not paging is on.
			string strDemoNoticeLine = "<tr><td colspan='" + Columns.ToString() + "'>" + m_strDemoNotice + "</td></tr>";

			cntHTML = new LiteralControl(strDemoNoticeLine);
			this.Controls.Add(cntHTML);

			// Closes the table opened in the layout switch, after the pager and notice rows.
			cntHTML = new LiteralControl("</table>");
			this.Controls.Add(cntHTML);
		}

		#endregion

	}
}
