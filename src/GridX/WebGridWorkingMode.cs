/*
 * Whether the grid is showing rows, editing an existing one, or adding one.
 */
namespace GridX.Web
{
	using System;
	using System.ComponentModel;
	
	//==============
	// WebGridWorkingMode
	//==============
	[Serializable, Description(@"WebGridWorkingMode is the working mode of the grid")]
	public enum WebGridWorkingMode
	{
		View,
		Update,
		Insert
	}
}
