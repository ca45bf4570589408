/*
 * Shows a WindowsGrid docked in a real Form, bound to a two-row People table through its
 * DefaultView. A column style can be registered under a column name before CreateTableStyle.
 * Application.DoEvents pumps the message loop so that layout, focus and edits take effect.
 * EditAndCommit selects a cell, changes the hosted control, then moves to the other row so the
 * grid commits. The tests check the text the grid's indexer shows, the value written back to the
 * table, and the example program's form.
 */
using System;
using System.Collections;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using GridX.Windows;
using GridX.Windows.Columns;
using Xunit;

namespace GridX.Tests
{
    /// <summary>
    /// WindowsGrid and its column styles in a shown form (under xvfb-run), as a program holds them.
    /// </summary>
    public class WindowsGridTests
    {
        private static WindowsGrid Show(DataTable table, string column, DataGridColumnStyle style)
        {
            Form form = new Form();
            form.ClientSize = new Size(400, 200);
            WindowsGrid grid = new WindowsGrid();
            grid.Dock = DockStyle.Fill;
            form.Controls.Add(grid);
            grid.WindowsGridColumnsStyle = new Hashtable();
            // The style is stored under the column name before CreateTableStyle runs, so the table
            // style can be built with it.
            if (column != null) grid.WindowsGridColumnsStyle[column] = style;
            grid.CreateTableStyle(table.DefaultView);
            grid.DataSource = table.DefaultView;
            form.Show();
            // Lets the form create its handles and lay itself out before the test reads or edits
            // cells.
            Application.DoEvents();
            return grid;
        }

        private static DataTable People(string column, Type type, object first, object second)
        {
            DataTable table = new DataTable("People");
            table.Columns.Add("Name", typeof(string));
            table.Columns.Add(column, type);
            table.Columns.Add("Notes", typeof(string));
            table.Rows.Add("Anna", first, "a");
            table.Rows.Add("Bruno", second, "b");
            // AcceptChanges marks both rows Unchanged, so RowState shows whether a commit touched
            // a row.
            table.AcceptChanges();
            return table;
        }

        /// <summary>Edits the cell, lets change act on the column's control, then moves to the other row.</summary>
        private static void EditAndCommit(WindowsGrid grid, int row, int column, Action change)
        {
            grid.CurrentCell = new DataGridCell(row, column);
            Application.DoEvents();
            change();
            // Takes focus back from the hosted control before the current cell moves.
            grid.Focus();
            // With two rows, 1 - row picks the other one: editing row 0 moves to row 1, and the
            // reverse.
            grid.CurrentCell = new DataGridCell(1 - row, column);
            Application.DoEvents();
        }

        [Fact]
        public void TableStyleFillsTheClientWidthLessTheRowHeadersWhenTheFormIsResized()
        {
            WindowsGrid grid = Show(People("Born", typeof(DateTime), DateTime.Today, DateTime.Today), null, null);
            // A second call on the same source must still leave a single table style.
            grid.CreateTableStyle(grid.DataSource);
            Assert.Single(grid.TableStyles);
            DataGridTableStyle style = grid.TableStyles[0];

            grid.FindForm().ClientSize = new Size(600, 200);
            Application.DoEvents();

            int width = 0;
            foreach (DataGridColumnStyle column in style.GridColumnStyles) width += column.Width;
            // The auto-resize style gives the last column the remainder of the integer division,
            // so the widths add up exactly to the client width minus the row headers minus one
            // pixel.
            Assert.Equal(grid.ClientSize.Width - style.RowHeaderWidth - 1, width);
            // More than 180 shows the widths followed the resize to 600 rather than the first
            // width of 400.
            Assert.True(style.GridColumnStyles[0].Width > 180);
            grid.FindForm().Close();
        }

        [Fact]
        public void DateColumnShowsTheRowsDateAndCommitsThePickedDate()
        {
            DataTable table = People("Born", typeof(DateTime), new DateTime(1990, 1, 2), new DateTime(1985, 5, 6));
            WindowsGridDateTimePickerColumn born = new WindowsGridDateTimePickerColumn();
            WindowsGrid grid = Show(table, "Born", born);
            // The indexer returns what the column displays: the short-date string from
            // GetColumnValueAtRow, not the DateTime.
            Assert.Equal(new DateTime(1990, 1, 2).ToShortDateString(), grid[0, 1]);

            // Setting Value raises ValueChanged, which marks the column as edited, so Commit
            // writes the new date when the row changes.
            EditAndCommit(grid, 0, 1, delegate { born.DateTimePicker.Value = new DateTime(2000, 3, 4); });

            Assert.Equal(new DateTime(2000, 3, 4), table.Rows[0]["Born"]);
            grid.FindForm().Close();
        }

