/*
 * Pairs two WebGridColumnControlStyle objects for one column, one for editing and one for viewing;
 * both stay null until assigned.
 */
namespace GridX.Web
{
	using System;
	using System.ComponentModel;
	
	//==============
	// WebGridColumnStyle
	//==============
	[Serializable, Description(@"WebGridColumnStyle is the WebGridColumnControlStyle for a column of the grid at View/Edit")]
	public class WebGridColumnStyle
	{
		// Fields
		public WebGridColumnControlStyle WebGridColumnEditStyle;
		public WebGridColumnControlStyle WebGridColumnViewStyle;
	}
}
