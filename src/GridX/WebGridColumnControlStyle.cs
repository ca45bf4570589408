/*
 * Serializable data holder for one column's control look: colours, border width and size, with no
 * logic.
 */
namespace GridX.Web
{
	using System;
	using System.ComponentModel;
	using System.Drawing;
	
	//==============
	// WebGridColumnControlStyle
	//==============
	[Serializable, Description(@"WebGridColumnControlStyle is the style for a column of the grid at View/Edit")]
	public class WebGridColumnControlStyle
	{
		// Fields
		public Color BackColor;
		public Color BorderColor;
		public int BorderWidth;
		/// <summary>
		/// Starts true, while every other field starts at its zero default.
		/// </summary>
		public bool Enabled = true;
		public int Height;
		public int Width;
	}
}
