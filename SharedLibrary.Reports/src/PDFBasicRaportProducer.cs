/*
 * Renders the reports as a PDF with MigraDoc. Save(Stream) builds a new Document with one Section,
 * sets margins, styles and a page header, and then runs the base walks. Their overrides add styled
 * paragraphs, tables and page breaks to that section before the document is rendered and written
 * to the stream. The document and section fields are replaced on every save, so repeated saves do
 * not stack content. Each table is created by its header override and filled by the content
 * override through Section.LastTable, so rows always go to the most recently added table.
 */
using System;
using MigraDocCore.DocumentObjectModel;
using MigraDocCore.Rendering;
using MigraDocCore.DocumentObjectModel.Tables;
using SharedLibrary.BusinessObjects;
using SharedLibrary.BusinessObjects.Results;

namespace SharedLibrary.Reports
{
	public class PDFBasicRaportProducer : BasicRaportProducerBase
	{
		#region "members"
		
		/// <summary>
		/// Set by ProduceReport; the overrides depend on these fields, so they only work during a
		/// save.
		/// </summary>
		private Document document;
		private Section section;

		#endregion "members"

		public PDFBasicRaportProducer(Match match, MatchResults results)
			: base(match, results)
		{ }

		#region "save methods"

		/// <summary>
		/// The file stream is disposed after the save; any error reaches the caller.
		/// </summary>
		public override void Save(string path)
		{
			using (System.IO.FileStream stream = new System.IO.FileStream(path, System.IO.FileMode.Create, System.IO.FileAccess.ReadWrite, System.IO.FileShare.Read))
			{
				Save(stream);
			}
		}

		public override void Save(System.IO.Stream stream)
		{
			// Building the report inside Save means the PDF reflects the match and results as they
			// are at save time.
			ProduceReport();

			// The true argument to the constructor asks for Unicode encoding of text in the PDF.
			PdfDocumentRenderer pdfRenderer = new PdfDocumentRenderer(true);
			pdfRenderer.Document = document;
			// RenderDocument lays out the pages and must run before PdfDocument is saved.
			pdfRenderer.RenderDocument();

			// Save the document...
			pdfRenderer.PdfDocument.Save(stream);
		}

		#endregion "save methods"
		#region "private methods"

		private void ProduceReport()
		{
			// A new Document on each call discards content and added styles from any earlier save.
			document = new Document();

			section = document.AddSection();
			// Margins, styles and the page header are set up before the walks add any content that
			// refers to the style names.
			SetPageDimensions();
			SetBasicStyles();
			SetBasicHeaders();

			ProduceMatchResults();
			ProduceStageResults();
			ProduceStageVerificationResults();
		}

		private void SetPageDimensions()
		{
			// Side margins of 1.5 cm and top and bottom margins of 2 cm; the table column widths
			// below are sized to fit between the side margins.
			section.PageSetup.LeftMargin = Unit.FromCentimeter(1.5);
			section.PageSetup.RightMargin = Unit.FromCentimeter(1.5);
			section.PageSetup.TopMargin = Unit.FromCentimeter(2.0);
			section.PageSetup.BottomMargin = Unit.FromCentimeter(2.0);
		}

		private void SetBasicStyles()
		{
			// Stil för normal text
			Style normal = document.Styles["Normal"];
			// Every style added below is based on Normal, so it inherits this font and size 12
			// unless it overrides them.
			normal.Font.Name = "Arial";
			normal.Font.Size = new Unit(12);

			//Style för detta dokument

			Style pageHeader = document.AddStyle("PageHeader", "Normal");
			pageHeader.Font.Size = new Unit(18);

			// Heading1 and Heading2 are built-in styles, so they are changed in place rather than
			// added.
			Style heading1 = document.Styles["Heading1"];
			heading1.Font.Size = new Unit(22);
			heading1.Font.Bold = true;

			Style heading2 = document.Styles["Heading2"];
			heading2.Font.Size = new Unit(18);
			heading2.ParagraphFormat.SpaceBefore = Unit.FromCentimeter(1.0);

			Style subHeading = document.AddStyle("SubHeading", "Normal");
			subHeading.Font.Size = new Unit(16);
			subHeading.ParagraphFormat.SpaceAfter = Unit.FromCentimeter(0.5);

			Style stageNameHeading = document.AddStyle("StageNameHeading", "Normal");
			stageNameHeading.Font.Size = new Unit(16);

			Style stageNameSubHeading = document.AddStyle("StageNameSubHeading", "Normal");
			stageNameSubHeading.Font.Size = new Unit(11);
			stageNameSubHeading.ParagraphFormat.SpaceAfter = Unit.FromCentimeter(0.5);

			// Left and right variants let one row keep the name left-aligned and the numbers
			// right-aligned, because the style is set on each cell paragraph.
			Style tableHeadingL = document.AddStyle("TableHeadingL", "Normal");
			tableHeadingL.Font.Bold = true;
			tableHeadingL.ParagraphFormat.Alignment = ParagraphAlignment.Left;
			Style tableHeadingR = document.AddStyle("TableHeadingR", "Normal");
			tableHeadingR.Font.Bold = true;
			tableHeadingR.ParagraphFormat.Alignment = ParagraphAlignment.Right;
			Style tableContentL = document.AddStyle("TableContentL", "Normal");
			tableContentL.ParagraphFormat.Alignment = ParagraphAlignment.Left;
			Style tableContentR = document.AddStyle("TableContentR", "Normal");
			tableContentR.ParagraphFormat.Alignment = ParagraphAlignment.Right;
		}

