/*
 * Produces the HTML items for one gallery page, and the total page count, in one of three modes.
 * The mode comes from the gallery's PrecreatingMode or, if that is empty, from the app setting
 * ImageGalleryItemPrecreatingMode. In NEVER mode, the default, each call scans the image folder,
 * sorts it, takes the requested page and, for each image on it, creates the thumbnail, writes the
 * description and renders the item. ONFILECHANGE renders every page into the
 * ThumbHTMLCodeListStore cache and rebuilds that cache when it is missing, older than an image, or
 * when a thumbnail is absent. ONFIRSTTIME reads the cache whenever it holds pages and otherwise
 * follows the ONFILECHANGE path. The current file list lives in m_scImageFileNames, which the sort
 * helpers read and replace.
 */
using System;
using System.IO;
using System.Collections.Specialized;
using System.Drawing.Imaging;
using System.Configuration;
using System.Web;

namespace Rebex.Web
{
	internal class ThumbHTMLCodeListCreator
	{
		private ImageGallery m_ig;
		
		/// <summary>
		/// Mode values that are missing or not recognised leave this at NEVER; the comparison
		/// ignores case.
		/// </summary>
		private int m_nItemPrecreatingMode=NEVER;
		private const int NEVER=1;
		private const int ONFILECHANGE=2;
		private const int ONFIRSTTIME=3;

		private StringCollection m_scImageFileNames=null;

		/// <param name="ig"></param>
		public ThumbHTMLCodeListCreator(ImageGallery ig)
		{
			this.m_ig=ig;
			
			string strItemPrecreatingMode=this.m_ig.PrecreatingMode;
			if ((strItemPrecreatingMode==null) || (strItemPrecreatingMode.Length==0))
			{
				strItemPrecreatingMode=ConfigurationSettings.AppSettings["ImageGalleryItemPrecreatingMode"];
			}
			
			if ((strItemPrecreatingMode!=null) && (strItemPrecreatingMode.Length>0))
			{
				if (string.Compare(strItemPrecreatingMode ,"OnFileChange",true)==0)
				{
					this.m_nItemPrecreatingMode=ONFILECHANGE;
				}
				else if (string.Compare(strItemPrecreatingMode ,"OnFirstTime",true)==0)
				{
					this.m_nItemPrecreatingMode=ONFIRSTTIME;
				}
			}
		}

		/// <summary>
		/// With ONFIRSTTIME and a cache that holds pages, the cached count is returned. Otherwise
		/// images are counted: 23 images with 4 columns and a PageSize of 2 give 8 per page and
		/// ceil(23/8) = 3 pages, and an empty folder gives 0. Without paging the count is 1.
		/// </summary>
		public int TotalPages
		{
			get
			{
				if (this.m_nItemPrecreatingMode==ONFIRSTTIME)
				{
					ThumbHTMLCodeListStore thcls=new ThumbHTMLCodeListStore(this.m_ig);
					if (thcls.TotalPageNumber>=1)
					{
						return thcls.TotalPageNumber;
					}
				}
				else if ((this.m_nItemPrecreatingMode!=NEVER) && (this.m_nItemPrecreatingMode!=ONFILECHANGE))
				{
					return 1;
				}

				if (this.m_ig.AllowPaging && this.m_ig.PageSize>0)
				{
					// The file list is built here only if no earlier call has filled it. When
					// GetThumbHTMLCodeList has already loaded and sorted it, that list is reused.
					if (this.m_scImageFileNames==null)
					{
						this.m_scImageFileNames=GetImageFileNames();
					}
					int nImagesInPage=this.m_ig.Columns*this.m_ig.PageSize;
					return (int)Math.Ceiling(this.m_scImageFileNames.Count*1.0/nImagesInPage);
				}
				return 1;
			}
		}

