using System;
using System.Windows.Forms;

namespace GridX.Windows
{
    /// <summary>
    /// WindowsGridAutoResizeDataGridTableStyle sizes its columns to fill the grid
    /// </summary>
    public class WindowsGridAutoResizeDataGridTableStyle : DataGridTableStyle
    {
        public void OnDataGridResize(object sender, EventArgs e)
        {
            if (this.DataGrid == null || this.GridColumnStyles.Count == 0) return;

            // one pixel short of the client width: a column that ends on the edge counts as hidden (Mono's DataGrid)
            int width = this.DataGrid.ClientSize.Width - 1;
            if (this.RowHeadersVisible) width -= this.RowHeaderWidth;
            foreach (Control control in this.DataGrid.Controls)
            {
                if (control is VScrollBar && control.Visible) width -= control.Width;
            }

            int columnWidth = width / this.GridColumnStyles.Count;
            for (int i = 0; i < this.GridColumnStyles.Count; i++)
            {
                if (i == this.GridColumnStyles.Count - 1)
                    this.GridColumnStyles[i].Width = width - (columnWidth * i);
                else
                    this.GridColumnStyles[i].Width = columnWidth;
            }
        }
    }
}
