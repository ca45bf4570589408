/*
 * Allowed rows per grid page; each value equals its row count, e.g. PageSize_20 is 20.
 */
namespace GridX.Web
{
	using System;
	using System.ComponentModel;
	
	//==============
	// WebGridPageSize
	//==============
	[Serializable, Description(@"WebGridPageSize is the number of rows in a page of the grid")]
	public enum WebGridPageSize
	{
		PageSize_5 = 5,
		PageSize_10 = 10,
		PageSize_20 = 20,
		PageSize_50 = 50
	}
}