		/// <returns></returns>
		private StringCollection GetImageFileNames()
		{
			// Lists only the files directly inside ImageFolderFull and keeps those whose extension
			// matches, ignoring case, an entry of the semicolon-separated ImageExtension list.
			// Entries are compared without a leading dot, so "jpg;gif;" matches a.JPG and b.gif.
			string[] files;
			StringCollection imageExtensionCollection=new StringCollection();
			StringCollection imageFileNameCollection=new StringCollection();

			// Pick up the names of main image files.
			files=Directory.GetFiles(this.m_ig.ImageFolderFull);
			
			// Pick up the extentions of main image files.
			string strTemp=m_ig.ImageExtension;
			string strImageExt;
			int nExtBeginIndex=0, nExtLength, nSemicolonIndex=0;
			// Splits the list on semicolons and skips empty entries, so "jpg;;gif;" yields exactly
			// jpg and gif.
			while (nExtBeginIndex<strTemp.Length)
			{
				nSemicolonIndex=strTemp.IndexOf(";", nExtBeginIndex);
				if (nSemicolonIndex>=0)
				{
					nExtLength=nSemicolonIndex-nExtBeginIndex;
					strImageExt=strTemp.Substring(nExtBeginIndex, nExtLength);
					if (strImageExt.Length>0)
					{
						imageExtensionCollection.Add(strImageExt);
					}
					nExtBeginIndex=nSemicolonIndex+1;
				}
				else
				{
					strImageExt=strTemp.Substring(nExtBeginIndex);
					if (strImageExt.Length>0)
					{
						imageExtensionCollection.Add(strImageExt);
					}
					nExtBeginIndex=strTemp.Length;
				}
			}
			
			// Pick up main image files.
			for (int i=0; i<files.Length; i++)
			{
				strImageExt=Path.GetExtension(files[i]);
				if (strImageExt.Length>0)
				{
					// The leading dot is removed. Files without an extension compare as the empty
					// string and never match, because empty entries are never added.
					strImageExt=strImageExt.Substring(1);
				}
				foreach (string ext in imageExtensionCollection)
				{
					if (string.Compare(ext, strImageExt, true)==0)
					{
						imageFileNameCollection.Add(files[i]);
						break;
					}
				}
			}
			
			return imageFileNameCollection;
		}

