/*
 * A DataGrid column whose command name is Delete, so clicking it raises the grid's delete command.
 * It styles the header through WebGridEditColumn.SetStyle and copies ItemStyle's font onto each
 * row's LinkButton. It also turns the footer into one cell spanning TotalColumns.
 */
namespace GridX.Web.Columns
{
	using GridX.Web;
	using System;
	using System.Web.UI.WebControls;
	
	//==============
	// WebGridDeleteColumn
	//==============
	public class WebGridDeleteColumn : ButtonColumn
	{
		// Fields
		public int TotalColumns;
		public WebGridColumnControlStyle WebGridColumnHeaderStyle;
		
		// Methods
		public WebGridDeleteColumn()
		{
			base.CommandName = @"Delete";
		}
		
		public override void InitializeCell(TableCell cell, int columnIndex, ListItemType itemType)
		{
			base.InitializeCell(cell, columnIndex, itemType);
			switch (itemType)
			{
				case ListItemType.Header:
					new WebGridEditColumn().SetStyle(cell, this.WebGridColumnHeaderStyle);
					break;
				case ListItemType.Item:
					this.SetFont(cell);
					break;
				case ListItemType.AlternatingItem:
					this.SetFont(cell);
					break;
				case ListItemType.SelectedItem:
					this.SetFont(cell);
					break;
				case ListItemType.Footer:
					// Only the first column's footer is kept, widened to TotalColumns; the others
					// are hidden. Empty text becomes a non-breaking space so the cell still
					// renders.
					if (columnIndex == 0)
					{
						cell.ColumnSpan = this.TotalColumns;
						cell.Text = this.FooterText;
						if (cell.Text == string.Empty)
						{
							cell.Text = @"&nbsp;";
						}
					}
					else
					{
						cell.Visible = false;
					}
					break;
			}
		}
		
		private void SetFont(TableCell cell)
		{
			try
			{
				// A cell whose first control is not a LinkButton throws here and keeps its default
				// font.
				LinkButton btnDelete = (LinkButton) cell.Controls[0];
				new GridUtils().SetFontInfo(this.ItemStyle.Font, btnDelete.Font);
			}
			catch
			{
			}
		}
	}
}
