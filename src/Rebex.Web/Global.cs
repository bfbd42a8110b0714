using System;

namespace Rebex.Web
{

	/// <summary>
	/// Image Gallery custom exception.
	/// </summary>
	public class ImageGalleryException: Exception
	{
		/// <summary>
		/// Types of error.
		/// </summary>
		public enum ErrorType
		{
			Unknown,
			Unauthorized 	// Unauthorized access 
		}

		/// <summary>
		/// Stays Unknown unless a constructor sets it.
		/// </summary>
		private ImageGalleryException.ErrorType m_eErrorType = ErrorType.Unknown;


		/// <summary>
		/// Type of accurred error.
		/// </summary>
		public ImageGalleryException.ErrorType Error
		{			
			get
			{
				return m_eErrorType;        
			}
		} 

		/// <summary>
		/// Any value without its own case, including casts of undefined numbers, gets "Unknown.".
		/// </summary>
		private static string ErrorDescription(ImageGalleryException.ErrorType eErrorType)
		{
			switch (eErrorType)
			{
				case ImageGalleryException.ErrorType.Unauthorized:		return "Unauthorized access.";
				default:												return "Unknown.";
			}
		}

		/// <summary>
		/// Creates an instance of ImageGalleryException object.
		/// </summary>
		/// <param name="eErrorType">Type of error.</param>
		internal ImageGalleryException(ImageGalleryException.ErrorType eErrorType)
			: base(ErrorDescription(eErrorType))
		{
			this.m_eErrorType = eErrorType;
		}


		internal ImageGalleryException(ImageGalleryException.ErrorType eErrorType, Exception oEx)
			: base(ErrorDescription(eErrorType), oEx)
		{
			this.m_eErrorType = eErrorType;
		}


		/// <summary>
		/// The caller's message replaces the standard description, but Error still reports the
		/// given type.
		/// </summary>
		internal ImageGalleryException(ImageGalleryException.ErrorType eErrorType, Exception oEx, string strMessage)
			: base(strMessage, oEx)
		{
			this.m_eErrorType = eErrorType;
		} 
	}

}