		/// <param name="nPageNumber"></param>
		/// <returns></returns>
		public StringCollection GetThumbHTMLCodeList(int nPageNumber)
		{
			ThumbnailManipulator t; // Creates a thumbnail image.
			StringCollection thumbHTMLCodeList=null;
			ThumbHTMLCodeListStore thcls=new ThumbHTMLCodeListStore(this.m_ig);

			// nPageNumber is zero-based here, while the store numbers its pages from 1.
			switch (this.m_nItemPrecreatingMode)
			{
					// ThumbnailManipulator.CreateThumbnail(strFilePath) 
					// ImageDescriptionStore.WriteDescription(strFilePath) 
					// ThumbHTMLCodeCreator.CreateItem(strFilePath)
				case NEVER:
					this.m_scImageFileNames=GetImageFileNames();
					this.SortImageFiles();
					StringCollection pageImageFileNames=new StringCollection();

					// Get main image file names of a page.
					int nImagesInPage;
					// Page n holds indexes n*size up to n*size+size-1. For example, page 2 with 8
					// per page covers 16..23, and indexes past the end are skipped, so the last
					// page can be short. Without paging, every image is taken and the page number
					// is forced to 0.
					if (this.m_ig.AllowPaging && this.m_ig.PageSize>0)
					{
						nImagesInPage=this.m_ig.Columns*this.m_ig.PageSize;
					}
					else
					{
						nImagesInPage=this.m_scImageFileNames.Count;
						nPageNumber=0;
					}
					for (int j=0; j<nImagesInPage; j++)
					{
						int nIndex=(nPageNumber*nImagesInPage)+j;
						if (nIndex<this.m_scImageFileNames.Count)
						{
							string strImageFileName=this.m_scImageFileNames[nIndex];
							pageImageFileNames.Add(strImageFileName);
						}
					}
					// Create thumbnail of the pictures forming a page and HTML templates.
					ImageDescriptionStore ids=new ImageDescriptionStore(this.m_ig);
					t=new ThumbnailManipulator(this.m_ig);
					ThumbHTMLCodeCreator thcc=new ThumbHTMLCodeCreator(this.m_ig, ids);
					thumbHTMLCodeList=new StringCollection();
					foreach(string strImageFileName in pageImageFileNames)
					{
						t.CreateThumbnail(strImageFileName);
						ids.WriteDescription(strImageFileName);
						thumbHTMLCodeList.Add(thcc.CreateItem(strImageFileName));
					}
					// Descriptions are saved once, after every image on the page has been written.
					ids.SaveDescription();
					break;

				case ONFILECHANGE:
					this.m_scImageFileNames=GetImageFileNames();
					if (this.m_scImageFileNames.Count>0)
					{
						// The cache counts as stale if it has no pages, if any image's last write
						// time is at or after its creation time, or if any image has no thumbnail.
						// A creation time that cannot be read comes back as DateTime.MinValue,
						// which makes every image newer.
						bool isNotPrecreated=false;
						if (thcls.TotalPageNumber<1)
						{
							isNotPrecreated=true;
						}
						else
						{
							DateTime dtLastModTime=thcls.GetLastModTime;
							t=new ThumbnailManipulator(this.m_ig);
							foreach (string strImageFileName in this.m_scImageFileNames)
							{
								DateTime imageFileLastModTime=File.GetLastWriteTime(strImageFileName);
								if (dtLastModTime.CompareTo(imageFileLastModTime)<=0)
								{
									isNotPrecreated=true;
									break;
								}
								else if (!t.ExistsThumbnail(strImageFileName))
								{
									isNotPrecreated=true;
									break;
								}
							}
						}

						if (isNotPrecreated)
						{
							// Sorting happens only before a rebuild. Otherwise the order stored in
							// the cache is used.
							SortImageFiles();
							PrecreatePages(thcls);
						}
						thumbHTMLCodeList=thcls.GetThumbHTMLCodeList(nPageNumber);
					}
					else
					{
						// An empty image folder yields an empty list and leaves the cache file
						// untouched.
						thumbHTMLCodeList=new StringCollection();
					}
					break;

				case ONFIRSTTIME:
					if (thcls.TotalPageNumber<1)
					{
						// With no cache yet, ONFIRSTTIME builds it exactly as ONFILECHANGE does.
						goto case ONFILECHANGE;
					}
					else
					{
						thumbHTMLCodeList=thcls.GetThumbHTMLCodeList(nPageNumber);
					}
					break;
			}
			return thumbHTMLCodeList;
		}

		/// <param name="thcls"></param>
		private void PrecreatePages(ThumbHTMLCodeListStore thcls)
		{
			// Renders all of m_scImageFileNames, already sorted by the caller, into consecutive
			// store pages numbered from 1, creating thumbnails and descriptions as it goes.
			StringCollection thumbHTMLCodeList=new StringCollection();
			ImageDescriptionStore ids=new ImageDescriptionStore(this.m_ig);
			ThumbnailManipulator t=new ThumbnailManipulator(this.m_ig);
			ThumbHTMLCodeCreator thcc=new ThumbHTMLCodeCreator(this.m_ig, ids);
			
			thcls.OpenNewThumbHTMLCodeList();
			
			int count=0; 
			int nPageNumber=1;
			int nImagesInPage;
			// TotalPages counts the list already held in m_scImageFileNames. With one page or
			// fewer, everything goes onto a single page.
			if (this.TotalPages>1)
			{
				nImagesInPage=this.m_ig.Columns*this.m_ig.PageSize;
			}
			else
			{
				nImagesInPage=this.m_scImageFileNames.Count;
			}

			foreach (string strImageFileName in this.m_scImageFileNames)
			{
				t.CreateThumbnail(strImageFileName);
				ids.WriteDescription(strImageFileName);
				// When a page is full, it is flushed before the current item is added, and count
				// restarts at 1 for that item. With 8 per page, 20 images give pages of 8, 8 and
				// 4.
				if (count<nImagesInPage) 
				{
					count++;
				}
				else
				{
					thcls.AddThumbHTMLCodeList(thumbHTMLCodeList, nPageNumber);
					thumbHTMLCodeList.Clear();
					count=1;
					nPageNumber++;
				}
				thumbHTMLCodeList.Add(thcc.CreateItem(strImageFileName));
			}
			// The last page is stored after the loop. Callers reach this only with a non-empty
			// list, so that page holds at least one item.
			thcls.AddThumbHTMLCodeList(thumbHTMLCodeList, nPageNumber);
			thcls.SaveThumbHTMLCodeList();
			ids.SaveDescription();
		}

