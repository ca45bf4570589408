/*
 * Holds font settings as plain public serializable fields with no behavior of their own; the
 * Description attribute links it to the grid's command, pager and page-size fonts.
 */
namespace GridX.Web
{
	using System;
	using System.ComponentModel;
	
	//==============
	// WebGridFontInfo
	//==============
	[Serializable, Description(@"WebGridFontInfo is the fontinfo for WebGridDeleteFontInfo, WebGridEditFontInfo, WebGridInsertFontInfo, WebGridPagerFirstFontInfo, WebGridPagerNextFontInfo, WebGridPagerPreviousFontInfo, WebGridPagerLastFontInfo, WebGridPageSizeInfo")]
	public class WebGridFontInfo
	{
		// Fields
		public string Name;
		public bool Bold;
		public bool Italic;
		public string[] Names;
		public bool Overline;
		public int Size;
		public bool Strikeout;
		public bool Underline;
	}
}
