/*
 * Builds PDF files with iTextSharp from a layout table in which each row describes one drawn
 * object or form field, filling field values from a data row. The ReadSchema overloads load that
 * layout from an XML file, XML document, stream or ready DataTable, and the XML document path may
 * also overwrite the page settings held in ReportAttributes. Execute reads those settings and the
 * layout to write one PDF for a given data row, or one file per row of a data XML file. A layout
 * must be loaded before Execute, because the constructor leaves an empty table. Layout coordinates
 * are measured from the top of the page and shifted right by the left margin.
 */
using System;
using System.IO;
using System.Data;
using System.Xml;
using System.Collections;
using iTextSharp.text;
using iTextSharp.text.pdf;

namespace GridX.Report.PDF
{

	/// <summary>
	/// Values of the object_type layout column; numbering starts at 1, so Line is 1 and Button is
	/// 9, matched by the switch in Execute.
	/// </summary>
	public enum PDFObjects { Line = 1, Circle, Label, TextField, ComboField, CheckField, RadioField, Barcode417, Button };

	[System.Runtime.InteropServices.ProgId("GridX.Report.PDF.GenerateAdHocPDF")]
	[System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.AutoDual)]
	public class GenerateAdHocPDF
	{
		/// <summary>
		/// Layout table read by Execute through columns such as object_type, left_x, left_y,
		/// right_x, right_y, object_height, object_caption, object_name, table_field_name and three
		/// font columns. It starts with no rows, so Execute without a loaded layout writes a page
		/// with no objects.
		/// </summary>
		private DataTable _schema = null;
		private string _tableName = string.Empty;
		private Hashtable _reportAttributes = null;
		/// <summary>
		/// Page setting keys, paired by index with the defaults below, so both arrays must keep the
		/// same length.
		/// </summary>
		private string[] _reportAttributesName = { "name", "page_format", "page_layout", "page_width", "page_height", "left_margin", "top_margin", "right_margin", "bottom_margin" };
		private string[] _reportAttributesValue = { "", "A4", "Portrait", "590", "790", "50", "50", "50", "50" };
		/// <summary>
		/// Placed between values when GetValue joins several data columns into one string.
		/// </summary>
		private string _separator = ",";
		private bool _passwordProtected = false;
		private string _password = "CHANGE_ME";

		public Hashtable ReportAttributes
		{
			get { return _reportAttributes; }
			set { _reportAttributes = value; }
		}

		public string TableName
		{
			get { return _tableName; }
			set { _tableName = value; }
		}

		public bool PasswordProtected
		{
			get { return _passwordProtected; }
			set { _passwordProtected = value; }
		}

		public string Password
		{
			get { return _password; }
			set { _password = value; }
		}

		public string Separator
		{
			get { return _separator; }
			set { _separator = value; }
		}

		/// <summary>
		/// Seeds the attribute table with all nine defaults so Execute finds every key even when
		/// the layout XML sets none. Replacing ReportAttributes with a table that lacks a margin
		/// key makes Execute throw.
		/// </summary>
		public GenerateAdHocPDF()
		{
			_schema = new DataTable();
			_reportAttributes = new Hashtable();
			for (int ii = 0; ii < _reportAttributesName.Length; ii++) { _reportAttributes.Add(_reportAttributesName[ii], _reportAttributesValue[ii]); }
		}

		public void ReadSchema(XmlDocument _xd, string _tableName)
		{
			TableName = _tableName;
			ReadSchema(_xd);
		}

		public void ReadSchema(string _fileName, string _tableName)
		{
			XmlDocument _xd = new XmlDocument();
			// With no resolver, DTDs and external entities referenced by the file are not fetched.
			_xd.XmlResolver = null;
			_xd.Load(_fileName);
			ReadSchema(_xd,_tableName);
		}

		public void ReadSchema(XmlDocument _xd)
		{
			// Finds the first table element anywhere in the document whose name attribute equals
			// TableName; when none matches, _xn is null and the next line throws a
			// NullReferenceException.
			XmlNode _xn = _xd.SelectSingleNode("descendant::table[@name='" + TableName + "']");
			// Only attributes whose names are already keys are copied: a table element with
			// page_format="A3" and an unknown color attribute changes page_format and ignores
			// color.
			for (int ii = 0; ii < _xn.Attributes.Count; ii++) { if (ReportAttributes.ContainsKey(_xn.Attributes[ii].Name)) ReportAttributes[_xn.Attributes[ii].Name] = _xn.Attributes[ii].Value; }
			// The children of the table element, without the element itself, are re-encoded as
			// UTF-8 and parsed by the stream overload, so they become the layout rows.
			MemoryStream _memoryStream = new MemoryStream(System.Text.Encoding.UTF8.GetBytes(_xn.InnerXml));
			ReadSchema(_memoryStream);
		}

		public void ReadSchema(Stream _inStream, string _tableName)
		{
			TableName = _tableName;
			ReadSchema(_inStream);
		}

		/// <summary>
		/// DataSet infers a schema from the XML and the first inferred table is kept; input that
		/// yields no table makes Tables[0] throw. Unlike the XmlDocument path, reading a raw stream
		/// leaves the page settings unchanged.
		/// </summary>
		public void ReadSchema(Stream _inStream)
		{
			DataSet _ds = new DataSet();
			XmlReader _r = XmlReader.Create(_inStream);
			_ds.ReadXml(_r);
			_schema = _ds.Tables[0];
		}

		public void ReadSchema(DataTable _dataTable)
		{
			// Keeps a reference to the caller's table, so later changes to it affect the next
			// Execute.
			_schema = _dataTable;
		}

		public void Execute(string _fileName, DataRow _dataRow)
		{
			// FileMode.Create overwrites any existing file of that name.
			Execute(new FileStream(_fileName, FileMode.Create), _dataRow);
		}

		public void Execute(string _fileName, string _fileName_Data)
		{
			// Renders each row of the first table in the data XML to its own file.
			DataSet _dataSet = new DataSet();
			_dataSet.ReadXml(_fileName_Data);
			DataTable _dataTable = _dataSet.Tables[0];
			for (int ii = 0; ii < _dataTable.Rows.Count; ii++)
			{
				// The row index goes before the extension: for out/report.pdf and two rows this
				// writes out/report_0.pdf and out/report_1.pdf.
				Execute(Path.Combine(Path.GetDirectoryName(_fileName), Path.GetFileNameWithoutExtension(_fileName) + "_" + ii.ToString() + Path.GetExtension(_fileName)), _dataTable.Rows[ii]);
			}
		}

		public void Execute(Stream _stream, DataRow _dataRow)
		{
			Document _pdfDocument = null;
			try
			{
				// Document takes its margins in left, right, top, bottom order, which the
				// arguments follow.
				_pdfDocument = new Document(GetPageSize(Convert.ToString(ReportAttributes["page_format"]), Convert.ToString(ReportAttributes["page_layout"])), float.Parse(ReportAttributes["left_margin"].ToString()), float.Parse(ReportAttributes["right_margin"].ToString()), float.Parse(ReportAttributes["top_margin"].ToString()), float.Parse(ReportAttributes["bottom_margin"].ToString()));
				PdfWriter _pdfWriter = PdfWriter.GetInstance(_pdfDocument, _stream);
				// Encryption has to be set before the document is opened. With AES-128, no user
				// password and Password as the owner password, the file opens without a prompt,
				// while the granted permissions are limited to printing.
				if (PasswordProtected) _pdfWriter.SetEncryption(PdfWriter.ENCRYPTION_AES_128, null, Password, PdfWriter.ALLOW_PRINTING);
				PdfAcroForm _pdfForm = _pdfWriter.AcroForm;
				// No new page is ever started, so every object below lands on the first page;
				// DirectContent is read only after Open.
				_pdfDocument.Open();
				PdfContentByte _pdfCanvas = _pdfWriter.DirectContent;
				int _pageWidth = System.Convert.ToInt32(ReportAttributes["page_width"]);
				// Vertical positions use page_height from the attributes, not the chosen page
				// size, to turn top-down layout y into bottom-up PDF y: with page_height 790,
				// left_y 100 and object_height 10 a line starts at y 680.
				int _pageHeight = System.Convert.ToInt32(ReportAttributes["page_height"]);
				for (int ii = 0; ii < _schema.Rows.Count; ii++)
				{
					// A font is built for every row, even lines and circles that show no text, so
					// each row needs usable object_font_name, object_font_size and
					// object_font_style values; the font uses CP1252 and is not embedded.
					BaseFont _fieldBaseFont = BaseFont.CreateFont(System.Convert.ToString(_schema.Rows[ii]["object_font_name"]), BaseFont.CP1252, false);
					iTextSharp.text.Font _fieldFont = new Font(_fieldBaseFont, System.Convert.ToInt32(_schema.Rows[ii]["object_font_size"]), System.Convert.ToInt32(_schema.Rows[ii]["object_font_style"]));
					// Types outside 1 to 9 match no case and are skipped.
					switch (System.Convert.ToInt32(_schema.Rows[ii]["object_type"]))
					{
						case (int)PDFObjects.Line:
							// object_height is both the stroke width and the amount both ends are
							// lowered; with left_margin 50, left_x 20 and right_x 220 the line
							// runs from x 70 to x 270.
							_pdfCanvas.SetLineWidth(float.Parse(System.Convert.ToString(_schema.Rows[ii]["object_height"])));
							_pdfCanvas.MoveTo(int.Parse(ReportAttributes["left_margin"].ToString()) + System.Convert.ToInt32(_schema.Rows[ii]["left_x"]), _pageHeight - System.Convert.ToInt32(_schema.Rows[ii]["left_y"]) - System.Convert.ToInt32(_schema.Rows[ii]["object_height"]));
							_pdfCanvas.LineTo(int.Parse(ReportAttributes["left_margin"].ToString()) + System.Convert.ToInt32(_schema.Rows[ii]["right_x"]), _pageHeight - System.Convert.ToInt32(_schema.Rows[ii]["right_y"]) - System.Convert.ToInt32(_schema.Rows[ii]["object_height"]));
							_pdfCanvas.Stroke();
							break;

						case (int)PDFObjects.Circle:
							_pdfCanvas.SetLineWidth(0);
							// The centre is at left_margin + left_x and page_height - left_y -
							// object_height, and object_height is also the radius.
							_pdfCanvas.Circle(int.Parse(ReportAttributes["left_margin"].ToString()) + System.Convert.ToInt32(_schema.Rows[ii]["left_x"]), _pageHeight - System.Convert.ToInt32(_schema.Rows[ii]["left_y"]) - System.Convert.ToInt32(_schema.Rows[ii]["object_height"]), float.Parse(System.Convert.ToString(_schema.Rows[ii]["object_height"])));
							_pdfCanvas.Stroke();
							ColumnText _pdfColumnCircle = new ColumnText(_pdfCanvas);
							Phrase _pdfPhraseCircle = new Phrase(System.Convert.ToString(_schema.Rows[ii]["object_caption"]), _fieldFont);
							// The caption column is object_height wide, centred on the circle's x
							// by integer halves, so object_height 15 gives 7 points on each side;
							// its bottom and top edges both sit at the centre's y.
							_pdfColumnCircle.SetSimpleColumn(_pdfPhraseCircle, int.Parse(ReportAttributes["left_margin"].ToString()) + System.Convert.ToInt32(_schema.Rows[ii]["left_x"]) - (System.Convert.ToInt32(_schema.Rows[ii]["object_height"]) / 2), _pageHeight - System.Convert.ToInt32(_schema.Rows[ii]["left_y"]) - System.Convert.ToInt32(_schema.Rows[ii]["object_height"]), int.Parse(ReportAttributes["left_margin"].ToString()) + System.Convert.ToInt32(_schema.Rows[ii]["left_x"]) + (System.Convert.ToInt32(_schema.Rows[ii]["object_height"]) / 2), _pageHeight - System.Convert.ToInt32(_schema.Rows[ii]["left_y"]) - System.Convert.ToInt32(_schema.Rows[ii]["object_height"]), 0, Element.ALIGN_LEFT);
							_pdfColumnCircle.Go();
							break;

						case (int)PDFObjects.Label:
							ColumnText _pdfColumnLabel = new ColumnText(_pdfCanvas);
							Phrase _pdfPhraseLabel = new Phrase(System.Convert.ToString(_schema.Rows[ii]["object_caption"]), _fieldFont);
							// Lower-left corner is (left_margin + left_x, page_height - left_y -
							// object_height), upper-right is (left_margin + right_x, page_height -
							// right_y); zero leading, left aligned.
							_pdfColumnLabel.SetSimpleColumn(_pdfPhraseLabel, int.Parse(ReportAttributes["left_margin"].ToString()) + System.Convert.ToInt32(_schema.Rows[ii]["left_x"]), _pageHeight - System.Convert.ToInt32(_schema.Rows[ii]["left_y"]) - System.Convert.ToInt32(_schema.Rows[ii]["object_height"]), int.Parse(ReportAttributes["left_margin"].ToString()) + System.Convert.ToInt32(_schema.Rows[ii]["right_x"]), _pageHeight - System.Convert.ToInt32(_schema.Rows[ii]["right_y"]), 0, Element.ALIGN_LEFT);
							_pdfColumnLabel.Go();
							break;

						case (int)PDFObjects.TextField:
							// Form fields, unlike drawn items, add object_height to the left y:
							// with page_height 790, left_y 100, right_y 120 and object_height 20
							// the rectangle's y values are 710 and 670. The combo, check, radio,
							// barcode and button cases use the same corner formulas.
							TextField _pdfFieldText = new TextField(_pdfWriter, new Rectangle(int.Parse(ReportAttributes["left_margin"].ToString()) + System.Convert.ToInt32(_schema.Rows[ii]["left_x"]), _pageHeight - System.Convert.ToInt32(_schema.Rows[ii]["left_y"]) + System.Convert.ToInt32(_schema.Rows[ii]["object_height"]), int.Parse(ReportAttributes["left_margin"].ToString()) + System.Convert.ToInt32(_schema.Rows[ii]["right_x"]), _pageHeight - System.Convert.ToInt32(_schema.Rows[ii]["right_y"])), System.Convert.ToString(_schema.Rows[ii]["object_name"]));
							_pdfFieldText.BorderWidth = 1;
							_pdfFieldText.BorderColor = iTextSharp.text.BaseColor.Black;
							_pdfFieldText.Options = TextField.MULTILINE;
							_pdfFieldText.Text = GetValue(_dataRow, System.Convert.ToString(_schema.Rows[ii]["table_field_name"]));
							PdfFormField _pdfTextField = _pdfFieldText.GetTextField();
							_pdfForm.AddFormField(_pdfTextField);
							break;

						case (int)PDFObjects.ComboField:
							// Options are object_caption split on ';', so "Yes;No" gives two
							// entries; the data value is the default and the true argument makes
							// the box editable.
							_pdfForm.AddComboBox(System.Convert.ToString(_schema.Rows[ii]["object_name"]), System.Convert.ToString(_schema.Rows[ii]["object_caption"]).Split(';'), GetValue(_dataRow, System.Convert.ToString(_schema.Rows[ii]["table_field_name"])), true, _fieldBaseFont, _fieldFont.Size, int.Parse(ReportAttributes["left_margin"].ToString()) + System.Convert.ToInt32(_schema.Rows[ii]["left_x"]), _pageHeight - System.Convert.ToInt32(_schema.Rows[ii]["left_y"]) + System.Convert.ToInt32(_schema.Rows[ii]["object_height"]), int.Parse(ReportAttributes["left_margin"].ToString()) + System.Convert.ToInt32(_schema.Rows[ii]["right_x"]), _pageHeight - System.Convert.ToInt32(_schema.Rows[ii]["right_y"]));
							break;

						case (int)PDFObjects.CheckField:
							// The data value is passed as the box's export value, not as its
							// checked state.
							_pdfForm.AddCheckBox(System.Convert.ToString(_schema.Rows[ii]["object_name"]), GetValue(_dataRow, System.Convert.ToString(_schema.Rows[ii]["table_field_name"])), true, int.Parse(ReportAttributes["left_margin"].ToString()) + System.Convert.ToInt32(_schema.Rows[ii]["left_x"]), _pageHeight - System.Convert.ToInt32(_schema.Rows[ii]["left_y"]) + System.Convert.ToInt32(_schema.Rows[ii]["object_height"]), int.Parse(ReportAttributes["left_margin"].ToString()) + System.Convert.ToInt32(_schema.Rows[ii]["right_x"]), _pageHeight - System.Convert.ToInt32(_schema.Rows[ii]["right_y"]));
							break;

						case (int)PDFObjects.RadioField:
							PdfFormField _pdfRadioField = _pdfForm.GetRadioGroup(System.Convert.ToString(_schema.Rows[ii]["object_name"]), GetValue(_dataRow, System.Convert.ToString(_schema.Rows[ii]["table_field_name"])), true);
							// Each coordinate column holds a comma-separated list with one entry
							// per button; the count comes from left_x, so the other three lists
							// need at least as many entries or indexing throws.
							string[] _left_x = System.Convert.ToString(_schema.Rows[ii]["left_x"]).Split(',');
							string[] _left_y = System.Convert.ToString(_schema.Rows[ii]["left_y"]).Split(',');
							string[] _right_x = System.Convert.ToString(_schema.Rows[ii]["right_x"]).Split(',');
							string[] _right_y = System.Convert.ToString(_schema.Rows[ii]["right_y"]).Split(',');
							for (int jj = 0; jj < _left_x.Length; jj++)
							{
								RadioCheckField _pdfRadioCheckField = new RadioCheckField(_pdfWriter, new Rectangle(int.Parse(ReportAttributes["left_margin"].ToString()) + System.Convert.ToInt32(_left_x[jj]), _pageHeight - System.Convert.ToInt32(_left_y[jj]) + System.Convert.ToInt32(_schema.Rows[ii]["object_height"]), int.Parse(ReportAttributes["left_margin"].ToString()) + System.Convert.ToInt32(_right_x[jj]), _pageHeight - System.Convert.ToInt32(_right_y[jj])), System.Convert.ToString(_schema.Rows[ii]["object_name"]), jj.ToString());
								_pdfRadioCheckField.BorderWidth = 1;
								_pdfRadioCheckField.BorderColor = iTextSharp.text.BaseColor.Black;
								_pdfRadioCheckField.CheckType = RadioCheckField.TYPE_CHECK;
								// Export values are button indices: data value "1" checks the
								// second button, and a value that is no index checks none.
								_pdfRadioCheckField.Checked = (GetValue(_dataRow, System.Convert.ToString(_schema.Rows[ii]["table_field_name"])) == jj.ToString() ? true : false);
								_pdfRadioField.AddKid(_pdfRadioCheckField.RadioField);
							}
							_pdfForm.AddRadioGroup(_pdfRadioField);
							break;

						case (int)PDFObjects.Barcode417:
							BarcodePdf417 _pdfBarcodePDF417 = new BarcodePdf417();
							// The fixed-rectangle option with the column and row counts below
							// keeps the grid at 5 by 45 whatever the text length.
							_pdfBarcodePDF417.Options = BarcodePdf417.PDF417_FIXED_RECTANGLE;
							_pdfBarcodePDF417.CodeColumns = 5;
							_pdfBarcodePDF417.CodeRows = 45;
							_pdfBarcodePDF417.SetText(GetValue(_dataRow, System.Convert.ToString(_schema.Rows[ii]["table_field_name"])));
							Image _imagePDF417 = _pdfBarcodePDF417.GetImage();
							// SetAbsolutePosition sets the image's lower-left corner, using the
							// same raised y as the form fields.
							_imagePDF417.SetAbsolutePosition(int.Parse(ReportAttributes["left_margin"].ToString()) + System.Convert.ToInt32(_schema.Rows[ii]["left_x"]), _pageHeight - System.Convert.ToInt32(_schema.Rows[ii]["left_y"]) + System.Convert.ToInt32(_schema.Rows[ii]["object_height"]));
							_pdfCanvas.AddImage(_imagePDF417);
							break;

						case (int)PDFObjects.Button:
							// The caption labels the button and the data value becomes its value.
							_pdfForm.AddHtmlPostButton(System.Convert.ToString(_schema.Rows[ii]["object_name"]), System.Convert.ToString(_schema.Rows[ii]["object_caption"]), GetValue(_dataRow, System.Convert.ToString(_schema.Rows[ii]["table_field_name"])), "", _fieldBaseFont, _fieldFont.Size, int.Parse(ReportAttributes["left_margin"].ToString()) + System.Convert.ToInt32(_schema.Rows[ii]["left_x"]), _pageHeight - System.Convert.ToInt32(_schema.Rows[ii]["left_y"]) + System.Convert.ToInt32(_schema.Rows[ii]["object_height"]), int.Parse(ReportAttributes["left_margin"].ToString()) + System.Convert.ToInt32(_schema.Rows[ii]["right_x"]), _pageHeight - System.Convert.ToInt32(_schema.Rows[ii]["right_y"]));
							break;
					}
				}
			}
			catch (Exception _exception)
			{
				Console.Error.WriteLine(_exception.StackTrace);
				// A bare throw rethrows the same exception with its stack intact after logging to
				// standard error.
				throw;
			}
			finally
			{
				// Closes the document, and with it the writer, whether or not an object failed,
				// provided the Document was created.
				if (_pdfDocument != null) _pdfDocument.Close();
			}
		}

		/// <summary>
		/// Only "A3" is recognised besides A4, and any other or null format falls back to A4. Only
		/// "Landscape" rotates, swapping width and height; matching is case-sensitive.
		/// </summary>
		private Rectangle GetPageSize(string _pageSize, string _pageLayout)
		{
			Rectangle _pdfPageSize = PageSize.A4;
			switch (_pageSize)
			{
				case "A3":
					_pdfPageSize = PageSize.A3;
					break;
				case "A4":
				default:
					_pdfPageSize = PageSize.A4;
					break;

			}
			switch (_pageLayout)
			{
				case "Portrait":
					break;
				case "Landscape":
					_pdfPageSize = _pdfPageSize.Rotate();
					break;
			}
			return _pdfPageSize;
		}

		/// <summary>
		/// Returns empty for a null row or empty name. Column names are split on ';', read and
		/// joined with Separator: "first;last" with Ann and Lee gives "Ann,Lee". The separator is
		/// added only after a non-empty result, so an empty first column leaves just "Lee". A name
		/// missing from the row's table makes the indexer throw.
		/// </summary>
		private string GetValue(DataRow _dataRow, string _tableFieldName)
		{
			string _value = string.Empty;
			if (_dataRow != null)
			{
				if (_tableFieldName != string.Empty)
				{
					string[] _tableFields = _tableFieldName.Split(';');
					for (int kk = 0; kk < _tableFields.Length; kk++)
					{
						if (_value != string.Empty) _value += Separator;
						_value += System.Convert.ToString(_dataRow[_tableFields[kk]]);
					}
				}
			}
			return _value;
		}
	}

}
