/*
 * Builds MatchResults from the sample match and checks per-division stage rankings, hit factors,
 * percentages and totals, then saves the HTML, XML and PDF reports from them. Results are indexed
 * by the division's position in Person.divisionNames, so index 3 holds Production and index 0
 * holds Open. Each report is saved to a MemoryStream and parsed back. Saving to a missing folder
 * or a read-only stream must throw.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using PdfSharpCore.Pdf;
using PdfSharpCore.Pdf.IO;
using SharedLibrary.BusinessObjects;
using SharedLibrary.BusinessObjects.Results;
using SharedLibrary.Reports;
using SharedLibrary.Utils;
using Xunit;

namespace SharedLibrary.Tests
{
    /// <summary>
    /// Match results as the export and email handlers build them, and the three reports saved from
    /// one MatchResults.
    /// </summary>
    public class MatchResultsTests
    {
        /// <summary>
        /// xUnit creates a new instance for each test, so the tests that change a name or a
        /// division work on their own match.
        /// </summary>
        private readonly Match match = MatchFileTests.SampleMatch();

        private static byte[] Save(BasicRaportProducerBase producer)
        {
            MemoryStream stream = new MemoryStream();
            producer.Save(stream);
            return stream.ToArray();
        }

        [Fact]
        public void StagesAndTotalsPerDivision()
        {
            MatchResults results = new MatchResults(match);

            // Comstock: Bob 18 points in 2 s (hf 9) wins Production, Anna 20 points in 4 s (hf 5).
            ResultStage speed = results.stageResults[3][0];
            Assert.Equal(new[] { "Bob", "Anna" }, speed.results.Select(r => r.person.name));
            Assert.Equal(9.0, speed.results[0].hf);
            Assert.Equal(20.0, speed.results[0].stagePoints);
            // Percent is the hit factor over the stage's best, 5 / 9, and stagePoints is that
            // share of the 20 maximum, about 11.11.
            Assert.Equal(5.0 / 9.0, speed.results[1].percent, 10);
            Assert.Equal(20.0 * 5.0 / 9.0, speed.results[1].stagePoints, 10);

            // Fixed time: raw points, ranked by points whatever the time.
            ResultStage accuracy = results.stageResults[3][1];
            Assert.Equal(new[] { "Bob", "Anna" }, accuracy.results.Select(r => r.person.name));
            Assert.Equal(new[] { 20.0, 16.0 }, accuracy.results.Select(r => r.stagePoints));
            // Anna's 16 points against Bob's 20 gives 0.8.
            Assert.Equal(0.8, accuracy.results[1].percent, 10);

            // Open is ranked apart: Carl alone wins the Comstock stage.
            Assert.Equal("Carl", results.stageResults[0][0].results.Single().person.name);
            // Carl has no fixed-time result, so Open's second stage is empty.
            Assert.Empty(results.stageResults[0][1].results);
            Assert.Equal(20.0, results.matchResults[0].Single().points);

            Assert.Equal(new[] { "Bob", "Anna" }, results.matchResults[3].Select(r => r.person.name));
            Assert.Equal(40.0, results.matchResults[3][0].points);
            Assert.Equal(1.0, results.matchResults[3][0].percent);
            // Bob leads with 20 + 20 = 40 and a percent of 1.0. Anna has about 11.11 + 16 = 27.11,
            // about 0.678 of 40.
            Assert.Equal((20.0 * 5.0 / 9.0 + 16.0) / 40.0, results.matchResults[3][1].percent, 10);
        }

        [Fact]
        public void PersonInUnknownDivisionThrows()
        {
            // This person object is shared with match.persons, so the result now points to a
            // division name that is not among the known divisions.
            match.stages[0].results[0].person.division = "Crossbow";
            Assert.ThrowsAny<Exception>(() => new MatchResults(match));
        }

        [Fact]
        public void HtmlReportListsDivisionsAndEncodesNames()
        {
            match.persons[0].name = "Anna <A&B>";
            string html = Encoding.UTF8.GetString(Save(new HTMLBasicRaportProducer(match, new MatchResults(match))));

            // Headings appear only for divisions that have competitors, so no revolver division is
            // listed.
            Assert.Contains("<h2>PISTOL: PRODUCTION - Match results</h2>", html);
            Assert.Contains("<h2>PISTOL: OPEN - Match results</h2>", html);
            Assert.DoesNotContain("REVOLVER", html);
            Assert.Contains("Anna &lt;A&amp;B&gt;", html);
            Assert.DoesNotContain("<A&B>", html);
            // Major competitors are shown with "(M)" after their name.
            Assert.Contains("Bob (M)", html);
            Assert.Contains("Carl", html);
        }

        [Fact]
        public void XmlReportHoldsPositionsAndPoints()
        {
            XDocument report = XDocument.Load(new MemoryStream(Save(new XMLBasicRaportProducer(match, new MatchResults(match)))));

            // The report has a MatchResults section and a StageResults section, and in each one
            // the Division elements are told apart by their type attribute.
            XElement production = report.Root.Element("MatchResults").Elements("Division").Single(d => (string)d.Attribute("type") == Person.divisionNames[3]);
            Assert.Equal(new[] { "1", "2" }, production.Elements("Person").Select(p => (string)p.Attribute("position")));
            Assert.Equal(new[] { "Bob (M)", "Anna" }, production.Elements("Person").Select(p => (string)p.Attribute("name")));
            Assert.Equal(FormatUtil.FormatPoints(40), (string)production.Element("Person").Attribute("points"));

            XElement stages = report.Root.Element("StageResults").Elements("Division").Single(d => (string)d.Attribute("type") == Person.divisionNames[3]);
            XElement accuracy = stages.Elements("Stage").ElementAt(1);
            Assert.Equal("Stage 2 - Accuracy", (string)accuracy.Element("Description"));
            // Stage points are written here without decimals, and the time is written as
            // FormatUtil formats it.
            Assert.Equal(new[] { "20", "16" }, accuracy.Elements("Person").Select(p => (string)p.Attribute("points")));
            Assert.Equal(FormatUtil.FormatTime(12.25), (string)accuracy.Element("Person").Attribute("time"));
        }

        [Theory]
        [InlineData("pdf")]
        [InlineData("html")]
        [InlineData("xml")]
        public void FailedReportSaveThrows(string format)
        {
            MatchResults results = new MatchResults(match);
            BasicRaportProducerBase producer = format == "pdf" ? new PDFBasicRaportProducer(match, results)
                : format == "html" ? (BasicRaportProducerBase)new HTMLBasicRaportProducer(match, results) : new XMLBasicRaportProducer(match, results);

            // The folder named by a random GUID does not exist, so the file cannot be created, and
            // a missing directory raises an IOException subclass.
            Assert.ThrowsAny<IOException>(() => producer.Save(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString(), "report." + format)));
            // A MemoryStream over an empty array with writable set to false rejects any write.
            Assert.ThrowsAny<Exception>(() => producer.Save(new MemoryStream(new byte[0], false)));
        }

        [Fact]
        public void PdfReportIsARealPdf()
        {
            byte[] pdf = Save(new PDFBasicRaportProducer(match, new MatchResults(match)));

            // PdfSharpCore opening the bytes and finding at least one page shows the output parses
            // as a PDF.
            PdfDocument document = PdfReader.Open(new MemoryStream(pdf), PdfDocumentOpenMode.ReadOnly);
            Assert.True(document.PageCount > 0);
        }
    }
}