		private void SetBasicHeaders()
		{
			// The primary header repeats on each page of the section, with its text right-aligned.
			HeaderFooter header = section.Headers.Primary;
			Paragraph paragraph = header.AddParagraph("PracMan");
			paragraph.Style = "PageHeader";
			paragraph.Format.Alignment = ParagraphAlignment.Right;
		}

		#endregion "private methods"

		#region "produce methods"

		protected override void AddMainHeader(String text)
		{
			Paragraph paragraph = section.AddParagraph(text);
			paragraph.Style = "Heading1";
		}

		protected override void AddDivisionHeader(String text)
		{
			Paragraph paragraph = section.AddParagraph(text);
			paragraph.Style = "Heading2";
		}

		protected override void AddDivisionSubHeader(String text)
		{
			Paragraph paragraph = section.AddParagraph(text);
			paragraph.Style = "SubHeading";
		}

		protected override void AddStageHeader(string stagenum, string text)
		{
			// Number and name are joined into one paragraph, for example "Stage 1" + " - " + name.
			Paragraph paragraph = section.AddParagraph(stagenum + text);
			paragraph.Style = "StageNameHeading";
		}

		protected override void AddStageSubHeader(string text)
		{
			Paragraph paragraph = section.AddParagraph(text);
			paragraph.Style = "StageNameSubHeading";
		}

		protected override void AddPageBreak()
		{
			// Only this format turns the base's page break into a real one. It comes after each
			// division's match table and after each stage table.
			section.AddPageBreak();
		}

		/// <summary>
		/// Five columns for four headings: the name heading spans the id and name columns through
		/// MergeRight, giving widths 1+2+3+1+7 = 14 cm, inside the 18 cm that 3 cm of margins leave
		/// on a 21 cm wide A4 page.
		/// </summary>
		protected override void AddMatchResultHeader(string position, string percent, string points, string name)
		{
			Table table = section.AddTable();
			table.Borders.Width = 0.75;
			Column column;
			column = table.AddColumn(Unit.FromCentimeter(1.0)); column.Format.Alignment = ParagraphAlignment.Right;
			column = table.AddColumn(Unit.FromCentimeter(2.0)); column.Format.Alignment = ParagraphAlignment.Right;
			column = table.AddColumn(Unit.FromCentimeter(3.0)); column.Format.Alignment = ParagraphAlignment.Right;
			column = table.AddColumn(Unit.FromCentimeter(1.0)); column.Format.Alignment = ParagraphAlignment.Right;
			column = table.AddColumn(Unit.FromCentimeter(7.0)); column.Format.Alignment = ParagraphAlignment.Left;

			Row row = table.AddRow();
			// Light gray shading marks the heading row.
			row.Shading.Color = new Color(200, 200, 200);
			Paragraph cell = row.Cells[0].AddParagraph(position);
			cell.Style = "TableHeadingR";
			cell = row.Cells[1].AddParagraph(percent);
			cell.Style = "TableHeadingR";
			cell = row.Cells[2].AddParagraph(points);
			cell.Style = "TableHeadingR";
			cell = row.Cells[3].AddParagraph(name);
			cell.Style = "TableHeadingL";
			// MergeRight = 1 joins cell 3 with cell 4, so the name heading covers both the id and
			// name columns.
			row.Cells[3].MergeRight = 1;
		}