        [Fact]
        public void ButtonColumnClickTellsTheRowAndLeavesTheDataAlone()
        {
            DataTable table = People("Action", typeof(string), "Open", "Close");
            WindowsGridButtonColumn action = new WindowsGridButtonColumn();
            WindowsGrid grid = Show(table, "Action", action);
            int clicked = -1;
            action.Button.Click += delegate { clicked = grid.CurrentCell.RowNumber; };

            EditAndCommit(grid, 1, 1, delegate { action.Button.PerformClick(); });

            Assert.Equal(1, clicked);
            Assert.Equal("Close", table.Rows[1]["Action"]);
            // Unchanged shows that clicking the button and leaving the cell wrote nothing to the
            // row.
            Assert.Equal(DataRowState.Unchanged, table.Rows[1].RowState);
            grid.FindForm().Close();
        }

        [Fact]
        public void CheckBoxColumnShowsItsStateTextsAndCommitsTheCheckedState()
        {
            // The second row holds DBNull, which is expected to show as FalseStateText, "No".
            DataTable table = People("Active", typeof(bool), true, DBNull.Value);
            WindowsGridCheckBoxColumn active = new WindowsGridCheckBoxColumn();
            active.TrueStateText = "Yes";
            active.FalseStateText = "No";
            WindowsGrid grid = Show(table, "Active", active);
            Assert.Equal("Yes", grid[0, 1]);
            Assert.Equal("No", grid[1, 1]);

            EditAndCommit(grid, 0, 1, delegate { active.CheckBox.Checked = false; });

            Assert.Equal(false, table.Rows[0]["Active"]);
            Assert.Equal("No", grid[0, 1]);
            grid.FindForm().Close();
        }

        [Fact]
        public void ComboBoxColumnShowsTheDisplayMemberAndCommitsTheSelectedValue()
        {
            DataTable countries = new DataTable("Countries");
            countries.Columns.Add("Id", typeof(int));
            countries.Columns.Add("Name", typeof(string));
            countries.Rows.Add(1, "Italy");
            countries.Rows.Add(2, "France");
            DataTable table = People("Country", typeof(int), 1, 2);
            WindowsGridComboBoxColumn country = new WindowsGridComboBoxColumn();
            country.ComboBox.DataSource = countries;
            country.ComboBox.DisplayMember = "Name";
            country.ComboBox.ValueMember = "Id";
            WindowsGrid grid = Show(table, "Country", country);
            Assert.Equal("France", grid[1, 1]);

            EditAndCommit(grid, 0, 1, delegate { country.ComboBox.SelectedValue = 2; });

            Assert.Equal(2, table.Rows[0]["Country"]);
            // Ending the edit with abort set is expected to collapse the combo box to zero width.
            grid.EndEdit(country, 1, true);
            Assert.Equal(0, country.ComboBox.Width);
            grid.FindForm().Close();
        }

        [Fact]
        public void ExampleGridFormShowsEveryColumnStyleAndItsButtonNamesTheRow()
        {
            Form form = GridX.Example.Program.CreateGridForm();
            form.Show();
            Application.DoEvents();
            WindowsGrid grid = (WindowsGrid)form.Controls[0];
            // The example form's columns 1 to 4 show a check box, a combo lookup, a date and a
            // button. Clicking the button on row 1 is expected to put that row's name, Bruno, in
            // the form's title.
            Assert.Equal("No", grid[1, 1]);
            Assert.Equal("France", grid[1, 2]);
            Assert.Equal(new DateTime(1975, 11, 2).ToShortDateString(), grid[1, 3]);

            grid.CurrentCell = new DataGridCell(1, 4);
            Application.DoEvents();
            ((WindowsGridButtonColumn)grid.TableStyles[0].GridColumnStyles[4]).Button.PerformClick();

            Assert.Equal("Bruno", form.Text);
            form.Close();
        }
    }
}
