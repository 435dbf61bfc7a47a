using System;
using System.Web;

namespace E2Explorer
{
	public class AmzItem
	{
		public int ImageWidth;
		public int ImageHeight;

		public Uri ImageUrl;
		public Uri Url;

		public string Title;
		public string AmazonId;

		/// <summary>
		/// Returns an empty string unless every field is present, so an incomplete item yields an
		/// empty list entry instead of a broken link.
		/// </summary>
		public string Html
		{
			get
			{
				if (ImageHeight > 0 && ImageWidth > 0 && ImageUrl != null && Url != null && !string.IsNullOrEmpty(Title) && !string.IsNullOrEmpty(AmazonId))
				{
					// target _top opens the product in the whole window when this page is shown
					// inside an iframe.
					return "<a href=\"" + HttpUtility.HtmlAttributeEncode(Url.ToString()) + "\" target=\"_top\"><img src=\"" + HttpUtility.HtmlAttributeEncode(ImageUrl.ToString()) + "\" border=\"0\" width=\"" + ImageWidth + "\" height=\"" + ImageHeight + "\" title=\"" + HttpUtility.HtmlEncode(Title) + "\"></a>";
				}

				return string.Empty;
			}
		}
	}
}
