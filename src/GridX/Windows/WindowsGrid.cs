/*
 * Extends the Windows Forms DataGrid with a DataView-typed data source and a per-column style map,
 * and adds a combo box column that shows lookup text instead of stored values. CreateTableStyle
 * walks the view's table columns and, for each, takes the matching custom column object from
 * WindowsGridColumnsStyle when its type is one of four recognised ones. Any other column gets a
 * text box column, and the finished style is registered for that table. The combo box column keeps
 * one CustomComboBox on the grid, places it over the current cell in Edit and writes its
 * SelectedValue back in Commit.
 */
using System;
using System.Windows.Forms;
using System.Data;
using System.Drawing;
using System.Collections;
using System.ComponentModel;

using GridX.Windows.Columns;

namespace GridX.Windows
{
    /// <summary>
    /// WindowsGrid inherits from .Net DataGrid
    /// </summary>
    [ToolboxItemFilter("System.Windows.Forms"), ToolboxItem(true), Description("WindowsGrid Control. An improved datagrid control.")]
    public class WindowsGrid : DataGrid
    {
        #region Public Properties

        /// <summary>
        /// Hides the base DataSource with a DataView-typed property; the getter returns null when
        /// the bound source is anything other than a DataView.
        /// </summary>
        public DataView DataSource
        {
            get
            {
                return base.DataSource as DataView;
            }
            set
            {
                base.DataSource = value;
            }
        }

        /// <summary>
        /// Maps column names to column style objects; CreateTableStyle reads it, so it must be set
        /// before that call to take effect.
        /// </summary>
        public Hashtable WindowsGridColumnsStyle
        {
            get
            {
                return gridColumnsStyle;
            }
            set
            {
                gridColumnsStyle = value;
            }
        }

        #endregion

        private Hashtable gridColumnsStyle = null;

        public WindowsGrid()
		{
			InitializeComponent();
		}
		/// <summary>
		/// Builds, installs and returns a table style for the view's table; a null view returns
		/// null and changes nothing.
		/// </summary>
		public DataGridTableStyle CreateTableStyle(DataView view) 
		{ 
			if (view == null) return null; 

			WindowsGridAutoResizeDataGridTableStyle tableStyle = new WindowsGridAutoResizeDataGridTableStyle();

			// The auto-resize style's handler is attached to layout, data source and size changes
			// of this grid.
			this.Layout += new System.Windows.Forms.LayoutEventHandler(tableStyle.OnDataGridResize);
			this.DataSourceChanged += new System.EventHandler(tableStyle.OnDataGridResize);
			this.Resize += new System.EventHandler(tableStyle.OnDataGridResize);

			// The DataGrid applies a table style only to a table whose name equals MappingName, so
			// the view's table name is used.
			tableStyle.MappingName = view.Table.TableName; 
 
			foreach (DataColumn columnData in view.Table.Columns) 
			{ 
				string columnName = columnData.ColumnName;

				if(gridColumnsStyle != null) 
				{
					if(gridColumnsStyle.ContainsKey(columnName)) 
					{
						// Chooses by exact runtime type name, so subclasses of the listed column
						// types, or unrelated objects, fall through to the default text box
						// column.
						switch(gridColumnsStyle[columnName].GetType().ToString()) 
						{
							case "GridX.Windows.Columns.WindowsGridButtonColumn":
								WindowsGridButtonColumn buttonColumn = (WindowsGridButtonColumn)gridColumnsStyle[columnName];
								// The stored column object itself is added, with MappingName
								// overwritten by the key it was registered under, so the map key
								// decides which data column it binds to.
								buttonColumn.MappingName = columnName;
								tableStyle.GridColumnStyles.Add(buttonColumn);
								break;
							case "GridX.Windows.Columns.WindowsGridCheckBoxColumn":
								WindowsGridCheckBoxColumn checkboxColumn = (WindowsGridCheckBoxColumn)gridColumnsStyle[columnName];
								checkboxColumn.MappingName = columnName;
								tableStyle.GridColumnStyles.Add(checkboxColumn);
								break;
							case "GridX.Windows.Columns.WindowsGridComboBoxColumn":
								WindowsGridComboBoxColumn comboboxColumn = (WindowsGridComboBoxColumn)gridColumnsStyle[columnName];
								comboboxColumn.MappingName = columnName;
								tableStyle.GridColumnStyles.Add(comboboxColumn);
								break;
							case "GridX.Windows.Columns.WindowsGridDateTimePickerColumn":
								WindowsGridDateTimePickerColumn dateTimePickerColumn = (WindowsGridDateTimePickerColumn)gridColumnsStyle[columnName];
								dateTimePickerColumn.MappingName = columnName;
								tableStyle.GridColumnStyles.Add(dateTimePickerColumn);
								break;
							default:
								// Unrecognised style objects are ignored and replaced by a plain
								// text box column headed with the column name.
								DataGridTextBoxColumn textboxColumn = new DataGridTextBoxColumn(); 
								textboxColumn.HeaderText = columnName; 
								textboxColumn.MappingName = columnName; 
								tableStyle.GridColumnStyles.Add(textboxColumn); 
								break;
						}
						
					}
					else 
					{
						// Columns absent from the map get the same plain text box column.
						DataGridTextBoxColumn textboxColumn = new DataGridTextBoxColumn(); 
						textboxColumn.HeaderText = columnName; 
						textboxColumn.MappingName = columnName; 
						tableStyle.GridColumnStyles.Add(textboxColumn); 
					}
				}
				else 
				{
					DataGridTextBoxColumn textboxColumn = new DataGridTextBoxColumn(); 
					textboxColumn.HeaderText = columnName; 
					textboxColumn.MappingName = columnName; 
					tableStyle.GridColumnStyles.Add(textboxColumn); 
				}
			} 
 
			// Removes any style already registered for this table name first, so calling again
			// after changing the map rebuilds the table's style.
			if (this.TableStyles.Contains(tableStyle.MappingName)) this.TableStyles.Remove(this.TableStyles[tableStyle.MappingName]);
			this.TableStyles.Add(tableStyle); 
 
			return tableStyle; 
		} 