		private void SortImageFiles()
		{
			// Each sort key builds a collection mapping full path to key and sorts it into an
			// ordered list of paths. "sorttag" without a SortTagName, and any unknown expression,
			// fall back to sorting by file name.
			switch (m_ig.SortExpression.ToLower())
			{
				case "filename": 
					this.m_scImageFileNames=StringSort(FileNameCollection());
					break;
				case "name": 
					this.m_scImageFileNames=StringSort(NameCollection());
					break;
				case "description": 
					this.m_scImageFileNames=StringSort(DescriptionCollection());
					break;
				case "date": 
					this.m_scImageFileNames=DateSort(DateCollection());
					break;
				case "size": 
					this.m_scImageFileNames=LongSort(SizeCollection());
					break;
				case "sorttag":
					if ((m_ig.SortTagName!=null) && (m_ig.SortTagName.Length>0))
					{
						this.m_scImageFileNames=StringSort(SortTagCollection());
						break;
					}
					else
					{
						goto case "filename";
					}
				default:
					goto case "filename";
			}

			// Descending order is the ascending result reversed.
			if (!m_ig.SortAscending) 
			{
				StringCollection descFileNames=new StringCollection();
				
				for (int i=this.m_scImageFileNames.Count-1; i>=0; i--) 
				{
					descFileNames.Add(this.m_scImageFileNames[i]);
				}
				this.m_scImageFileNames=descFileNames;
			}
		}
		
		/// <returns></returns>
		private NameValueCollection FileNameCollection() 
		{
			// The key is the base file name without its extension. The full paths used as
			// collection keys are distinct.
			int nFileNames=m_scImageFileNames.Count;
			NameValueCollection nvc=new NameValueCollection(nFileNames); 
			for(int i=0; i<nFileNames; i++)
			{
				nvc.Add(
						m_scImageFileNames[i], 
						Path.GetFileNameWithoutExtension(m_scImageFileNames[i]));
			}
			return nvc;
		}
		
		/// <returns></returns>
		private NameValueCollection NameCollection() 
		{
			int nFileNames=m_scImageFileNames.Count;
			NameValueCollection nvc=new NameValueCollection(nFileNames); 
			ImageDescriptionStore ids=new ImageDescriptionStore(m_ig);
			for(int i=0; i<nFileNames; i++)
			{
				nvc.Add(
					m_scImageFileNames[i], 
					ids.ReadName(m_scImageFileNames[i]));
			}
			return nvc;
		}

		/// <returns></returns>
		private NameValueCollection DescriptionCollection()
		{
			int nFileNames=m_scImageFileNames.Count;
			NameValueCollection nvc=new NameValueCollection(nFileNames); 
			ImageDescriptionStore ids=new ImageDescriptionStore(m_ig);
			for(int i=0; i<nFileNames; i++)
			{
				nvc.Add(
							m_scImageFileNames[i], 
							ids.ReadDescription(m_scImageFileNames[i]));
			}
			return nvc;
		}
		
		/// <returns></returns>
		private NameValueCollection DateCollection()
		{
			// Times are stored as strings with ToString() and parsed back in DateSort with
			// DateTime.Parse.
			int nFileNames=this.m_scImageFileNames.Count;
			NameValueCollection nvc=new NameValueCollection(nFileNames); 
			for(int i=0; i<nFileNames; i++)
			{
				nvc.Add(
						m_scImageFileNames[i], 
						File.GetLastWriteTime(m_scImageFileNames[i]).ToString());
			}
			return nvc;
		}
		
