/*
 * Holds a gallery folder's path and sort settings and loads the folder's description.xml into a
 * DataTable. The sort properties are only stored here, and GetFiles reads from
 * DescriptionFilePath, so ImageFolderFull must be set first.
 */
namespace Rebex.Web
{
	using System.Resources;
	using System.Data.SqlClient;
	using System.Security.Principal;
	using System.Web;
	using System.Web.UI;
	using System.Web.UI.WebControls;
	using System.Web.Security;
	using System.Data;

	internal class GalleryFolder
	{
		string _imageFolderFull;
		string _sortExpression;
		string _sortTagName;
		bool _sortAscending;

		
		public string ImageFolderFull
		{
			get { return _imageFolderFull; }
			set { _imageFolderFull = value; }
		}

		public string SortExpression
		{
			get { return _sortExpression; }
			set { _sortExpression = value; }
		}

		public bool SortAscending
		{
			get { return _sortAscending; }
			set { _sortAscending = value; }
		}

		public string SortTagName
		{
			get { return _sortTagName; }
			set { _sortTagName = value; }
		}

		public GalleryFolder(string imageFolder)
		{
		}

		public void GenerateThumbnails()
		{
		}

		public DataTable GetFiles()
		{
			DataSet ds = new DataSet();
			// ReadXml infers the tables from the XML's shape, and Tables[0] is the first table it
			// creates.
			ds.ReadXml(DescriptionFilePath);
			return ds.Tables[0];
		}

		public string DescriptionFilePath
		{
			// Plain concatenation with no separator added, so ImageFolderFull must already end
			// with one.
			get { return ImageFolderFull + "description.xml"; }
		}
	}
}
