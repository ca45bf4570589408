/*
 * Lets a DataGrid column edit dates in place with one DateTimePicker and paints cells that are not
 * being edited as short-date text. Edit loads the row's DateTime into the picker and lays it over
 * the current cell. The first ValueChanged after that sets isEditing, and Commit writes the
 * picker's value back only when isEditing is set. Abort and Commit both unhook the handler and
 * shrink the picker to an empty rectangle.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace GridX.Windows.Columns
{

	public class WindowsGridDateTimePickerColumn : DataGridColumnStyle
	{
		private CustomDateTimePicker customDateTimePicker = new CustomDateTimePicker();
		/// <summary>
		/// Set only by the first ValueChanged after Edit, so a cell the user did not change is not
		/// written back.
		/// </summary>
		private bool isEditing;

		public CustomDateTimePicker DateTimePicker { get { return customDateTimePicker; } }

		public WindowsGridDateTimePickerColumn()
		{
			customDateTimePicker.Visible = false;
			customDateTimePicker.Format = DateTimePickerFormat.Short;
		}

		protected override void Abort(int rowNum)
		{
			isEditing = false;
			customDateTimePicker.Bounds = Rectangle.Empty;
			customDateTimePicker.ValueChanged -= new EventHandler(dateTimePicker_ValueChanged);
			Invalidate();
		}

		protected override bool Commit(CurrencyManager dataSource, int rowNum)
		{
			customDateTimePicker.Bounds = Rectangle.Empty;
			customDateTimePicker.ValueChanged -= new EventHandler(dateTimePicker_ValueChanged);
			// An unchanged cell commits as success without calling SetColumnValueAtRow, which
			// leaves the row as it was.
			if (!isEditing) return true;
			isEditing = false;
			try
			{
				object value = customDateTimePicker.Value;
				SetColumnValueAtRow(dataSource, rowNum, value);
			}
			catch (Exception)
			{
				// If the write throws, the edit ends through Abort and false reports that the
				// commit failed.
				Abort(rowNum);
				return false;
			}
			Invalidate();
			return true;
		}

		protected override void Edit(CurrencyManager source, int rowNum, Rectangle bounds, bool readOnly, string instantText, bool cellIsVisible)
		{
			// Calls the base method rather than the override below: the override turns dates into
			// strings, so the DateTime check would never match.
			object obj = base.GetColumnValueAtRow(source, rowNum);
			// For DBNull or any value that is not a date, the picker keeps whatever value it held
			// before.
			if (obj is DateTime) customDateTimePicker.Value = (DateTime)obj;
			// The picker is shown and hooked to ValueChanged only for a writable, visible cell, so
			// a read-only cell can never start editing.
			if (!(readOnly || (!cellIsVisible)))
			{
				customDateTimePicker.Bounds = DataGridTableStyle.DataGrid.GetCurrentCellBounds();
				customDateTimePicker.ValueChanged += new EventHandler(dateTimePicker_ValueChanged);
				customDateTimePicker.Visible = true;
			}
			else
			{
				customDateTimePicker.Visible = false;
			}
			if (customDateTimePicker.Visible) DataGridTableStyle.DataGrid.Invalidate(bounds);
			customDateTimePicker.Focus();
		}

		protected override object GetColumnValueAtRow(CurrencyManager source, int rowNum)
		{
			object obj = base.GetColumnValueAtRow(source, rowNum);
			// The conversion also sets what Paint draws and what the grid's indexer returns, for
			// example 2 Jan 1990 as its short-date string in the current culture.
			if (obj is DateTime) obj = ((DateTime)obj).ToShortDateString();
			return obj;
		}

		protected override int GetMinimumHeight()
		{
			return customDateTimePicker.PreferredHeight + 4;
		}

		protected override int GetPreferredHeight(Graphics g, object value)
		{
			return customDateTimePicker.PreferredHeight + 4;
		}

		protected override Size GetPreferredSize(Graphics g, object value)
		{
			return new Size(100, customDateTimePicker.PreferredHeight + 4);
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
			string CurrentValue = Convert.ToString(GetColumnValueAtRow(source, rowNum));
			Rectangle rect = bounds;
			g.FillRectangle(backBrush, rect);
			// Moving the text down 2 pixels and cutting 2 from the height keeps the text inside
			// the cell.
			rect.Offset(0, 2);
			rect.Height -= 2;
			g.DrawString(CurrentValue, DataGridTableStyle.DataGrid.Font, foreBrush, rect);
		}

		protected override void SetDataGridInColumn(DataGrid value)
		{
			base.SetDataGridInColumn(value);
			// The one picker leaves its previous grid first, so it sits in only one grid's
			// Controls, including when value is null.
			if (customDateTimePicker.Parent != null)
			{
				customDateTimePicker.Parent.Controls.Remove(customDateTimePicker);
			}
			if (value != null)
			{
				value.Controls.Add(customDateTimePicker);
			}
		}

		private void dateTimePicker_ValueChanged(object sender, EventArgs e)
		{
			// Unhooking after the first change raises ColumnStartedEditing once per edit.
			customDateTimePicker.ValueChanged -= new EventHandler(dateTimePicker_ValueChanged);
			isEditing = true;
			base.ColumnStartedEditing(customDateTimePicker);
		}

	}
	public class CustomDateTimePicker : DateTimePicker
	{

		protected override bool ProcessKeyMessage(ref Message m)
		{
			// Goes straight to ProcessKeyEventArgs and skips the parent key preview that the base
			// ProcessKeyMessage runs first, so the DataGrid does not take keys typed into the
			// picker.
			return base.ProcessKeyEventArgs(ref m);
		}
	}

}