		/// <returns></returns>
		private NameValueCollection SizeCollection()
		{
			int nFileNames=this.m_scImageFileNames.Count;
			NameValueCollection nvc=new NameValueCollection(nFileNames); 
			FileInfo	fi;
			for(int i=0; i<nFileNames; i++)
			{
				fi=new FileInfo(m_scImageFileNames[i]);
				nvc.Add(
						m_scImageFileNames[i], 
						fi.Length.ToString());
			}
			return nvc;
		}
		
		/// <returns></returns>
		private NameValueCollection SortTagCollection()
		{
			int nFileNames=m_scImageFileNames.Count;
			NameValueCollection nvc=new NameValueCollection(nFileNames); 
			ImageDescriptionStore ids=new ImageDescriptionStore(m_ig);
			string strSortTag=m_ig.SortTagName;
			for(int i=0; i<nFileNames; i++)
			{
				nvc.Add(
					m_scImageFileNames[i], 
					ids.ReadElement(strSortTag, m_scImageFileNames[i]));
			}
			return nvc;
		}

		#region Sort algorithms
		/// <param name="nvc"></param>
		/// <returns></returns>
		private StringCollection StringSort(NameValueCollection nvc) 
		{
			// Selection sort: each pass finds the smallest value, ignoring case, keeping the first
			// one on ties. It appends that entry's path and removes it, so the collection shrinks
			// and the outer loop runs the original count of times.
			StringCollection strCollection = new StringCollection();

			for(int j=nvc.Count; j>0; j--)
			{
				string minString=nvc.Get(0);
				int	position=0;
				for(int i=1; i<nvc.Count; i++)
				{
					if(string.Compare(minString, nvc.Get(i),true)>0)
					{
						minString=nvc.Get(i);
						position=i;
					}
				}
				strCollection.Add(nvc.GetKey(position));
				nvc.Remove(nvc.GetKey(position));
			}
			return strCollection;
		}

		/// <param name="nvc"></param>
		/// <returns></returns>
		private StringCollection LongSort(NameValueCollection nvc)
		{
			// The same selection sort, comparing values as long integers.
			StringCollection strCollection = new StringCollection();

			for(int j=nvc.Count-1; j>=0; j--)
			{
				string minString=nvc.Get(0);
				int	position=0;

				try
				{
					long nFirstSize=long.Parse(minString);
					for(int i=1; i<nvc.Count; i++)
					{
						try
						{
							long nSize=long.Parse(nvc.Get(i));
							if(nFirstSize>nSize)
							{
								nFirstSize=nSize;
								position=i;
							}
						}
						catch
						{
							nFirstSize=0;
							position=i;
						}
					}
				}
				catch
				{
				}

				strCollection.Add(nvc.GetKey(position));
				nvc.Remove(nvc.GetKey(position));
			}
			return strCollection;
		}
	
		/// <param name="nvc"></param>
		/// <returns></returns>
		private StringCollection DateSort(NameValueCollection nvc)
		{
			StringCollection strCollection = new StringCollection();

			// The same selection sort, comparing parsed dates. Values that fail to parse act as
			// DateTime.MinValue and come out first.
			for (int j=nvc.Count-1; j>=0; j--)
			{
				string minString=nvc.Get(0);
				int	position=0;

				try
				{
					DateTime d1=DateTime.Parse(minString);
					for(int i=1; i<nvc.Count; i++)
					{
						try
						{
							DateTime d=DateTime.Parse(nvc.Get(i));
							if(DateTime.Compare(d1,d)>0)
							{
								d1=d;
								position=i;
							}
						}
						catch
						{
							d1=DateTime.MinValue;
							position=i;
						}
					}
				}
				catch
				{
				}

				strCollection.Add(nvc.GetKey(position));
				nvc.Remove(nvc.GetKey(position));
			}
			return strCollection;
		}
		#endregion

	}
}
