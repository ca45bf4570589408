/*
 * Defines an ASP.NET DataGrid column that renders a bold header with an optional filter row, binds
 * item cells to a DataRowView field, and collapses the footer into one spanning cell. Item cells
 * show one of three things, all HTML-encoded: lookup text found in the WebGridColumnDatasource
 * table, the rows of a child relation whose parent columns include the field, or the field value
 * itself. Each item cell then receives WebGridColumnControlStyle. The Apply and Cancel link
 * buttons write filter text into the WebGridFilter hashtable, which is then assigned to the
 * enclosing WebGrid; the same hashtable prefills the filter text box whenever the header is built.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Collections;
using System.Data;
using System.Drawing;

namespace GridX.Web.Columns
{
    /// <summary>
    /// Summary description for WebGridColumn.
    /// </summary>
    public class WebGridColumn : DataGridColumn
    {
        #region Public Fields
        /// <summary>
        /// When true, the header cell gets a text box plus Apply and Cancel link buttons for
        /// filtering on DataField.
        /// </summary>
        public bool AllowFiltering;
        /// <summary>
        /// Name of the DataRowView column this column displays; also used as the filter text box ID
        /// and as the key into WebGridFilter.
        /// </summary>
        public string DataField;
        /// <summary>
        /// Column span given to the first column's footer cell; footer cells of the other columns
        /// are hidden, so this is how many columns the footer covers.
        /// </summary>
        public int TotalColumns;
        
        /// <summary>
        /// Optional lookup table: when its DataSource is set, each cell shows the DataTextField of
        /// the first row whose DataValueField equals the cell's value; its DataTextField is also
        /// read for child-relation rows.
        /// </summary>
        public WebGridColumnDatasource WebGridColumnDatasource;

        /// <summary>
        /// Optional display settings copied onto each bound item cell by SetStyle; null leaves
        /// cells unstyled.
        /// </summary>
        public WebGridColumnControlStyle WebGridColumnControlStyle;
        /// <summary>
        /// Filter text keyed by DataField; read when building the header text box and updated by
        /// the filter link buttons, which then pass this instance to the WebGrid.
        /// </summary>
        public Hashtable WebGridFilter = null;
        #endregion

        /// <summary>
        /// Default Constructor
        /// </summary>
        public WebGridColumn()
        {
        }

        /// <summary>
        /// Initializes a cell for this WebGridColumn.
        /// </summary>
        /// <param name="cell"></param>
        /// <param name="columnIndex"></param>
        /// <param name="itemType"></param>
        public override void InitializeCell(TableCell cell, int columnIndex, ListItemType itemType) 
        {
            // Base initialization may already place a control in the header, such as a sort
            // LinkButton; the branches below reuse it rather than adding a second caption.
            base.InitializeCell (cell, columnIndex, itemType);

            switch(itemType)
            {
                case ListItemType.Header:

                    if(cell.Controls.Count > 0)
                    {
                        if(cell.Controls[0] is LinkButton)
                        {
                            ((LinkButton)cell.Controls[0]).Text = this.HeaderText;
                        }
                        else
                        {
                            // Another kind of control is already present, so the caption is
                            // appended after it.
                            cell.Controls.Add(new LiteralControl(this.HeaderText));
                        }
                    }
                    else
                    {
                        cell.Controls.Add(new LiteralControl(this.HeaderText));        
                    }

                    cell.Font.Bold = true;

                    if(this.AllowFiltering == true)
                    {
                        // The filter table goes after the caption, inside the same header cell;
                        // lnk_Click relies on this nesting when it walks up the parent chain.
                        cell.Controls.Add(AddFilter());
                    }
                    break;

                case ListItemType.Item:
                    // Content is added only at data-binding time, when the row's DataItem is
                    // available; normal and alternating rows share the same handler.
                    cell.DataBinding += new EventHandler(this.cell_DataBinding);
                    break;

                case ListItemType.AlternatingItem:
                    cell.DataBinding += new EventHandler(this.cell_DataBinding);
                    break;

                case ListItemType.SelectedItem:
                    break;

                case ListItemType.EditItem:
                    break;

                case ListItemType.Footer:
				// The footer becomes one cell: with TotalColumns 4, the first column's cell spans
				// all four and the other three footer cells are hidden.
				if(columnIndex == 0)
				{
					
					cell.ColumnSpan = this.TotalColumns;
					cell.Text = this.FooterText;
					if(cell.Text == String.Empty)
					{
						// A non-breaking space keeps an empty footer cell from collapsing.
						cell.Text = "&nbsp;";
					}
				}
				else
				{
					cell.Visible = false;	
				}
                    break;

                case ListItemType.Pager:
                    break;

                case ListItemType.Separator:
                    break;
            }            
        }
        /// <summary>
        /// Builds a one-row table with the filter text box in the first cell, Apply in the second
        /// and Cancel in the third; lnk_Click finds the text box by this exact layout.
        /// </summary>
        private Control AddFilter() 
        { 
            try
            {
                Table tbl = new Table();

                TableRow row = new TableRow(); 
                TableCell cell1 = new TableCell(); 
      
                TextBox textbox1 = new TextBox(); 
                textbox1.ID = this.DataField; 

                if(WebGridFilter != null)
                {
                    // Prefills the box with the filter already stored for this field, so applied
                    // text stays visible each time the header is recreated.
                    if(WebGridFilter[this.DataField] != null)
                        textbox1.Text = Convert.ToString(WebGridFilter[this.DataField]);
                }

                cell1.Controls.Add(textbox1); 
                row.Controls.Add(cell1); 

                TableCell cell2 = new TableCell(); 
                LinkButton lnk1 = new LinkButton();
                lnk1.Text = "Apply";
                lnk1.Click += new EventHandler(lnk_Click);
                lnk1.CommandName = "FilterApply";
                cell2.Controls.Add(lnk1); 
                row.Controls.Add(cell2); 
                TableCell cell3 = new TableCell(); 
                LinkButton lnk2 = new LinkButton();
                lnk2.Text = "Cancel";
                lnk2.Click += new EventHandler(lnk_Click);
                lnk2.CommandName = "FilterCancel";
                cell3.Controls.Add(lnk2); 
                row.Controls.Add(cell3); 
                tbl.Controls.Add(row); 
                return tbl; 
            }
            catch(Exception e)
            {                
                // Rethrows a plain Exception carrying only the inner exception's message, or the
                // own message when there is no inner one.
                throw new Exception (e.InnerException != null ? e.InnerException.Message : e.Message);
            }
        } 

        private void lnk_Click(object sender, EventArgs args)
        {
            // After either command, the hashtable is assigned to the button's seventh ancestor,
            // which the cast requires to be a WebGrid. The chain runs through its cell, the filter
            // row, the filter table and the header cell, then three more levels up through the
            // grid.
            try
            {
                // Both buttons share this handler and are told apart by CommandName; each sets
                // CommandArgument to DataField, identifying the column.
                switch(((LinkButton)sender).CommandName)
                {
                    case "FilterApply":
                        ((LinkButton)sender).CommandArgument = this.DataField;
                        if(WebGridFilter == null)
                            WebGridFilter = new Hashtable();
                        // Parent.Parent is the filter row, and its first cell's first control is
                        // the text box. Blank or whitespace-only text leaves any stored filter
                        // unchanged; otherwise the untrimmed text is stored, so ' abc ' keeps its
                        // spaces.
                        if(((TextBox)((LinkButton)sender).Parent.Parent.Controls[0].Controls[0]).Text.Trim() != String.Empty)
                            WebGridFilter[this.DataField] = ((TextBox)((LinkButton)sender).Parent.Parent.Controls[0].Controls[0]).Text;
                        break;
                    case "FilterCancel":
                        ((LinkButton)sender).CommandArgument = this.DataField;
                        if(WebGridFilter != null)
                        {
                            // Cancel drops this field's entry and empties the text box; with no
                            // hashtable yet there is nothing to clear.
                            WebGridFilter.Remove(this.DataField);
                            ((TextBox)((LinkButton)sender).Parent.Parent.Controls[0].Controls[0]).Text = "";
                        }
                        break;
                }
                ((WebGrid)((LinkButton)sender).Parent.Parent.Parent.Parent.Parent.Parent.Parent).WebGridFilter = WebGridFilter;
            }
            catch(Exception e)
            {
                throw new Exception (e.InnerException != null ? e.InnerException.Message : e.Message);
            }
        }

        /// <summary>
        /// Indicates when the TableCell will be bound to its Data Source.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void cell_DataBinding(object sender, EventArgs e)
        {
            try
            {
                TableCell cell = ((TableCell) sender);
                // The naming container is the DataGridItem, whose DataItem is cast to DataRowView
                // below, so the grid's items must be DataRowViews.
                DataGridItem container = (DataGridItem) cell.NamingContainer;

                if(this.WebGridColumnDatasource != null)
                {
                    if(this.WebGridColumnDatasource.DataSource != null)
                    {
                        // Builds a DataTable.Select filter on DataValueField: DBNull gives 'Code
                        // IS NULL'; any other value is compared as quoted text with single quotes
                        // doubled, so O'Hara becomes Code='O''Hara'.
                        DataRow[] drColumn = this.WebGridColumnDatasource.DataSource.Select(this.WebGridColumnDatasource.DataValueField + (Convert.IsDBNull(((DataRowView)container.DataItem)[this.DataField]) ? " IS NULL" : "='" + ((DataRowView)container.DataItem)[this.DataField].ToString().Replace("'", "''") + "'"));
                        if(drColumn != null && drColumn.Length > 0)
                        {
                            // Only the first matching row is used; when no row matches, a '?' is
                            // shown instead.
                            cell.Controls.Add(new LiteralControl(HttpUtility.HtmlEncode(System.Convert.ToString(((DataRow)drColumn.GetValue(0))[this.WebGridColumnDatasource.DataTextField]))));
                        }
                        else
                        {
                            cell.Controls.Add(new LiteralControl("?"));
                        }
                    }
                    else
                    {
                        // Without a lookup table, the cell falls back to child relations or the
                        // raw field value.
                        cell.Controls.Add(DisplayRelatedTables(container, DataField));
                    }
                }
                else
                {
                    cell.Controls.Add(DisplayRelatedTables(container, DataField));
                }
                SetStyle(cell, WebGridColumnControlStyle);
            }
            catch(IndexOutOfRangeException ex)
            {
                // Appends a note attributing the IndexOutOfRangeException to a DataField that was
                // not found.
                throw new Exception((ex.InnerException != null ? ex.InnerException.Message : ex.Message) + " Specified DataField was not found.");
            }
            catch(Exception ex)
            {
                throw new Exception(ex.InnerException != null ? ex.InnerException.Message : ex.Message);
            }
        }
        /// <summary>
        /// Copies only the properties that are set: Color.Empty and zero sizes leave the control's
        /// values alone. Enabled is always copied, whatever the style holds.
        /// </summary>
        private void SetStyle(WebControl ctrl, WebGridColumnControlStyle WebGridColumnControlStyle)
        {
            if(WebGridColumnControlStyle != null)
            {
                if(WebGridColumnControlStyle.BackColor != Color.Empty)
                    ctrl.BackColor = WebGridColumnControlStyle.BackColor;
                if(WebGridColumnControlStyle.BorderColor != Color.Empty)
                    ctrl.BorderColor = WebGridColumnControlStyle.BorderColor;
                if(WebGridColumnControlStyle.BorderWidth != 0)
                    ctrl.BorderWidth = WebGridColumnControlStyle.BorderWidth;
                ctrl.Enabled = WebGridColumnControlStyle.Enabled;
                if(WebGridColumnControlStyle.Height != 0)  
                    ctrl.Height = WebGridColumnControlStyle.Height;
                if(WebGridColumnControlStyle.Width != 0)
                    ctrl.Width = WebGridColumnControlStyle.Width;
            }
        }

        /// <summary>
        /// Renders the field for one row. For each child relation of the row's table whose parent
        /// columns include columnName, it adds a table with one row per child row; if no relation
        /// includes the column, it shows the field value itself.
        /// </summary>
        private Control DisplayRelatedTables(DataGridItem item, String columnName)
        {			
			bool isForeignKey = false;
            PlaceHolder holder = new PlaceHolder();        
            DataRowView view = (DataRowView) item.DataItem;
            DataRelationCollection relationships = view.DataView.Table.ChildRelations;

            if (relationships.Count > 0)
            {
                foreach (DataRelation dataRelation in relationships)
                {
                    // Child rows are fetched for every relation but used only when the relation is
                    // keyed on this column.
                    DataRow[] relatedRows = view.Row.GetChildRows(dataRelation);
                    if(FindColumnInRelation(dataRelation, columnName))
                    {
						// Set even when there are no child rows, so a key column with no children
						// renders nothing instead of its own value.
						isForeignKey = true;
                        if (relatedRows.Length > 0)
                        {
                            // Build a table based on rows from the child table
                            Table table = new Table();
                            // Zero padding and spacing keep the nested rows tight inside the grid
                            // cell.
                            table.CellPadding = 0;
                            table.CellSpacing = 0;
                            for (int i = 0; i < relatedRows.Length; i++)
                            {
                                TableRow row = new TableRow();
                                DataRow relatedRow = relatedRows[i];
                                try
                                {                                    
                                    TableCell cell = new TableCell();
                                    cell.Controls.Add(new LiteralControl(HttpUtility.HtmlEncode(System.Convert.ToString(relatedRow[this.WebGridColumnDatasource.DataTextField]))));        
                                    row.Controls.Add(cell);

                                }
                                catch
                                {
                                    // If reading DataTextField throws, for instance when
                                    // WebGridColumnDatasource is null, every value of the child
                                    // row is given its own cell instead.
                                    for (int j= 0; j < relatedRow.ItemArray.Length; j++)
                                    {
                                        TableCell cell = new TableCell();
                                        cell.Controls.Add(new LiteralControl(HttpUtility.HtmlEncode(System.Convert.ToString(relatedRow[j]))));
                                        row.Controls.Add(cell);
                                    }
                                }
                                table.Controls.Add(row);
                            }
                            holder.Controls.Add(table);
                        }
                    }
                }
            }

			// Columns not used as a relation key show their own value; DBNull becomes an empty
			// string through Convert.ToString.
			if(!isForeignKey)
			{
				holder.Controls.Add(new LiteralControl(HttpUtility.HtmlEncode(System.Convert.ToString(view[this.DataField]))));
			}
            return holder;
        }

        /// <summary>
        /// Return true if found
        /// </summary>
        /// <param name="dataRelation">Relation whose parent columns are searched</param>
        /// <param name="columnName">Column name to look for</param>
        /// <returns></returns>
        private bool FindColumnInRelation(DataRelation dataRelation, String columnName)
        {
            bool bResult = false;
		
            // Linear, case-sensitive comparison of the name against each parent column; no match
            // yields false.
            for (int i = 0; i < dataRelation.ParentColumns.Length; i++)
            {
                if(columnName == ((DataColumn) dataRelation.ParentColumns.GetValue(i)).ColumnName)
                {
                    bResult = true;
                    break;
                }
            }		
            return bResult;
        }
    }
}
