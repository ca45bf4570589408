using System.Data;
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
        private const string Objects = "<objects><object><object_type>4</object_type><object_name>Customer</object_name><object_caption />"
            + "<object_font_name>Helvetica</object_font_name><object_font_size>10</object_font_size><object_font_style>0</object_font_style><object_height>0</object_height>"
            + "<left_x>0</left_x><left_y>80</left_y><right_x>300</right_x><right_y>100</right_y><table_field_name>First;Last</table_field_name></object></objects>";

        private static readonly string Folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "gridx.pdf-tests")).FullName;

        private static DataRow Row()
        {
            DataTable table = new DataTable();
            table.Columns.Add("First");
            table.Columns.Add("Last");
            return table.Rows.Add("Anna", "Rossi");
        }

        private static PdfReader Execute(GenerateAdHocPDF pdf)
        {
            MemoryStream stream = new MemoryStream();
            pdf.Execute(stream, Row());
            return new PdfReader(stream.ToArray());
        }

        [Fact]
        public void ExamplePdfCommandWritesOnePdfPerRowWithItsValues()
        {
            string example = Path.Combine(WebSite.Root, "example");
            string output = Path.Combine(Folder, "invoice.pdf");

            int code = GridX.Example.Program.Main(new string[] { "pdf", Path.Combine(example, "invoice.xml"), "Invoice", Path.Combine(example, "people.xml"), output });

            Assert.Equal(0, code);
            Assert.Equal("Anna,Rossi", new PdfReader(Path.Combine(Folder, "invoice_0.pdf")).AcroFields.GetField("Customer"));
            Assert.Equal("Carla,Garcia", new PdfReader(Path.Combine(Folder, "invoice_2.pdf")).AcroFields.GetField("Customer"));
            Assert.Equal("Spain", new PdfReader(Path.Combine(Folder, "invoice_2.pdf")).AcroFields.GetField("Italy;France;Spain"));
        }

        [Fact]
        public void LayoutFileGivesItsPageSizeAndJoinsTheFieldsWithTheSeparator()
        {
            string layout = Path.Combine(Folder, "layout.xml");
            File.WriteAllText(layout, "<layouts><table name=\"Letter\" page_format=\"A3\" page_layout=\"Landscape\">" + Objects + "</table></layouts>");
            GenerateAdHocPDF pdf = new GenerateAdHocPDF();
            pdf.Separator = " ";
            pdf.ReadSchema(layout, "Letter");

            PdfReader reader = Execute(pdf);

            Assert.Equal("Anna Rossi", reader.AcroFields.GetField("Customer"));
            Assert.Equal(PageSize.A3.Height, reader.GetPageSizeWithRotation(1).Width);
            Assert.Equal(PageSize.A3.Width, reader.GetPageSizeWithRotation(1).Height);
            Assert.False(reader.IsEncrypted());
        }

        [Fact]
        public void PasswordProtectedEncryptsThePdf()
        {
            GenerateAdHocPDF pdf = new GenerateAdHocPDF();
            pdf.PasswordProtected = true;
            pdf.Password = "owner";
            pdf.ReadSchema(new GridUtils().ConvertXmlStringToStream(Objects));

            PdfReader reader = Execute(pdf);

            Assert.True(reader.IsEncrypted());
            Assert.Equal("Anna,Rossi", reader.AcroFields.GetField("Customer"));
        }
    }
}
