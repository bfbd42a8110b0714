/*
 * Builds the design-time preview of ImageGallery as an HTML string of placeholder images. It reads
 * the sizing, layout, title, border and paging settings from the designed component. The flow or
 * table choice mirrors the runtime layout, but every cell uses the same fixed image.
 */
using System;
using System.ComponentModel;

using System.Web.UI;
using System.Web.UI.Design;
using System.Web.UI.Design.WebControls;
using System.Web.UI.WebControls;


namespace Rebex.Web.Design
{
	internal class ImageGalleryDesigner : System.Web.UI.Design.ControlDesigner
	{
		const string DefaultImageUrl = "vs:/images/update.bmp";

		/// <summary>
		/// Instantiates the thumbnail template into a throwaway control and returns an empty
		/// string, so the designer writes no inner markup back.
		/// </summary>
		public override string GetPersistInnerHtml()
		{
			ImageGallery ig = (ImageGallery)this.Component;
			ig.ThumbnailTemplate.InstantiateIn(new Control());

			return "";
		}


		public override string GetDesignTimeHtml()
		{
			string strHTML = "";
			ImageGallery ig = (ImageGallery)this.Component;

			// A null or non-numeric size makes int.Parse throw; the catch falls back to 100
			// pixels, and the height below does the same.
			int nImgWidth;
			try
			{
				nImgWidth = int.Parse(ig.ThumbnailWidth);
			}
			catch
			{
				nImgWidth = 100;
			}

			int nImgHeight;
			try
			{
				nImgHeight = int.Parse(ig.ThumbnailHeight);
			}
			catch
			{
				nImgHeight = 100;
			}

			strHTML = "<table>";
			if (ig.Title != null)
				strHTML += "<tr><td align='center'>" + ig.Title + "</td></tr>";

			strHTML += "<tr><td>";

			// The match ignores case, so "Flow" also selects a single row of 13 placeholders; any
			// other value draws the table grid.
			if (String.Compare(ig.RepeatLayout, "flow", true) == 0)
			{
				strHTML += "<table><tr>";
				for (int nInd = 0; nInd < 13; nInd++)
				{
					strHTML += "<td align='center'><img src='" + DefaultImageUrl + "' width='" + nImgWidth.ToString() + "' height='" + nImgHeight.ToString() + "'/></td>";
				}

				strHTML += "</tr></table>";
			}
			else
			{
				strHTML += "<table";
				if (ig.Border != null && ig.Border.Length > 0)
				{
					strHTML += " border='" + ig.Border + "'";
				}
				if (ig.CellPadding != null && ig.CellPadding.Length > 0)
				{
					strHTML += " cellpadding='" + ig.CellPadding + "'";
				}
				if (ig.CellSpacing != null && ig.CellSpacing.Length > 0)
				{
					strHTML += " cellspacing='" + ig.CellSpacing + "'";
				}
				strHTML += ">";

				// PageSize reports 0 when unset or negative; the preview then shows 8 rows, so
				// Columns 4 gives 32 placeholders.
				int rowsCount = ig.PageSize;
				if (rowsCount <= 0)
				{
					rowsCount = 8;
				}

				for (int nRow = 0; nRow < rowsCount; nRow++)
				{
					strHTML += "<tr>";
					for (int nInd = 0; nInd < ig.Columns; nInd++)
					{
						strHTML += "<td align='center'><img src='" + DefaultImageUrl + "' width='" + nImgWidth.ToString() + "' height='" + nImgHeight.ToString() + "'/></td>";
					}

					strHTML += "</tr>";
				}

				strHTML += "</table>";
			}
			strHTML += "</td></tr>";

			// A fixed sample pager, shown only when paging is on and PageSize is positive.
			if (ig.AllowPaging && ig.PageSize > 0)
			{
				strHTML += "<tr><td align='right'><u>1</u> <b>2</b> <u>3</u></td></tr>";
			}

			strHTML += "</table>";

			return strHTML;
		}

	}
}
