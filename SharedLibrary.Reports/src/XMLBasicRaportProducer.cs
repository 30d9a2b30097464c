/*
 * Writes the reports as indented XML under a MatchReport root, with no XML declaration.
 * Save(Stream) creates the shared XmlWriter and runs the base walks, and the overrides open and
 * close elements in call order. Match results become MatchResults/Division/Person and stage
 * results become StageResults/Division/Stage/Person, each with a Description child holding the
 * main heading. Headings are not written when they arrive; they are kept in two fields until
 * StartStageResult emits them as the stage's Description and Description2. Table headings are
 * dropped, since each value carries its own attribute name.
 */
using System;
using SharedLibrary.Utils;
using System.Xml;
using System.IO;
using SharedLibrary.BusinessObjects;
using SharedLibrary.BusinessObjects.Results;

namespace SharedLibrary.Reports
{
	public class XMLBasicRaportProducer : BasicRaportProducerBase
	{
		#region "members"

		/// <summary>
		/// Created by Save and used by every override, so no override may run outside a save.
		/// </summary>
		private XmlWriter output;

		/// <summary>
		/// Hold the last heading texts seen. Stage headers overwrite the division ones before
		/// StartStageResult reads them, and in the match walk the values are stored but never
		/// written.
		/// </summary>
		private String header;
		private String subHeader;
		#endregion "members"
		#region "constructor"
		public XMLBasicRaportProducer(Match match, MatchResults results):base(match, results)
		{}
		#endregion "constructor"

		#region "save methods"

		/// <summary>
		/// Errors opening or writing the file reach the caller.
		/// </summary>
		public override void Save(String path)
		{
			Save(new System.IO.FileStream(path, FileMode.Create, FileAccess.ReadWrite, FileShare.Read));
		}

		public override void Save(Stream stream)
		{
			try
			{				
				XmlWriterSettings settings = new XmlWriterSettings();				
				settings.Indent = true;
				settings.OmitXmlDeclaration = true;
				settings.NewLineOnAttributes = false;
				// CloseOutput false leaves closing the stream to the finally block below rather
				// than to the writer.
				settings.CloseOutput = false;

				output = XmlWriter.Create(stream, settings);
				output.WriteStartElement("MatchReport");

				ProduceMatchResults();
				ProduceStageResults();
				ProduceStageVerificationResults();

				output.WriteEndElement();
				// Flush pushes buffered output to the stream before the finally block closes it.
				output.Flush();
			}
			finally
			{
				if (stream != null)
				{
					// The stream is closed even when the caller passed it in and even when writing
					// failed.
					stream.Close();
				}
			}
		}

		#endregion "save methods"

		#region "protected methods"
		
		protected override void MatchDocumentStart()
		{
			output.WriteStartElement("MatchResults");
		}

		protected override void MatchDocumentEnd()
		{
			output.WriteEndElement();
		}

		protected override void StageDocumentStart()
		{
			output.WriteStartElement("StageResults");
		}

		protected override void StageDocumentEnd()
		{
			output.WriteEndElement();
		}

		protected override void VerificationDocumentStart()
		{
		}

		protected override void VerificationDocumentEnd()
		{
		}

		protected override void AddMainHeader(String text)
		{
			// Called once per walk right after the document start hook, so Description becomes the
			// first child of MatchResults or StageResults.
			output.WriteElementString("Description", text);
		}

		protected override void AddDivisionHeader(String text)
		{
			header = text;
		}

		protected override void AddDivisionSubHeader(String text)
		{
			subHeader = text;
		}

		protected override void AddStageHeader(string stagenum, string text)
		{
			header = stagenum + text;
		}

		protected override void AddStageSubHeader(string text)
		{
			subHeader = text;
		}

		protected override void StartMatchResult(String division)
		{
			output.WriteStartElement("Division");
			// The division name becomes the type attribute, for example <Division type="name">.
			output.WriteAttributeString("type", division);
		}

		protected override void EndMatchResult()
		{
			output.WriteEndElement();
		}

		protected override void AddMatchResultHeader(String position, String percent, String points, String name)
		{
		}

		protected override void AddMatchResultContent(String position, String percent, String points, String id, String name)
		{
			output.WriteStartElement("Person");
			output.WriteAttributeString("position", position);
			output.WriteAttributeString("percent", percent);
			output.WriteAttributeString("points", points);
			output.WriteAttributeString("id", id);
			output.WriteAttributeString("name", name);
			output.WriteEndElement();
		}

		protected override void StartDivisionStageResult(String division)
		{
			output.WriteStartElement("Division");
			output.WriteAttributeString("type", division);
		}

		protected override void EndDivisionStageResult()
		{
			output.WriteEndElement();
		}

		protected override void StartStageResult()
		{
			output.WriteStartElement("Stage");

			// These are written here because the base calls the stage header hooks just before
			// StartStageResult.
			output.WriteElementString("Description", header);
			output.WriteElementString("Description2", subHeader);
		}

		protected override void EndStageResult()
		{
			output.WriteEndElement();
		}

		protected override void AddStageResultHeader(String position, String points, String time, String hf, String stagePoints, String stagePercent, String name)
		{
		}

		protected override void AddStageResultContent(String position, String points, String time, String hf, String stagePoints, String stagePercent, String id, String name)
		{
			output.WriteStartElement("Person");
			output.WriteAttributeString("position", position);
			output.WriteAttributeString("points", points);
			output.WriteAttributeString("time", time);
			output.WriteAttributeString("hf", hf);
			output.WriteAttributeString("stagePoints", stagePoints);
			output.WriteAttributeString("stagePercent", stagePercent);
			output.WriteAttributeString("id", id);
			output.WriteAttributeString("name", name);
			output.WriteEndElement();
		}

		#endregion "protected methods"
	}
}
