/*
 * Adds an edit command column that styles its own cells and, in update or insert mode, places a
 * form for one data row under the edit buttons. InitializeCell first lets the base class build the
 * buttons, then uses the working mode and item type to pick styling, a footer layout or an edit
 * zone. The edit zone makes a label and an input control for each table column that is not
 * disabled, choosing each control from the per-column maps. The public fields hold shared settings
 * that must be set before cells are built.
 */
namespace GridX.Web.Columns
{
	using GridX.Web;
	using System;
	using System.Collections;
	using System.Data;
	using System.Drawing;
	using System.Web.UI;
	using System.Web.UI.WebControls;
	
	//==============
	// WebGridEditColumn
	//==============
	public class WebGridEditColumn : EditCommandColumn
	{
		// Fields
		public int CurrentPageIndex;
		/// <summary>
		/// Source rows for the edit zone, indexed by absolute position across all pages, not by
		/// position on the current page.
		/// </summary>
		public DataView DataView;
		/// <summary>
		/// Position of the edited item on the current page; it is added to PageSize times
		/// CurrentPageIndex to get the DataView index.
		/// </summary>
		public int EditItemIndex;
		public int PageSize;
		/// <summary>
		/// Column span given to the single footer cell in view mode.
		/// </summary>
		public int TotalColumns;
		/// <summary>
		/// Maps a column name to its label text; once this map is set, a column with no entry gets
		/// an empty label rather than its name.
		/// </summary>
		public Hashtable WebGridColumnsAlias;
		/// <summary>
		/// Maps a column name to a WebGridColumnDatasource that picks the edit control and its list
		/// data.
		/// </summary>
		public Hashtable WebGridColumnsDatasources;
		/// <summary>
		/// Maps a column name to a WebGridColumnStyle whose edit style is applied to that column's
		/// input control.
		/// </summary>
		public Hashtable WebGridColumnsStyle;
		public WebGridColumnControlStyle WebGridColumnHeaderStyle;
		/// <summary>
		/// Maps a column name to a value read with Convert.ToBoolean; true leaves the column out of
		/// the edit zone, and a missing entry counts as false.
		/// </summary>
		public Hashtable WebGridDisabledEditColumns;
		public WebGridWorkingMode WebGridWorkingMode;
		
		// Methods
		public override void InitializeCell(TableCell cell, int columnIndex, ListItemType itemType)
		{
			// The base call must run first, since SetFont reads the buttons it adds to the cell.
			base.InitializeCell(cell, columnIndex, itemType);
			switch (this.WebGridWorkingMode)
			{
				case WebGridWorkingMode.View:
					switch (itemType)
					{
						case ListItemType.Header:
							this.SetStyle(cell, this.WebGridColumnHeaderStyle);
							break;
						case ListItemType.Item:
							this.SetFont(cell, this.WebGridWorkingMode);
							break;
						case ListItemType.AlternatingItem:
							this.SetFont(cell, this.WebGridWorkingMode);
							break;
						case ListItemType.SelectedItem:
							this.SetFont(cell, this.WebGridWorkingMode);
							break;
						case ListItemType.Footer:
							// In the footer, the first cell spans the whole row and every other
							// cell is hidden, so the footer shows as one wide cell.
							if (columnIndex == 0)
							{
								cell.ColumnSpan = this.TotalColumns;
								cell.Text = this.FooterText;
								if (cell.Text == string.Empty)
								{
									// A non-breaking space keeps an empty footer cell from
									// collapsing.
									cell.Text = @"&nbsp;";
								}
							}
							else
							{
								cell.Visible = false;
							}
							break;
					}
					break;
				case WebGridWorkingMode.Update:
				{
					if (itemType != ListItemType.EditItem)
					{
					}
					else
					{
						this.SetFont(cell, this.WebGridWorkingMode);
						// The row index is absolute: with CurrentPageIndex 2, PageSize 10 and
						// EditItemIndex 3, row 3 + 10 * 2 = 23 of the DataView is edited.
						cell.Controls.Add(this.CreateEditZone(this.DataView, this.EditItemIndex + (this.PageSize * this.CurrentPageIndex)));
					}
					break;
				}
				case WebGridWorkingMode.Insert:
				{
					if (itemType != ListItemType.EditItem)
					{
					}
					else
					{
						this.SetFont(cell, this.WebGridWorkingMode);
						cell.Controls.Add(this.CreateEditZone(this.DataView, this.EditItemIndex + (this.PageSize * this.CurrentPageIndex)));
					}
					break;
				}
			}
		}
		
