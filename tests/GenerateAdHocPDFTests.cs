/*
 * Runs GenerateAdHocPDF end to end. Each test loads a layout, either from a file by table name or
 * from an XML stream. It then calls Execute on a one-row DataTable, writing into memory, and reads
 * the bytes back with PdfReader to check form field values, page size and encryption. Two tests
 * instead run the example program, once in-process and once as a mono child process under a C
 * locale, and read the files it writes.
 */
using System;
using System.Data;
using System.Diagnostics;
using System.IO;
using GridX.Report.PDF;
using iTextSharp.text;
using iTextSharp.text.pdf;
using Xunit;

namespace GridX.Tests
{
    /// <summary>
    /// GenerateAdHocPDF filling a page layout with data rows, read back with iTextSharp's PdfReader.
    /// </summary>
    public class GenerateAdHocPDFTests
    {
        /// <summary>
        /// A single object named Customer in the box from (0,80) to (300,100), so 300 by 20, filled
        /// from the columns First and Last. Tests change its name or font size to build variants.
        /// </summary>
        private const string Objects = "<objects><object><object_type>4</object_type><object_name>Customer</object_name><object_caption />"
            + "<object_font_name>Helvetica</object_font_name><object_font_size>10</object_font_size><object_font_style>0</object_font_style><object_height>0</object_height>"
            + "<left_x>0</left_x><left_y>80</left_y><right_x>300</right_x><right_y>100</right_y><table_field_name>First;Last</table_field_name></object></objects>";

