/*
 * Column style for the Windows Forms DataGrid that shows a stored 0/1 value as TrueStateText or
 * FalseStateText and edits it with a single CheckBox laid over the current cell.
 * SetDataGridInColumn puts the box into the grid's controls, Edit positions and shows it, and the
 * box's first Leave marks the column as edited and notifies the grid. Commit then writes 1 or 0
 * back to the row, while Abort only hides the box.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace GridX.Windows.Columns
{

	public class WindowsGridCheckBoxColumn : DataGridColumnStyle
	{
		private CustomCheckBox customCheckBox = new CustomCheckBox();
		/// <summary>
		/// Set only by the Leave handler, so Commit writes nothing unless focus left the box after
		/// Edit.
		/// </summary>
		private bool isEditing;
		private string truestatetext = "True";
		private string falsestatetext = "False";

		public CustomCheckBox CheckBox { get { return customCheckBox; } }
		public string FalseStateText { get { return falsestatetext; } set { falsestatetext = value; } }
		public string TrueStateText { get { return truestatetext; } set { truestatetext = value; } }

		public WindowsGridCheckBoxColumn()
		{
			customCheckBox.Visible = false;
		}

		protected override void Abort(int rowNum)
		{
			isEditing = false;
			// Empty bounds shrink the box to nothing instead of hiding it; unhooking Leave stops a
			// later focus change from marking the cell edited.
			customCheckBox.Bounds = Rectangle.Empty;
			customCheckBox.Leave -= new EventHandler(checkBox_Leave);
			Invalidate();
		}

		protected override bool Commit(CurrencyManager dataSource, int rowNum)
		{
			customCheckBox.Bounds = Rectangle.Empty;
			customCheckBox.Leave -= new EventHandler(checkBox_Leave);
			if (!isEditing) return true;
			isEditing = false;
			try
			{
				// Stores the int 1 or 0, not a bool; if the write fails, Abort resets the editor
				// and Commit returns false.
				object value = (customCheckBox.Checked) ? 1 : 0;
				SetColumnValueAtRow(dataSource, rowNum, value);
			}
			catch (Exception)
			{
				Abort(rowNum);
				return false;
			}
			Invalidate();
			return true;
		}

		protected override void Edit(CurrencyManager source, int rowNum, Rectangle bounds, bool readOnly, string instantText, bool cellIsVisible)
		{
			// Uses the base method because the override returns display text, not the stored
			// number.
			object obj = base.GetColumnValueAtRow(source, rowNum);
			if (!(readOnly || (!cellIsVisible)))
			{
				customCheckBox.Bounds = DataGridTableStyle.DataGrid.GetCurrentCellBounds();
				customCheckBox.Leave += new EventHandler(checkBox_Leave);
				// Any nonzero number counts as checked, so 2 checks the box and DBNull leaves it
				// clear.
				customCheckBox.Checked = !Convert.IsDBNull(obj) && Convert.ToBoolean(Convert.ToInt32(obj));
				customCheckBox.Visible = true;
			}
			else
			{
				customCheckBox.Checked = !Convert.IsDBNull(obj) && Convert.ToBoolean(Convert.ToInt32(obj));
				customCheckBox.Visible = false;
			}
			if (customCheckBox.Visible) DataGridTableStyle.DataGrid.Invalidate(bounds);
			customCheckBox.Focus();
		}

		protected override object GetColumnValueAtRow(CurrencyManager source, int rowNum)
		{
			object obj = base.GetColumnValueAtRow(source, rowNum);
			// DBNull and 0 show FalseStateText and every other number TrueStateText; a non-numeric
			// value makes Convert.ToInt32 throw.
			if (Convert.IsDBNull(obj) || Convert.ToInt32(obj) == 0)
			{
				obj = FalseStateText;
			}
			else
			{
				obj = TrueStateText;
			}
			return obj;
		}

		protected override int GetMinimumHeight()
		{
			// Adds 4 pixels to the box's preferred height, so 17 gives 21.
			return customCheckBox.PreferredSize.Height + 4;
		}

		protected override int GetPreferredHeight(Graphics g, object value)
		{
			return customCheckBox.PreferredSize.Height + 4;
		}

		protected override Size GetPreferredSize(Graphics g, object value)
		{
			return new Size(100, customCheckBox.PreferredSize.Height + 4);
		}

		protected override void Paint(Graphics g, Rectangle bounds, CurrencyManager source, int rowNum)
		{
			Paint(g, bounds, source, rowNum, false);
		}

		protected override void Paint(Graphics g, Rectangle bounds, CurrencyManager source, int rowNum, bool alignToRight)
		{
			Paint(g, bounds, source, rowNum, Brushes.White, Brushes.Black, alignToRight);
		}

		protected override void Paint(Graphics g, Rectangle bounds, CurrencyManager source, int rowNum, Brush backBrush, Brush foreBrush, bool alignToRight)
		{
			string CurrentValue = (string)GetColumnValueAtRow(source, rowNum);
			Rectangle rect = bounds;
			g.FillRectangle(backBrush, rect);
			// Text is drawn 2 pixels below the top of the cell.
			rect.Offset(0, 2);
			rect.Height -= 2;
			g.DrawString(CurrentValue, DataGridTableStyle.DataGrid.Font, foreBrush, rect);
		}

		protected override void SetDataGridInColumn(DataGrid value)
		{
			base.SetDataGridInColumn(value);
			// Moves the single box from any previous grid to the new one.
			if (customCheckBox.Parent != null)
			{
				customCheckBox.Parent.Controls.Remove(customCheckBox);
			}
			if (value != null)
			{
				value.Controls.Add(customCheckBox);
			}
		}

		private void checkBox_Leave(object sender, EventArgs e)
		{
			customCheckBox.Leave -= new EventHandler(checkBox_Leave);
			isEditing = true;
			base.ColumnStartedEditing(customCheckBox);
		}

	}
	public class CustomCheckBox : CheckBox
	{

		protected override bool ProcessKeyMessage(ref Message m)
		{
			// Calls ProcessKeyEventArgs directly, skipping the base step that first offers the
			// message to the parent's key preview, so the box handles its own keys.
			return base.ProcessKeyEventArgs(ref m);
		}
	}

}
