/*
 * Command-line entry point for two demos. "grid" opens a form with a WindowsGrid over a small
 * in-memory People table. "pdf" loads a GenerateAdHocPDF schema from a layout file and table name,
 * then writes a PDF using a data file. Any other argument shape prints usage and returns 1.
 * CreateGridForm builds the data and the column styles keyed by column name, then creates the
 * table style before binding the view.
 */
using System;
using System.Collections;
using System.Data;
using System.Drawing;
using System.Windows.Forms;

using GridX.Report.PDF;
using GridX.Windows;
using GridX.Windows.Columns;

namespace GridX.Example
{
    /// <summary>
    /// Runs WindowsGrid (grid) and GenerateAdHocPDF (pdf LAYOUT.xml TABLE DATA.xml OUT.pdf [PASSWORD]).
    /// </summary>
    public class Program
    {
        /// <summary>
        /// Windows Forms controls need a single-threaded apartment on the main thread.
        /// </summary>
        [STAThread]
        public static int Main(string[] args)
        {
            if (args.Length == 1 && args[0] == "grid")
            {
                Application.Run(CreateGridForm());
                return 0;
            }
            // Five arguments run without a password; a sixth turns protection on and becomes the
            // password, e.g. "pdf l.xml T d.xml o.pdf secret".
            if ((args.Length == 5 || args.Length == 6) && args[0] == "pdf")
            {
                GenerateAdHocPDF pdf = new GenerateAdHocPDF();
                if (args.Length == 6)
                {
                    pdf.PasswordProtected = true;
                    pdf.Password = args[5];
                }
                pdf.ReadSchema(args[1], args[2]);
                // Execute takes the output path (args[4]) before the data path (args[3]), the
                // reverse of their command-line order.
                pdf.Execute(args[4], args[3]);
                return 0;
            }
            Console.Error.WriteLine("usage: GridX.Example.exe grid | pdf LAYOUT.xml TABLE DATA.xml OUT.pdf [PASSWORD]");
            return 1;
        }

        /// <summary>
        /// A form holding a WindowsGrid over People, with a column of each GridX column style.
        /// </summary>
        public static Form CreateGridForm()
        {
            // Lookup table for the combo column: People.Country holds these Id values, and the
            // combo shows the matching Name.
            DataTable countries = new DataTable("Countries");
            countries.Columns.Add("Id", typeof(int));
            countries.Columns.Add("Name", typeof(string));
            countries.Rows.Add(1, "Italy");
            countries.Rows.Add(2, "France");
            countries.Rows.Add(3, "Spain");

            DataTable people = new DataTable("People");
            people.Columns.Add("Name", typeof(string));
            people.Columns.Add("Active", typeof(bool));
            people.Columns.Add("Country", typeof(int));
            people.Columns.Add("Born", typeof(DateTime));
            people.Columns.Add("Action", typeof(string));
            people.Rows.Add("Anna", true, 1, new DateTime(1980, 3, 14), "Select");
            people.Rows.Add("Bruno", false, 2, new DateTime(1975, 11, 2), "Select");
            people.Rows.Add("Carla", true, 3, new DateTime(1990, 6, 30), "Select");

            Form form = new Form();
            form.Text = "GridX WindowsGrid example";
            form.ClientSize = new Size(640, 240);
            WindowsGrid grid = new WindowsGrid();
            grid.Dock = DockStyle.Fill;
            form.Controls.Add(grid);

            WindowsGridCheckBoxColumn active = new WindowsGridCheckBoxColumn();
            active.HeaderText = "Active";
            active.TrueStateText = "Yes";
            active.FalseStateText = "No";
            WindowsGridComboBoxColumn country = new WindowsGridComboBoxColumn();
            country.HeaderText = "Country";
            country.ComboBox.DataSource = countries;
            country.ComboBox.DisplayMember = "Name";
            country.ComboBox.ValueMember = "Id";
            WindowsGridDateTimePickerColumn born = new WindowsGridDateTimePickerColumn();
            born.HeaderText = "Born";
            WindowsGridButtonColumn action = new WindowsGridButtonColumn();
            action.HeaderText = "Action";
            // Edit places the real button only over the current cell, so CurrentCell.RowNumber is
            // the clicked row; the form title then shows that row's first grid column.
            action.Button.Click += delegate { form.Text = Convert.ToString(grid[grid.CurrentCell.RowNumber, 0]); };

            // Keys match People column names; Name has no entry here.
            grid.WindowsGridColumnsStyle = new Hashtable();
            grid.WindowsGridColumnsStyle["Active"] = active;
            grid.WindowsGridColumnsStyle["Country"] = country;
            grid.WindowsGridColumnsStyle["Born"] = born;
            grid.WindowsGridColumnsStyle["Action"] = action;
            // The styles are registered before CreateTableStyle, and the view is bound only after
            // the table style exists.
            grid.CreateTableStyle(people.DefaultView);
            grid.DataSource = people.DefaultView;
            return form;
        }
    }
}