        /// <summary>
        /// Created once and shared by every test, which each use their own file names.
        /// </summary>
        private static readonly string Folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "gridx.pdf-tests")).FullName;

        private static DataRow Row()
        {
            DataTable table = new DataTable();
            table.Columns.Add("First");
            table.Columns.Add("Last");
            // Rows.Add returns the row it added, so the table stays reachable through the row.
            return table.Rows.Add("Anna", "Rossi");
        }

        private static PdfReader Execute(GenerateAdHocPDF pdf)
        {
            // ToArray copies the whole buffer whatever the position, so the stream needs no rewind
            // before PdfReader reads it.
            MemoryStream stream = new MemoryStream();
            pdf.Execute(stream, Row());
            return new PdfReader(stream.ToArray());
        }

        [Fact]
        public void ExamplePdfCommandWritesOnePdfPerRowWithItsValues()
        {
            string example = Path.Combine(WebSite.Root, "example");
            string output = Path.Combine(Folder, "invoice.pdf");

            // The arguments are the layout file, the table name, the data file and the output
            // path. The asserts expect one file per row with the row index added to the name, so
            // invoice_0.pdf for the first row and invoice_2.pdf for the third.
            int code = GridX.Example.Program.Main(new string[] { "pdf", Path.Combine(example, "invoice.xml"), "Invoice", Path.Combine(example, "people.xml"), output });

            Assert.Equal(0, code);
            // With no Separator set, the two column values are expected to be joined by a comma.
            Assert.Equal("Anna,Rossi", new PdfReader(Path.Combine(Folder, "invoice_0.pdf")).AcroFields.GetField("Customer"));
            Assert.Equal("Carla,Garcia", new PdfReader(Path.Combine(Folder, "invoice_2.pdf")).AcroFields.GetField("Customer"));
            Assert.Equal("Spain", new PdfReader(Path.Combine(Folder, "invoice_2.pdf")).AcroFields.GetField("Country"));
            // Country is a list field, and its export values are checked in order.
            Assert.Equal(new string[] { "Italy", "France", "Spain" }, new PdfReader(Path.Combine(Folder, "invoice_2.pdf")).AcroFields.GetListOptionExport("Country"));
        }

        [Fact]
        public void LayoutFileGivesItsPageSizeAndJoinsTheFieldsWithTheSeparator()
        {
            string layout = Path.Combine(Folder, "layout.xml");
            File.WriteAllText(layout, "<layouts><table name=\"Letter\" page_format=\"A3\" page_layout=\"Landscape\">" + Objects + "</table></layouts>");
            GenerateAdHocPDF pdf = new GenerateAdHocPDF();
            // A space separator gives "Anna Rossi" instead of "Anna,Rossi".
            pdf.Separator = " ";
            pdf.ReadSchema(layout, "Letter");

            PdfReader reader = Execute(pdf);

            Assert.Equal("Anna Rossi", reader.AcroFields.GetField("Customer"));
            // Landscape swaps A3's sides, so the rotated page is A3's height wide and A3's width
            // high.
            Assert.Equal(PageSize.A3.Height, reader.GetPageSizeWithRotation(1).Width);
            Assert.Equal(PageSize.A3.Width, reader.GetPageSizeWithRotation(1).Height);
            Assert.False(reader.IsEncrypted());
        }

        [Fact]
        public void LayoutValueThatIsNoNumberMakesExecuteThrow()
        {
            GenerateAdHocPDF pdf = new GenerateAdHocPDF();
            // Adds a second object named Total whose font size is the word ten. ReadSchema takes
            // it without complaint, and only Execute is expected to throw FormatException.
            string total = Objects.Replace("<objects>", "").Replace("</objects>", "").Replace("Customer", "Total").Replace("<object_font_size>10<", "<object_font_size>ten<");
            pdf.ReadSchema(new GridUtils().ConvertXmlStringToStream(Objects.Replace("</objects>", total + "</objects>")));

            Assert.Throws<FormatException>(() => Execute(pdf));
        }

        [Fact]
        public void NonAsciiNamesKeepTheirLettersInACLocaleAndUnderADeclaredEncoding()
        {
            string layout = Path.Combine(Folder, "letter.xml");
            string data = Path.Combine(Folder, "rows.xml");
            File.WriteAllText(layout, "<layouts><table name=\"Letter\">" + Objects.Replace("Customer", "Città") + "</table></layouts>");
            File.WriteAllText(data, "<rows><row><First>Anna</First><Last>Rossi</Last></row></rows>");
            // Deleting the file first means the assert reads what the child process just wrote,
            // not a file left from an earlier run.
            File.Delete(Path.Combine(Folder, "letter_0.pdf"));
            ProcessStartInfo info = new ProcessStartInfo("mono", Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "GridX.Example.exe") + " pdf " + layout + " Letter " + data + " " + Path.Combine(Folder, "letter.pdf"));
            info.UseShellExecute = false;
            // LC_ALL=C is set only in the child's environment, and the field name Città must still
            // come back intact.
            info.EnvironmentVariables["LC_ALL"] = "C";
            Process.Start(info).WaitForExit();
            Assert.Equal("Anna,Rossi", new PdfReader(Path.Combine(Folder, "letter_0.pdf")).AcroFields.GetField("Città"));

            GenerateAdHocPDF pdf = new GenerateAdHocPDF();
            // The same name is then read from a stream whose XML declaration names ISO-8859-1, and
            // it must survive there too.
            pdf.ReadSchema(new GridUtils().ConvertXmlStringToStream("<?xml version=\"1.0\" encoding=\"ISO-8859-1\"?>" + Objects.Replace("Customer", "Città")));

            Assert.Equal("Anna,Rossi", Execute(pdf).AcroFields.GetField("Città"));
        }

        [Fact]
        public void PasswordProtectedEncryptsThePdf()
        {
            GenerateAdHocPDF pdf = new GenerateAdHocPDF();
            pdf.PasswordProtected = true;
            pdf.Password = "owner";
            pdf.ReadSchema(new GridUtils().ConvertXmlStringToStream(Objects));

            // The reader is opened with no password and must still read both the encryption flag
            // and the field.
            PdfReader reader = Execute(pdf);

            Assert.True(reader.IsEncrypted());
            Assert.Equal("Anna,Rossi", reader.AcroFields.GetField("Customer"));
        }
    }
}