		protected override void AddMatchResultContent(string position, string percent, string points, string id, string name)
		{
			// LastTable is the table the preceding AddMatchResultHeader created, so this depends
			// on the header call coming first for each table.
			Table table = section.LastTable;
			Row row = table.AddRow();

			Paragraph cell = row.Cells[0].AddParagraph(position);
			cell.Style = "TableContentR";
			cell = row.Cells[1].AddParagraph(percent);
			cell.Style = "TableContentR";
			cell = row.Cells[2].AddParagraph(points);
			cell.Style = "TableContentR";
			// Cells 3 and 4 are the two columns the header merged: the id is right-aligned and the
			// name left-aligned.
			cell = row.Cells[3].AddParagraph(id);
			cell.Style = "TableContentR";
			cell = row.Cells[4].AddParagraph(name);
			cell.Style = "TableContentL";
		}

		protected override void AddStageResultHeader(string position, string points, string time, string hf, string stagePoints, string stagePercent, string name)
		{
			// Eight columns for seven headings, 1+1+1.5+2+2.5+2+1+6 = 17 cm in all, inside the
			// side margins. Only the last column, which holds the name, is left-aligned.
			Table table = section.AddTable();
			table.Borders.Width = 0.75;
			Column column;
			column = table.AddColumn(Unit.FromCentimeter(1.0)); column.Format.Alignment = ParagraphAlignment.Right;
			column = table.AddColumn(Unit.FromCentimeter(1.0)); column.Format.Alignment = ParagraphAlignment.Right;
			column = table.AddColumn(Unit.FromCentimeter(1.5)); column.Format.Alignment = ParagraphAlignment.Right;
			column = table.AddColumn(Unit.FromCentimeter(2.0)); column.Format.Alignment = ParagraphAlignment.Right;
			column = table.AddColumn(Unit.FromCentimeter(2.5)); column.Format.Alignment = ParagraphAlignment.Right;
			column = table.AddColumn(Unit.FromCentimeter(2.0)); column.Format.Alignment = ParagraphAlignment.Right;
			column = table.AddColumn(Unit.FromCentimeter(1.0)); column.Format.Alignment = ParagraphAlignment.Right;
			column = table.AddColumn(Unit.FromCentimeter(6.0)); column.Format.Alignment = ParagraphAlignment.Left;

			Row row = table.AddRow();
			row.Shading.Color = new Color(200, 200, 200);
			Paragraph cell = row.Cells[0].AddParagraph(position);
			cell.Style = "TableHeadingR";
			cell = row.Cells[1].AddParagraph(points);
			cell.Style = "TableHeadingR";
			cell = row.Cells[2].AddParagraph(time);
			cell.Style = "TableHeadingR";
			cell = row.Cells[3].AddParagraph(hf);
			cell.Style = "TableHeadingR";
			cell = row.Cells[4].AddParagraph(stagePoints);
			cell.Style = "TableHeadingR";
			cell = row.Cells[5].AddParagraph(stagePercent);
			cell.Style = "TableHeadingR";
			cell = row.Cells[6].AddParagraph(name);
			cell.Style = "TableHeadingL";
			// Merges the name heading over the id and name columns, as in the match table.
			row.Cells[6].MergeRight = 1;
		}

		protected override void AddStageResultContent(string position, string points, string time, string hf, string stagePoints, string stagePercent, string id, string name)
		{
			// Adds to the table made by the last AddStageResultHeader; the base calls that header
			// before each stage's rows.
			Table table = section.LastTable;
			Row row = table.AddRow();

			Paragraph cell = row.Cells[0].AddParagraph(position);
			cell.Style = "TableContentR";
			cell = row.Cells[1].AddParagraph(points);
			cell.Style = "TableContentR";
			cell = row.Cells[2].AddParagraph(time);
			cell.Style = "TableContentR";
			cell = row.Cells[3].AddParagraph(hf);
			cell.Style = "TableContentR";
			cell = row.Cells[4].AddParagraph(stagePoints);
			cell.Style = "TableContentR";
			cell = row.Cells[5].AddParagraph(stagePercent);
			cell.Style = "TableContentR";
			cell = row.Cells[6].AddParagraph(id);
			cell.Style = "TableContentR";
			cell = row.Cells[7].AddParagraph(name);
			cell.Style = "TableContentL";
		}

		#endregion "produce methods"
	}
}