		/// <summary>
		/// Copies ItemStyle.Font onto the cell's command buttons; if a control is not a LinkButton
		/// or is absent, the cast throws and the font is left unchanged.
		/// </summary>
		private void SetFont(TableCell cell, WebGridWorkingMode wgwm)
		{
			switch (wgwm)
			{
				case WebGridWorkingMode.View:
					try
					{
						LinkButton btnView = (LinkButton) cell.Controls[0];
						new GridUtils().SetFontInfo(this.ItemStyle.Font, btnView.Font);
					}
					catch
					{
					}
					break;
				case WebGridWorkingMode.Update:
					try
					{
						LinkButton btnUpdate = (LinkButton) cell.Controls[0];
						new GridUtils().SetFontInfo(this.ItemStyle.Font, btnUpdate.Font);
						// The cancel button sits at index 2, past the control at index 1 between
						// the two buttons.
						LinkButton btnCancel = (LinkButton) cell.Controls[2];
						new GridUtils().SetFontInfo(this.ItemStyle.Font, btnCancel.Font);
					}
					catch
					{
					}
					break;
				case WebGridWorkingMode.Insert:
					try
					{
						LinkButton btnUpInsert = (LinkButton) cell.Controls[0];
						new GridUtils().SetFontInfo(this.ItemStyle.Font, btnUpInsert.Font);
						LinkButton btnCanInsert = (LinkButton) cell.Controls[2];
						new GridUtils().SetFontInfo(this.ItemStyle.Font, btnCanInsert.Font);
					}
					catch
					{
					}
					break;
			}
		}
		
		private Control CreateEditZone(DataView dv, int row)
		{
			PlaceHolder ph = new PlaceHolder();
			ph.Controls.Add(new LiteralControl(@"<hr />"));
			// dv[row] is read even in insert mode, so row must be a valid DataView index there
			// too.
			DataRow dr = dv[row].Row;
			Table tblOuter = new Table();
			tblOuter.ID = @"EditZone";
			if (this.WebGridWorkingMode == WebGridWorkingMode.Insert)
			{
				// In insert mode the fields are filled from a new row made by NewRow, which is not
				// added to the table.
				dr = dv.Table.NewRow();
			}
			for (int x = 0; x < dv.Table.Columns.Count; x++)
			{
				bool fill = true;
				if (this.WebGridDisabledEditColumns != null)
				{
					// Convert.ToBoolean on a missing entry (null) gives false, so such a column
					// stays editable.
					if (Convert.ToBoolean(this.WebGridDisabledEditColumns[dv.Table.Columns[x].ColumnName]))
					{
						fill = false;
					}
					else
					{
						fill = true;
					}
				}
				if (fill)
				{
					TableRow tr = new TableRow();
					TableCell tcItemLabel = new TableCell();
					Label itemLbl = new Label();
					if (this.WebGridColumnsAlias != null)
					{
						itemLbl.Text = Convert.ToString(this.WebGridColumnsAlias[dv.Table.Columns[x].ColumnName]);
					}
					else
					{
						itemLbl.Text = dv.Table.Columns[x].ColumnName;
					}
					tcItemLabel.Controls.Add(itemLbl);
					tr.Controls.Add(tcItemLabel);
					TableCell tcDatasource = new TableCell();
					try
					{
						WebGridColumnDatasource wgcd = null;
						try
						{
							// If the map is null, the lookup throws and the catch below builds the
							// same default datasource as for a missing entry.
							wgcd = (WebGridColumnDatasource) this.WebGridColumnsDatasources[dv.Table.Columns[x].ColumnName];
							if (wgcd == null)
							{
								wgcd = new WebGridColumnDatasource();
								// By default, a column that is a parent column of one of the
								// table's child relations gets a drop-down list and every other
								// column gets a text box.
								if (this.FindColumnInRelations(dr.Table.ChildRelations, dv.Table.Columns[x].ColumnName))
								{
									wgcd.WebGridColumnControlTypeAtEdit = WebGridColumnControlType.DropDownList;
								}
								else
								{
									wgcd.WebGridColumnControlTypeAtEdit = WebGridColumnControlType.TextBox;
								}
							}
						}
						catch
						{
							wgcd = new WebGridColumnDatasource();
							if (this.FindColumnInRelations(dr.Table.ChildRelations, dv.Table.Columns[x].ColumnName))
							{
								wgcd.WebGridColumnControlTypeAtEdit = WebGridColumnControlType.DropDownList;
							}
							else
							{
								wgcd.WebGridColumnControlTypeAtEdit = WebGridColumnControlType.TextBox;
							}
						}
						tcDatasource.Controls.Add(this.CreateEditItem(wgcd, dr, dv.Table.Columns[x].ColumnName));
					}
					catch
					{
						// If building the chosen control throws (for example, a drop-down with no
						// related table), the column falls back to a plain text box.
						WebGridColumnDatasource wgcd = new WebGridColumnDatasource();
						wgcd.WebGridColumnControlTypeAtEdit = WebGridColumnControlType.TextBox;
						tcDatasource.Controls.Add(this.CreateEditItem(wgcd, dr, dv.Table.Columns[x].ColumnName));
					}
					tr.Controls.Add(tcDatasource);
					tblOuter.Controls.Add(tr);
				}
			}
			ph.Controls.Add(tblOuter);
			return ph;
		}
		
