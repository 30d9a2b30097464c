/*
 * Renders the match and stage reports as one XHTML page built up in a StringBuilder. Save(Stream)
 * rebuilds the page through ProduceReport, which writes the head with an embedded style sheet and
 * then runs the base walks. The Add* and Start/End overrides append headings, tables and rows to
 * that same builder in call order. Every text value is HTML-encoded before it is appended, so
 * markup characters in names show as text. Page breaks and division hooks are not overridden, so
 * divisions simply follow one another on the page.
 */
using System;
using System.Linq;
using System.Net;
using System.Text;
using SharedLibrary.Utils;
using SharedLibrary.BusinessObjects;
using SharedLibrary.BusinessObjects.Results;

namespace SharedLibrary.Reports
{
	public class HTMLBasicRaportProducer : BasicRaportProducerBase
	{
		#region "members"

		/// <summary>
		/// Filled by the overrides during ProduceReport and written out whole by Save(Stream).
		/// </summary>
		private StringBuilder htmlContent;

		#endregion "members"

		public HTMLBasicRaportProducer(Match match, MatchResults results)
			: base(match, results)
		{
			htmlContent = new StringBuilder();
		}

		public override void Save(String path)
		{
			ProduceReport();

			// FileMode.Create truncates an existing file, and FileShare.Read lets others read it
			// while it is open. The stream is closed when Save(Stream) closes its writer.
			Save(new System.IO.FileStream(path, System.IO.FileMode.Create, System.IO.FileAccess.ReadWrite, System.IO.FileShare.Read));
		}

		/// <summary>
		/// Closing the writer also closes the passed stream. Write errors reach the caller.
		/// </summary>
		public override void Save(System.IO.Stream stream)
		{
			ProduceReport();

			System.IO.StreamWriter sr = null;
			try
			{
				// With no encoding argument, StreamWriter writes UTF-8, which matches the charset
				// declared in the meta tag.
				sr = new System.IO.StreamWriter(stream);
				sr.Write(htmlContent.ToString());
				sr.Flush();
			}
			finally
			{
				if (sr != null)
				{
					sr.Close();
				}
			}
		}

		private void ProduceReport()
		{
			// Clearing first keeps a repeated save from appending a second copy of the page.
			htmlContent.Clear();
			htmlContent.AppendLine("<!DOCTYPE html PUBLIC \"-//W3C//DTD XHTML 1.0 Transitional//EN\" \"http://www.w3.org/TR/xhtml1/DTD/xhtml1-transitional.dtd\">");
			htmlContent.AppendLine("<html xmlns=\"http://www.w3.org/1999/xhtml\"><head>");
			htmlContent.AppendLine("<meta http-equiv=\"Content-Type\" content=\"text/html; charset=UTF-8\" />");

			htmlContent.AppendLine("<style type=\"text/css\">");
			htmlContent.AppendLine("body { font-family: sans-serif; color: black; background-color: white; margin-bottom: 4em; }");
			htmlContent.AppendLine("table { border-collapse: collapse; }");
			htmlContent.AppendLine("td, th { border: 1px solid black; padding: 0.1em 0.6em 0.1em 0.6em; }");
			// Cells default to right alignment for the numeric columns, and the name cell opts out
			// with the left class.
			htmlContent.AppendLine("td { text-align: right; }");
			htmlContent.AppendLine(".left { text-align: left; }");
			htmlContent.AppendLine("th { background: #ddd; }");
			htmlContent.AppendLine("h3 { margin-top: 1.5em; font-weight: normal; }");
			// Used on stage headings to drop the space below them so the sub-line sits right
			// underneath.
			htmlContent.AppendLine(".nobmargin { margin-bottom: 0em; }");
			htmlContent.AppendLine("div.sub { margin-bottom: 1em; font-size: 0.9em; }");
			htmlContent.AppendLine("h2 { margin-bottom: 0.5em; }");
			// Pulls the produced-at line up against the division heading it follows.
			htmlContent.AppendLine("h2+h3 { margin-top: 0em; }");
			htmlContent.AppendLine("</style>");

			htmlContent.AppendLine("<title>Match results: " + WebUtility.HtmlEncode(match.name) + " - PracMan</title>");
			htmlContent.AppendLine("</head><body>");

			// The walks must run after the head is written and before the closing tags, because
			// every override appends at the end of the builder.
			ProduceMatchResults();
			ProduceStageResults();
			ProduceStageVerificationResults();

			htmlContent.AppendLine("</body></html>");
		}

		protected override void AddMainHeader(String text)
		{
			htmlContent.AppendLine("<h1>" + WebUtility.HtmlEncode(text) + "</h1>");
		}