		/// <summary>
		/// Turns sorting off and starts with no table styles; CreateTableStyle adds them.
		/// </summary>
		private void InitializeComponent()
		{
			((System.ComponentModel.ISupportInitialize)(this)).BeginInit();
			this.AllowSorting = false;
			this.TableStyles.Clear();
			((System.ComponentModel.ISupportInitialize)(this)).EndInit();
		}
		protected override void OnMouseMove(MouseEventArgs e)
		{
			base.OnMouseMove (e);
		}
    }
}

namespace GridX.Windows.Columns
{
    #region WindowsGridComboBoxColumn
    /// <summary>
    /// A grid column that edits through one shared CustomComboBox, whose DataSource, ValueMember
    /// and DisplayMember are set through the ComboBox property; cells store ValueMember values and
    /// show DisplayMember text.
    /// </summary>
    public class WindowsGridComboBoxColumn : DataGridColumnStyle
    {
        /// <summary>
        /// Set only by comboBox_Leave; Commit writes the combo box value back only while this is
        /// true, then clears it.
        /// </summary>
        private bool isEditing;
        private CustomComboBox customComboBox = new CustomComboBox();


        public CustomComboBox ComboBox
        {
            get
            {
                return customComboBox;
            }	
        }
        

        public WindowsGridComboBoxColumn()
        {
            // Hidden until Edit places it over a cell; DropDownList limits input to items in the
            // list.
            customComboBox.Visible = false;
            customComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
        }


        /// <summary>
        /// Cancels an edit by clearing the flag, collapsing the combo box to empty bounds,
        /// unhooking Leave and repainting the column.
        /// </summary>
        protected override void Abort(int rowNum)
        {
            isEditing = false;
            customComboBox.Bounds = Rectangle.Empty;
            customComboBox.Leave -= new EventHandler(comboBox_Leave);
            this.Invalidate();
        }
     

        protected override bool Commit(CurrencyManager dataSource, int rowNum)
        {
            // this is how the control needs to be removed from the cell:
            customComboBox.Bounds = Rectangle.Empty;
            customComboBox.Leave -= new EventHandler(comboBox_Leave);
            // When comboBox_Leave has not run since the last Edit, the cell is accepted unchanged.
            if (!isEditing)
                return true; // this value says that the control
            // has already left its cell.

            isEditing = false;
            // It can happen that user writes something into combobox and
            // then clicks on a different cell
            // we need to call SetColumnValueAtRow so that the column collection of the
            // dataset will reflect the changes.

            try
            {
                object value = customComboBox.SelectedValue;
                // Stores the selected ValueMember value, not the displayed text; if storing
                // throws, the edit is aborted and Commit returns false.
                SetColumnValueAtRow(dataSource, rowNum, value);
            }
            catch(Exception)
            {
                Abort(rowNum);
                return false;
            }
            this.Invalidate();
            return true;
        }