		/// <summary>
		/// Builds one input control whose ID is the column name, filled from the row's value; a
		/// control type with no matching case returns null.
		/// </summary>
		private Control CreateEditItem(WebGridColumnDatasource wgcd, DataRow dr, string columnName)
		{
			Control ctrl = null;
			switch (wgcd.WebGridColumnControlTypeAtEdit)
			{
				case WebGridColumnControlType.CheckBox:
				{
					CheckBox chk = new CheckBox();
					chk.ID = columnName;
					try
					{
						// A value that cannot be converted, such as DBNull, leaves the box
						// unchecked.
						chk.Checked = Convert.ToBoolean(dr[columnName]);
					}
					catch
					{
					}
					if (this.WebGridColumnsStyle != null)
					{
						if (this.WebGridColumnsStyle[columnName] != null)
						{
							this.SetStyle(chk, ((WebGridColumnStyle) this.WebGridColumnsStyle[columnName]).WebGridColumnEditStyle);
						}
					}
					ctrl = chk;
					break;
				}
				case WebGridColumnControlType.DropDownList:
				{
					DropDownList ddl = new DropDownList();
					ddl.ID = columnName;
					// The given datasource is used only when DataSource, DataTextField and
					// DataValueField are all set; otherwise the list comes from the related child
					// table.
					if ((wgcd.DataSource != null && wgcd.DataTextField != null) && wgcd.DataValueField != null)
					{
						ddl.DataSource = wgcd.DataSource;
						ddl.DataTextField = wgcd.DataTextField;
						ddl.DataValueField = wgcd.DataValueField;
						try
						{
							// A blank value after trimming selects nothing, and a failed selection
							// is ignored.
							if (Convert.ToString(dr[columnName]).Trim() != string.Empty)
							{
								ddl.SelectedValue = Convert.ToString(dr[columnName]).Trim();
							}
						}
						catch
						{
						}
					}
					else
					{
						DataTable dtTemp = this.DisplayRelatedTables(dr, columnName);
						ddl.DataSource = dtTemp;
						if (wgcd.DataTextField != null)
						{
							ddl.DataTextField = wgcd.DataTextField;
						}
						else if (dtTemp.Columns.Count > 1)
						{
							// With no text field given, the second column of the related table is
							// shown and the first column is used as the value, or the first column
							// for both if it is the only one.
							ddl.DataTextField = dtTemp.Columns[1].ColumnName;
						}
						else
						{
							ddl.DataTextField = dtTemp.Columns[0].ColumnName;
						}
						if (wgcd.DataValueField != null)
						{
							ddl.DataValueField = wgcd.DataValueField;
						}
						else
						{
							ddl.DataValueField = dtTemp.Columns[0].ColumnName;
						}
						try
						{
							if (Convert.ToString(dr[columnName]).Trim() != string.Empty)
							{
								ddl.SelectedValue = Convert.ToString(dr[columnName]).Trim();
							}
						}
						catch
						{
						}
					}
					if (this.WebGridColumnsStyle != null)
					{
						if (this.WebGridColumnsStyle[columnName] != null)
						{
							this.SetStyle(ddl, ((WebGridColumnStyle) this.WebGridColumnsStyle[columnName]).WebGridColumnEditStyle);
						}
					}
					ctrl = ddl;
					break;
				}
				case WebGridColumnControlType.TextArea:
				{
					TextBox txt = new TextBox();
					txt.ID = columnName;
					// Convert.ToString gives an empty string for DBNull, so null fields show an
					// empty box.
					txt.Text = Convert.ToString(dr[columnName]).Trim();
					txt.TextMode = TextBoxMode.MultiLine;
					txt.Rows = 5;
					if (this.WebGridColumnsStyle != null)
					{
						if (this.WebGridColumnsStyle[columnName] != null)
						{
							this.SetStyle(txt, ((WebGridColumnStyle) this.WebGridColumnsStyle[columnName]).WebGridColumnEditStyle);
						}
					}
					ctrl = txt;
					break;
				}
				case WebGridColumnControlType.TextBox:
				{
					TextBox txt = new TextBox();
					txt.ID = columnName;
					txt.Text = Convert.ToString(dr[columnName]).Trim();
					txt.TextMode = TextBoxMode.SingleLine;
					if (this.WebGridColumnsStyle != null)
					{
						if (this.WebGridColumnsStyle[columnName] != null)
						{
							this.SetStyle(txt, ((WebGridColumnStyle) this.WebGridColumnsStyle[columnName]).WebGridColumnEditStyle);
						}
					}
					ctrl = txt;
					break;
				}
				case WebGridColumnControlType.Password:
				{
					TextBox txt = new TextBox();
					txt.ID = columnName;
					txt.Text = Convert.ToString(dr[columnName]).Trim();
					txt.TextMode = TextBoxMode.Password;
					if (this.WebGridColumnsStyle != null)
					{
						if (this.WebGridColumnsStyle[columnName] != null)
						{
							this.SetStyle(txt, ((WebGridColumnStyle) this.WebGridColumnsStyle[columnName]).WebGridColumnEditStyle);
						}
					}
					ctrl = txt;
					break;
				}
			}
			return ctrl;
		}
		