		protected override void AddDivisionHeader(String text)
		{
			htmlContent.AppendLine("<h2>" + WebUtility.HtmlEncode(text) + "</h2>");
		}

		protected override void AddDivisionSubHeader(String text)
		{
			htmlContent.AppendLine("<h3>" + WebUtility.HtmlEncode(text) + "</h3>");
		}

		protected override void AddStageHeader(string stagenum, string text)
		{
			// The stage number is bold and the name text follows it directly, for example
			// "<strong>Stage 1</strong> - " plus the encoded stage name.
			htmlContent.AppendLine("<h3 class=\"nobmargin\"><strong>" + WebUtility.HtmlEncode(stagenum) + "</strong>" + WebUtility.HtmlEncode(text) + "</h3>");
		}

		protected override void AddStageSubHeader(string text)
		{
			htmlContent.AppendLine("<div class=\"sub\">" + WebUtility.HtmlEncode(text) + "</div>");
		}

		/// <summary>
		/// The division name is not used; each division gets a bare table.
		/// </summary>
		protected override void StartMatchResult(String division)
		{
			htmlContent.AppendLine("<table>");
		}

		protected override void EndMatchResult()
		{
			htmlContent.AppendLine("</table>");
		}

		protected override void AddMatchResultHeader(String position, String percent, String points, String name)
		{
			htmlContent.Append("<tr><th>").Append(WebUtility.HtmlEncode(position));
			htmlContent.Append("</th><th>").Append(WebUtility.HtmlEncode(percent));
			htmlContent.Append("</th><th>").Append(WebUtility.HtmlEncode(points));
			// The name heading spans two columns because content rows have an extra id cell before
			// the name, giving four header cells over five row cells.
			htmlContent.Append("</th><th colspan=\"2\">").Append(WebUtility.HtmlEncode(name)).AppendLine("</th></tr>");
		}

		protected override void AddMatchResultContent(String position, String percent, String points, String id, String name)
		{
			htmlContent.Append("<tr><td>").Append(WebUtility.HtmlEncode(position));
			htmlContent.Append("</td><td>").Append(WebUtility.HtmlEncode(percent));
			htmlContent.Append("</td><td>").Append(WebUtility.HtmlEncode(points));
			htmlContent.Append("</td><td>").Append(WebUtility.HtmlEncode(id));
			htmlContent.Append("</td><td class=\"left\">").Append(WebUtility.HtmlEncode(name)).AppendLine("</td></tr>");
		}

		protected override void StartStageResult()
		{
			htmlContent.AppendLine("<table>");
		}

		protected override void EndStageResult()
		{
			htmlContent.AppendLine("</table>");
		}

		protected override void AddStageResultHeader(String position, String points, String time, String hf, String stagePoints, String stagePercent, String name)
		{
			htmlContent.Append("<tr><th>").Append(WebUtility.HtmlEncode(position));
			htmlContent.Append("</th><th>").Append(WebUtility.HtmlEncode(points));
			htmlContent.Append("</th><th>").Append(WebUtility.HtmlEncode(time));
			htmlContent.Append("</th><th>").Append(WebUtility.HtmlEncode(hf));
			htmlContent.Append("</th><th>").Append(WebUtility.HtmlEncode(stagePoints));
			htmlContent.Append("</th><th>").Append(WebUtility.HtmlEncode(stagePercent));
			// Seven header cells over eight row cells: the colspan covers both the id and name
			// cells.
			htmlContent.Append("</th><th colspan=\"2\">").Append(WebUtility.HtmlEncode(name)).AppendLine("</th></tr>");
		}

		protected override void AddStageResultContent(String position, String points, String time, String hf, String stagePoints, String stagePercent, String id, String name)
		{
			htmlContent.Append("<tr><td>").Append(WebUtility.HtmlEncode(position));
			htmlContent.Append("</td><td>").Append(WebUtility.HtmlEncode(points));
			htmlContent.Append("</td><td>").Append(WebUtility.HtmlEncode(time));
			htmlContent.Append("</td><td>").Append(WebUtility.HtmlEncode(hf));
			htmlContent.Append("</td><td>").Append(WebUtility.HtmlEncode(stagePoints));
			htmlContent.Append("</td><td>").Append(WebUtility.HtmlEncode(stagePercent));
			htmlContent.Append("</td><td>").Append(WebUtility.HtmlEncode(id));
			htmlContent.Append("</td><td class=\"left\">").Append(WebUtility.HtmlEncode(name)).AppendLine("</td></tr>");
		}
	}
}