        protected override void Edit(CurrencyManager source, int rowNum, Rectangle bounds, bool readOnly, string instantText, bool cellIsVisible)
        {
            // Reads the stored value through the base method; this class's override would return
            // display text, which SelectedValue cannot match.
            object obj = base.GetColumnValueAtRow(source, rowNum);

            // The combo box is shown only for writable cells that are on screen; otherwise its
            // selection is still synced but it stays hidden.
            bool show = !readOnly && cellIsVisible;
            if (show)
            {
                // if the cell is editable and visible,
                // it is necessary set bounds for control
                // and make it visible
                customComboBox.Bounds = this.DataGridTableStyle.DataGrid.GetCurrentCellBounds();
                // set focus to combo box
                // add event that will release the focus from combobox when
                // user clicks on other cell

                customComboBox.Leave += new EventHandler(comboBox_Leave);
                // Selects the item whose ValueMember equals the cell's stored value.
                customComboBox.SelectedValue = obj;
                customComboBox.Visible = true;
            }
            else
            {
                customComboBox.SelectedValue = obj;
                customComboBox.Visible = false;
            }

            if (customComboBox.Visible)
                this.DataGridTableStyle.DataGrid.Invalidate(bounds);

            // Focus is requested in both branches, including when the combo box is hidden.
            customComboBox.Focus();
        }

     
        /// <summary>
        /// Translates a stored value into display text by scanning the combo box's list: with rows
        /// (1, Red) and (3, Blue), a cell holding 3 returns Blue and one holding 5 returns DBNull.
        /// The cast requires the combo box's DataSource to yield a DataView through the grid's
        /// BindingContext.
        /// </summary>
        protected override object GetColumnValueAtRow(CurrencyManager source, int rowNum)
        {
            // Gets the data associated with the specified row and column

            object obj = base.GetColumnValueAtRow(source, rowNum);

            // It is necessary to find in combobox datasource a row with the same
            // value as cell value.
            CurrencyManager cmDataSource = (CurrencyManager)this.DataGridTableStyle.DataGrid
                .BindingContext[this.customComboBox.DataSource];

            DataView view = (DataView)cmDataSource.List;
            int i;
            // Linear search using Equals, so the cell value and ValueMember must have the same
            // type; a boxed Int32 1 does not equal a boxed Int64 1.
            for (i = 0; i < view.Count; i++)
                if (obj.Equals(view[i][customComboBox.ValueMember]))
                    break;

            if (i < view.Count)
                return view[i][customComboBox.DisplayMember];
            else
                return DBNull.Value;
            // the return value will be shown in each cell
            // of combobox column.
        }


        protected override int GetMinimumHeight()
        {
            // Rows are at least four pixels taller than the combo box's preferred height.
            return customComboBox.PreferredHeight + 4;
        }


        protected override int GetPreferredHeight(Graphics g, object value)
        {
            return customComboBox.PreferredHeight + 4;
        }


        protected override Size GetPreferredSize(Graphics g, object value)
        {
            Size size = new Size();
            // Fixed preferred width of 100, whatever the value.
            size.Width = 100;
            size.Height = customComboBox.PreferredHeight + 4;
            return size;
        }


        protected override void Paint(Graphics g, Rectangle bounds, CurrencyManager source, int rowNum)
        {
            // The shorter Paint overloads fall through to the full one with left alignment and
            // black text on white.
            Paint(g, bounds, source, rowNum, false);
        }


        protected override void Paint(Graphics g, Rectangle bounds, CurrencyManager source, int rowNum, bool alignToRight)
        {
            Paint(g, bounds, source, rowNum, Brushes.White, Brushes.Black, alignToRight);
        }


        protected override void Paint(Graphics g, Rectangle bounds, CurrencyManager source, int rowNum, Brush backBrush, Brush foreBrush, bool alignToRight)
        {
            // Draws the lookup text from GetColumnValueAtRow; a value with no match draws nothing,
            // because Convert.ToString turns DBNull into an empty string.
            string displayText = Convert.ToString(GetColumnValueAtRow(source, rowNum));
            Rectangle r = bounds;


            g.FillRectangle(backBrush,r);
            // Text starts 2 pixels lower with the height reduced by 2, so it stays inside the
            // filled cell.
            r.Offset(0, 2);
            r.Height -= 2;
            g.DrawString(displayText, DataGridTableStyle.DataGrid.Font, foreBrush, r);
        }


        /// <summary>
        /// Keeps the combo box a child of whichever grid owns the column, removing it from any
        /// previous parent first; a null grid just detaches it.
        /// </summary>
        protected override void SetDataGridInColumn(DataGrid value)
        {
            base.SetDataGridInColumn (value);
            if (customComboBox.Parent != null)
            {
                customComboBox.Parent.Controls.Remove(customComboBox);
            }
            if (value != null)
            {
                value.Controls.Add(customComboBox);
            }
        }


        /// <summary>
        /// Runs when focus leaves the combo box after Edit and unhooks itself, so it runs once per
        /// edit. It marks the column as edited and tells the grid through ColumnStartedEditing, so
        /// the next Commit writes the selection.
        /// </summary>
        private void comboBox_Leave(object sender, EventArgs e)
        {
            customComboBox.Leave -= new EventHandler(comboBox_Leave);
            isEditing = true;
            base.ColumnStartedEditing(customComboBox);
        }   
    }
    #endregion

    /// <summary>
    /// A combo box that handles key messages itself instead of first offering them to its parent's
    /// ProcessKeyPreview, so the hosting DataGrid does not preview keystrokes meant for the combo
    /// box.
    /// </summary>
    public class CustomComboBox: ComboBox
    {
        protected override bool ProcessKeyMessage(ref Message m)
        {
            return ProcessKeyEventArgs(ref m);
        }
    }
}
