/*
 * A DataGrid column that paints every cell as a drawn button image and places one real
 * CustomButton over the current cell while it is edited. The single button is added to whichever
 * grid the column joins, and Edit gives it its text from the cell value. Abort hides it, and
 * Commit shrinks it to empty bounds.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace GridX.Windows.Columns
{

	public class WindowsGridButtonColumn : DataGridColumnStyle
	{
		private CustomButton customButton = new CustomButton();

		public CustomButton Button { get { return customButton; } }

		public WindowsGridButtonColumn()
		{
			customButton.Visible = false;
		}

		protected override void Abort(int rowNum)
		{
			customButton.Visible = false;
			Invalidate();
		}

		protected override bool Commit(CurrencyManager dataSource, int rowNum)
		{
			customButton.Bounds = Rectangle.Empty;
			return true;
		}

		protected override void Edit(CurrencyManager source, int rowNum, Rectangle bounds, bool readOnly, string instantText, bool cellIsVisible)
		{
			// The text is refreshed on every Edit, so the button always shows the current row's
			// value.
			customButton.Text = Convert.ToString(GetColumnValueAtRow(source, rowNum));
			if (cellIsVisible)
			{
				// Uses the grid's current-cell bounds rather than the passed rectangle, so the
				// button sits over the cell being edited.
				customButton.Bounds = DataGridTableStyle.DataGrid.GetCurrentCellBounds();
				customButton.Visible = true;
			}
			else
			{
				customButton.Visible = false;
			}
			if (customButton.Visible) DataGridTableStyle.DataGrid.Invalidate(bounds);
		}

		protected override int GetMinimumHeight()
		{
			// Four pixels above the button's own preferred height leave a margin, e.g. a button
			// preferring 23 pixels gives 27-pixel rows.
			return customButton.PreferredSize.Height + 4;
		}

		protected override int GetPreferredHeight(Graphics g, object value)
		{
			return customButton.PreferredSize.Height + 4;
		}

		protected override Size GetPreferredSize(Graphics g, object value)
		{
			return new Size(100, customButton.PreferredSize.Height + 4);
		}

		protected override void Paint(Graphics g, Rectangle bounds, CurrencyManager source, int rowNum)
		{
			// Both shorter Paint overloads chain down to the full one below.
			Paint(g, bounds, source, rowNum, false);
		}

		protected override void Paint(Graphics g, Rectangle bounds, CurrencyManager source, int rowNum, bool alignToRight)
		{
			Paint(g, bounds, source, rowNum, Brushes.White, Brushes.Black, alignToRight);
		}

		protected override void Paint(Graphics g, Rectangle bounds, CurrencyManager source, int rowNum, Brush backBrush, Brush foreBrush, bool alignToRight)
		{
			string CurrentValue = Convert.ToString(GetColumnValueAtRow(source, rowNum));
			StringFormat format = new StringFormat();
			format.Alignment = StringAlignment.Center;
			format.LineAlignment = StringAlignment.Center;
			// Each non-edited cell is only a drawn picture of a button, so clicks there reach the
			// grid rather than the Button's Click handler.
			ControlPaint.DrawButton(g, bounds, ButtonState.Normal);
			g.DrawString(CurrentValue, DataGridTableStyle.DataGrid.Font, SystemBrushes.ControlText, bounds, format);
		}

		protected override void SetDataGridInColumn(DataGrid value)
		{
			base.SetDataGridInColumn(value);
			// Removing the button from its old parent first keeps the one button from sitting in
			// two grids when the column moves.
			if (customButton.Parent != null)
			{
				customButton.Parent.Controls.Remove(customButton);
			}
			if (value != null)
			{
				value.Controls.Add(customButton);
			}
		}

	}
	public class CustomButton : Button
	{
	}

}
