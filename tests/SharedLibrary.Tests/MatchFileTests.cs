/*
 * Builds a fixed match with three competitors and two stages, writes it as gzip-compressed XML and
 * reads it back, checking names, divisions, stage types, scores and times. Other tests decompress
 * the saved XML to text, edit one element by string replacement and load the result to check
 * defaults and failures. Person.LoadPersons is run on CSV lines and on XML, including input it
 * must skip or reject.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Text;
using System.Xml;
using SharedLibrary.BusinessObjects;
using Xunit;

namespace SharedLibrary.Tests
{
    /// <summary>
    /// Save and load a match (.zxml) as saveMatch_Click and LoadMatch do, and the competitor
    /// imports from CSV and XML.
    /// </summary>
    public class MatchFileTests
    {
        /// <summary>
        /// The other test classes share this match. The persons are the same objects used in the
        /// stage results, so changing one changes the results too. Anna and Carl are minor and Bob
        /// is major, and only the first stage has a result for Carl.
        /// </summary>
        internal static Match SampleMatch()
        {
            Person anna = new Person(1, "Anna", Person.divisionNames[3], false);
            Person bob = new Person(2, "Bob", Person.divisionNames[3], true);
            Person carl = new Person(3, "Carl", Person.divisionNames[0], false);
            Stage comstock = new Stage(1, "Speed", 4, 20, Stage.stageTypes[0], new List<Result> {
                new Result(anna, new Score("4A"), 4.0),
                new Result(bob, new Score("2A2C"), 2.0),
                new Result(carl, new Score("3AC"), 3.5)
            });
            Stage fixedTime = new Stage(2, "Accuracy", 4, 20, Stage.stageTypes[1], new List<Result> {
                new Result(anna, new Score("2A2C"), 10.0),
                new Result(bob, new Score("4A"), 12.25)
            });
            return new Match("Spring Cup", new DateTime(2011, 5, 7), new List<Person> { anna, bob, carl }, new List<Stage> { comstock, fixedTime });
        }

        private static byte[] SaveCompressed(Match match)
        {
            MemoryStream file = new MemoryStream();
            XmlWriterSettings settings = new XmlWriterSettings();
            settings.Indent = true;
            settings.OmitXmlDeclaration = true;
            settings.CloseOutput = false;
            // Closing the GZipStream writes its remaining compressed data. With leaveOpen false it
            // also closes the MemoryStream, whose ToArray still works after closing.
            Stream stream = new GZipStream(file, CompressionMode.Compress, false);
            XmlWriter writer = XmlWriter.Create(stream, settings);
            match.Save(writer);
            // Flushing first moves the writer's buffered XML into the gzip stream before that
            // stream is closed; the writer itself is never closed.
            writer.Flush();
            stream.Close();
            return file.ToArray();
        }

        private static Match Load(Stream stream)
        {
            XmlReaderSettings settings = new XmlReaderSettings();
            // IgnoreWhitespace lets the indented output of SaveCompressed load, and CloseInput
            // false leaves the caller's stream open.
            settings.CloseInput = false;
            settings.IgnoreComments = true;
            settings.IgnoreWhitespace = true;
            return Match.Load(XmlReader.Create(stream, settings));
        }

        private static Match LoadCompressed(byte[] data)
        {
            return Load(new GZipStream(new MemoryStream(data), CompressionMode.Decompress, false));
        }

        private static string SampleXml()
        {
            // Returns the uncompressed XML text, so a test can change one element by string
            // replacement before loading it with LoadXml.
            using (StreamReader reader = new StreamReader(new GZipStream(new MemoryStream(SaveCompressed(SampleMatch())), CompressionMode.Decompress)))
            {
                return reader.ReadToEnd();
            }
        }

        private static Match LoadXml(string xml)
        {
            return Load(new MemoryStream(Encoding.UTF8.GetBytes(xml)));
        }

        [Fact]
        public void SavedMatchLoadsBack()
        {
            // Bob is checked at index 1 to see that list order survives. The second result of
            // stage 2 is checked to see that the person link and the score string come back.
            Match loaded = LoadCompressed(SaveCompressed(SampleMatch()));

            Assert.Equal("Spring Cup", loaded.name);
            Assert.Equal(new DateTime(2011, 5, 7), loaded.date);
            Assert.Equal(3, loaded.persons.Count);
            Assert.Equal("Bob", loaded.persons[1].name);
            Assert.Equal(Person.divisionNames[3], loaded.persons[1].division);
            Assert.True(loaded.persons[1].major);
            Assert.Equal(new[] { Stage.stageTypes[0], Stage.stageTypes[1] }, new[] { loaded.stages[0].type, loaded.stages[1].type });
            Assert.Equal(20, loaded.stages[1].maxPoints);
            Result result = loaded.stages[1].results[1];
            Assert.Equal(2, result.person.id);
            Assert.Equal("4A", result.score.scoreString);
            Assert.Equal(4, result.score.a);
            Assert.Equal(12.25, result.time);
        }

        [Fact]
        public void EmptyListsLoadBack()
        {
            // Persons and results are both empty and must load as empty lists; a match with no
            // stages must load with an empty stage list.
            List<Stage> stages = new List<Stage> { new Stage(1, "Speed", 4, 20, Stage.stageTypes[0], new List<Result>()), new Stage(2, "Accuracy", 4, 20, Stage.stageTypes[1], new List<Result>()) };
            Match loaded = LoadCompressed(SaveCompressed(new Match("Spring Cup", new DateTime(2011, 5, 7), new List<Person>(), stages)));

            Assert.Empty(loaded.persons);
            Assert.Equal(new[] { "Speed", "Accuracy" }, loaded.stages.ConvertAll(s => s.name));
            Assert.Empty(loaded.stages[0].results);
            Assert.Empty(LoadCompressed(SaveCompressed(new Match("Spring Cup", new DateTime(2011, 5, 7), new List<Person>(), new List<Stage>()))).stages);
        }

        [Fact]
        public void StageWithoutScoringMethodLoadsAsFirstType()
        {
            // Only the second stage has the second type, so this drops that stage's ScoringMethod
            // element alone.
            string xml = SampleXml().Replace("<ScoringMethod>" + Stage.stageTypes[1] + "</ScoringMethod>", "");
            Assert.Equal(Stage.stageTypes[0], LoadXml(xml).stages[1].type);
        }

        [Fact]
        public void UnknownDivisionAbortsLoad()
        {
            // Only Carl has divisionNames[0], so only his Division element becomes unknown. The
            // load must then throw with the bad name in its message.
            string xml = SampleXml().Replace("<Division>" + Person.divisionNames[0] + "</Division>", "<Division>Crossbow</Division>");
            Exception e = Assert.ThrowsAny<Exception>(() => LoadXml(xml));
            Assert.Contains("Crossbow", e.Message);
        }

        [Fact]
        public void TimeWrittenWithCommaLoads()
        {
            // The count of 1 replaces only the first Time element, which is expected to belong to
            // Anna's first-stage result, and "9,75" must load as 9.75.
            string xml = new System.Text.RegularExpressions.Regex("<Time>[^<]*</Time>").Replace(SampleXml(), "<Time>9,75</Time>", 1);
            Assert.Equal(9.75, LoadXml(xml).stages[0].results[0].time);
        }

        [Fact]
        public void CompetitorsImportFromCsv()
        {
            // Expected rules: spaces around fields are trimmed, and PO and PS map to
            // divisionNames[0] and divisionNames[1]. "1" sets major but "true" does not. Lines
            // with fewer or more than three fields are skipped, and an unknown division is kept as
            // typed.
            string csv = "Anna;Production;0\nBob ; PO ; 1\nno fields here\nCarl;PS;true\n\nDan;Crossbow;1\nEve;SSM;1;extra\n";
            List<Person> persons = Person.LoadPersons(new StringReader(csv));

            Assert.Equal(new[] { "Anna", "Bob", "Carl", "Dan" }, persons.ConvertAll(p => p.name));
            Assert.Equal(new[] { Person.divisionNames[3], Person.divisionNames[0], Person.divisionNames[1], "Crossbow" }, persons.ConvertAll(p => p.division));
            Assert.Equal(new[] { false, true, false, true }, persons.ConvertAll(p => p.major));
        }

        [Fact]
        public void CompetitorsImportFromXml()
        {
            string xml = "<Persons><Person><Name>Anna</Name><Division>PP</Division><Major>1</Major></Person>"
                + "<Person><Name>Bob</Name><Division>" + Person.divisionNames[9] + "</Division><Major>false</Major></Person></Persons>";
            List<Person> persons = Person.LoadPersons(XmlReader.Create(new StringReader(xml)));

            Assert.Equal(2, persons.Count);
            Assert.Equal("Anna", persons[0].name);
            Assert.Equal(Person.divisionNames[3], persons[0].division);
            Assert.True(persons[0].major);
            Assert.Equal(Person.divisionNames[9], persons[1].division);
            Assert.False(persons[1].major);

            // A root other than Persons gives null, while an empty Persons element gives an empty
            // list.
            Assert.Null(Person.LoadPersons(XmlReader.Create(new StringReader("<Match><Person /></Match>"))));
            Assert.Empty(Person.LoadPersons(XmlReader.Create(new StringReader("<Persons />"))));

            // Persons as Person.Save writes them, Id included; the ids are not taken.
            StringBuilder saved = new StringBuilder();
            // Disposing the writer flushes it into the StringBuilder before the text is read back.
            using (XmlWriter writer = XmlWriter.Create(saved))
            {
                writer.WriteStartElement("Persons");
                SampleMatch().persons.ForEach(p => p.Save(writer));
                writer.WriteEndElement();
            }
            persons = Person.LoadPersons(XmlReader.Create(new StringReader(saved.ToString())));
            Assert.Equal(new[] { "Anna", "Bob", "Carl" }, persons.ConvertAll(p => p.name));
            Assert.Equal(new[] { 0, 0, 0 }, persons.ConvertAll(p => p.id));
        }
    }
}
