/*
 * Sends an HTML results report of the sample match through EmailHelper to a netDumbster SMTP
 * server started on this machine. It then checks the received message: its subject, both
 * recipients in order, the body text, and the attachment's file name and content. A second test
 * checks that SetSender rejects a malformed address.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Mail;
using netDumbster.smtp;
using SharedLibrary.BusinessObjects;
using SharedInterfaces.Utils;
using SharedLibrary.BusinessObjects.Results;
using SharedLibrary.Reports;
using Xunit;

namespace SharedLibrary.Tests
{
    /// <summary>
    /// EmailWindow's tasks: PrepareEmail sets server and sender, the Create tasks attach a report,
    /// SendEmail sends through EmailHelper; here to a fake SMTP server on this machine.
    /// </summary>
    public class EmailTests
    {
        [Fact]
        public void ResultsAreSentWithAttachment()
        {
            // Start picks the port, and the using blocks stop the server and dispose the helper
            // even when an assertion fails.
            using (SimpleSmtpServer server = SimpleSmtpServer.Start())
            using (EmailHelper helper = new EmailHelper())
            {
                helper.SetServer("localhost", server.Configuration.Port, false);
                helper.SetSender("office@match.example", "Match office");
                Match match = MatchFileTests.SampleMatch();
                MemoryStream report = new MemoryStream();
                new HTMLBasicRaportProducer(match, new MatchResults(match)).Save(report);
                // The report is copied into a new stream because Save leaves the first stream
                // positioned at its end, while the fresh stream starts at position 0.
                Attachment attachment = new Attachment(new MemoryStream(report.ToArray()), "2011-05-07_SpringCup.html", "text/html");

                helper.SendEmail(new[] { "anna@match.example", "bob@match.example" }, "Results", "Results attached.", new[] { attachment });

                Assert.Equal(1, server.ReceivedEmailCount);
                SmtpMessage message = server.ReceivedEmail[0];
                Assert.Equal("Results", message.Subject);
                Assert.Equal(new[] { "anna@match.example", "bob@match.example" }, message.ToAddresses.Select(a => a.ToString()));
                Assert.Contains(message.MessageParts, part => part.BodyData.Contains("Results attached."));
                // The match name is expected inside the attachment part, so the report must reach
                // the server intact.
                Assert.Contains(message.MessageParts, part => part.HeaderData.Contains("2011-05-07_SpringCup.html") && part.BodyData.Contains("Spring Cup"));
            }
        }

        [Fact]
        public void InvalidSenderThrowsFormatException()
        {
            using (EmailHelper helper = new EmailHelper())
            {
                Assert.Throws<FormatException>(() => helper.SetSender("not an address", ""));
            }
        }
    }
}
