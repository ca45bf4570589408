/*
 * Serializable data for a column's lookup list: a DataTable, the names of its shown-text and value
 * columns, and the edit control type.
 */
namespace GridX.Web
{
	using System;
	using System.ComponentModel;
	using System.Data;
	
	//==============
	// WebGridColumnDatasource
	//==============
	[Serializable, Description(@"WebGridColumnDatasource is the datasource for a column in the grid")]
	public class WebGridColumnDatasource
	{
		// Fields
		public DataTable DataSource;
		public string DataTextField;
		public string DataValueField;
		public WebGridColumnControlType WebGridColumnControlTypeAtEdit;
	}
}