		/// <summary>
		/// Copies only the style values that are set, leaving the control's own values otherwise;
		/// Enabled is always copied, and a null style does nothing.
		/// </summary>
		internal void SetStyle(WebControl ctrl, WebGridColumnControlStyle WebGridColumnControlStyle)
		{
			if (WebGridColumnControlStyle != null)
			{
				if (WebGridColumnControlStyle.BackColor != Color.Empty)
					ctrl.BackColor = WebGridColumnControlStyle.BackColor;
				if (WebGridColumnControlStyle.BorderColor != Color.Empty)
					ctrl.BorderColor = WebGridColumnControlStyle.BorderColor;
				if (WebGridColumnControlStyle.BorderWidth != 0)
					ctrl.BorderWidth = WebGridColumnControlStyle.BorderWidth;
				ctrl.Enabled = WebGridColumnControlStyle.Enabled;
				if (WebGridColumnControlStyle.Height != 0)
					ctrl.Height = WebGridColumnControlStyle.Height;
				if (WebGridColumnControlStyle.Width != 0)
					ctrl.Width = WebGridColumnControlStyle.Width;
			}
		}
		
		/// <summary>
		/// Returns the child table of the first child relation whose parent columns include the
		/// column, or a new empty table with no columns when none matches.
		/// </summary>
		private DataTable DisplayRelatedTables(DataRow dr, string columnName)
		{
			DataTable dt = new DataTable();
			DataRelationCollection drc = dr.Table.ChildRelations;
			if (drc.Count > 0)
			{
				foreach (DataRelation item in drc)
				{
					if (this.FindColumnInRelation(item, columnName))
					{
						dt = item.ChildTable;
						break;
					}
				}
			}
			return dt;
		}
		
		private bool FindColumnInRelation(DataRelation dataRelation, string columnName)
		{
			bool found = false;
			for (int pcCount = 0; pcCount < dataRelation.ParentColumns.Length; pcCount++)
			{
				if (columnName == ((DataColumn) dataRelation.ParentColumns.GetValue(pcCount)).ColumnName)
				{
					found = true;
					break;
				}
			}
			return found;
		}
		
		/// <summary>
		/// Reports whether any relation in the collection lists the column among its parent
		/// columns, stopping at the first match.
		/// </summary>
		private bool FindColumnInRelations(DataRelationCollection dataRelationCollection, string columnName)
		{
			bool found = false;
			foreach (DataRelation item in dataRelationCollection)
			{
				for (int pcCount = 0; pcCount < item.ParentColumns.Length; pcCount++)
				{
					if (columnName == ((DataColumn) item.ParentColumns.GetValue(pcCount)).ColumnName)
					{
						found = true;
						break;
					}
				}
				if (found)
				{
					break;
				}
			}
			return found;
		}
	}
}
