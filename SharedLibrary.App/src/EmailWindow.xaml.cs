/*
 * Lets the user email the current match and its result reports. On load it copies the saved email
 * settings into the form and disables each attachment option whose source is absent. Pressing Send
 * copies every field into the preFetched fields. It then builds an ordered list of tasks, which
 * always starts with preparing the client and ends with sending, with the chosen attachments in
 * between. These tasks run on ProgressWindow's worker thread, which cannot read WPF controls,
 * which is why the fields are copied first. If any task throws, the progress window runs
 * EmailFailed to release the helper.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;

using SharedLibrary.BusinessObjects;
using SharedLibrary.Reports;

using SharedInterfaces.Utils;

using System.Net.Mail;

using System.IO;
using System.IO.Compression;
using System.Xml;

namespace SharedLibrary {
    /// <summary>
    /// Interaction logic for EmailWindow.xaml
    /// </summary>
    public partial class EmailWindow : Window, IToolTipEnabledWindow {
        /// <summary>
        /// Created by PrepareEmail; SendEmail and EmailFailed dispose it and set it back to null.
        /// </summary>
        EmailHelper helper;
        /// <summary>
        /// Filled by the Create* tasks, which need PrepareEmail to have created the list first.
        /// </summary>
        List<Attachment> attachments;

        /// <summary>
        /// Snapshot of the form taken on the UI thread so that the worker-thread tasks never touch
        /// the controls.
        /// </summary>
        String preFetchedHost;
        String preFetchedPort;
        Boolean preFetchedUseTLS;
        String preFetchedFrom;
        String preFetchedFromName;
        String preFetchedUsername;
        String preFetchedPassword;
        String preFetchedTitle;
        String preFetchedBody;
        String preFetchedRecipients;

        public Window1 parent {
            get;
            set;
        }

        public AppSettings settings {
            get;
            set;
        }

        public Match match {
            get;
            set;
        }

        /// <summary>
        /// Index 0 produces the PDF, 1 the HTML and 2 the XML result; a null entry disables that
        /// option. The array needs at least three entries.
        /// </summary>
        public BasicRaportProducerBase[] producers {
            get;
            set;
        }

        /// <summary>
        /// parentWindow must not be null, because its settings are read immediately.
        /// </summary>
        public EmailWindow(Window1 parentWindow, Match match, BasicRaportProducerBase[] producers) {
            this.parent = parentWindow;
            this.settings = parent.settings;
            this.match = match;
            this.producers = producers;

            Loaded += new RoutedEventHandler(EmailWindow_Loaded);

            InitializeComponent();
        }

        private void EmailWindow_Loaded(object sender, RoutedEventArgs e) {
            host.Text = settings.emailHost;
            port.Text = settings.emailPort.ToString();
            useTLS.IsChecked = settings.emailUseTLS;
            username.Text = settings.emailUsername;
            password.Password = settings.emailPassword;
            from.Text = settings.emailSenderAddress;
            fromName.Text = settings.emailSenderName;
            recipients.Text = settings.emailRecipients;
            title.Text = settings.emailSubject;
            body.Text = settings.emailBody;
            sendMatch.IsChecked = settings.emailAttachMatch;
            sendPDFResults.IsChecked = settings.emailAttachPDFResult;
            sendHTMLResults.IsChecked = settings.emailAttachHTMLResult;
            sendXMLResults.IsChecked = settings.emailAttachXMLResult;

            // With no match, the option is unchecked as well as disabled, so a saved true value
            // cannot request the match.
            if (match == null) {
                sendMatch.IsEnabled = false;
                sendMatch.IsChecked = false;
            }

            if (producers[0] == null) {
                sendPDFResults.IsEnabled = false;
                sendPDFResults.IsChecked = false;
            }

            if (producers[1] == null) {
                sendHTMLResults.IsEnabled = false;
                sendHTMLResults.IsChecked = false;
            }

            if (producers[2] == null) {
                sendXMLResults.IsEnabled = false;
                sendXMLResults.IsChecked = false;
            }
        }

        private void sendButton_Click(object sender, RoutedEventArgs e) {
            preFetchedHost = host.Text;
            preFetchedPort = port.Text;
            preFetchedUseTLS = useTLS.IsChecked.Value;
            preFetchedFrom = from.Text;
            preFetchedFromName = fromName.Text;
            preFetchedUsername = username.Text;
            preFetchedPassword = password.Password;
            preFetchedTitle = title.Text;
            preFetchedBody = body.Text;
            preFetchedRecipients = recipients.Text;

            List<TaskDefinition> tasks = new List<TaskDefinition>();

            // Order matters: PrepareEmail creates the helper and the attachment list that every
            // later task uses, and SendEmail must run last.
            tasks.Add(new TaskDefinition("Preparing email client", new PerformTask(PrepareEmail)));

            if (match != null && sendMatch.IsChecked.Value) {
                tasks.Add(new TaskDefinition("Attaching match", new PerformTask(CreateMatch)));
            }

            if (producers[0] != null && sendPDFResults.IsChecked.Value) {
                tasks.Add(new TaskDefinition("Attaching PDF result", new PerformTask(CreatePDFResults)));
            }

            if (producers[1] != null && sendHTMLResults.IsChecked.Value) {
                tasks.Add(new TaskDefinition("Attaching HTML result", new PerformTask(CreateHTMLResults)));
            }

            if (producers[2] != null && sendXMLResults.IsChecked.Value) {
                tasks.Add(new TaskDefinition("Attaching XML result", new PerformTask(CreateXMLResults)));
            }

            tasks.Add(new TaskDefinition("Sending email", new PerformTask(SendEmail)));

            ProgressWindow window = new ProgressWindow();
            window.FontFamily = this.FontFamily;
            window.FontSize = this.FontSize;
            window.FontWeight = this.FontWeight;

            // The progress window calls this if any task throws, and no later task runs after
            // that.
            window.onFailure = new TaskDefinition("Cancelling", new PerformTask(EmailFailed));
            window.tasks = tasks.ToArray();
            window.workerDispatcher = this.Dispatcher;
            // ShowDialog blocks until the progress window closes; success is true only if every
            // task finished without throwing.
            window.ShowDialog();

            if (window.success) {
                MessageBox.Show("Email sent successfully.", "Success", MessageBoxButton.OK);
                Close();
            }
        }

        private void cancelButton_Click(object sender, RoutedEventArgs e) {
            Close();
        }

        /// <summary>
        /// A null stream comes from a failed serialization and yields null, which callers turn into
        /// an exception. With a null mimeType, the constructor that takes only a stream and a name
        /// is used.
        /// </summary>
        private Attachment MakeAttachment(Stream stream, String filename, String mimeType) {
            if (stream == null) {
                return null;
            }

            if (mimeType == null) {
                return new Attachment(stream, filename);
            } else {
                return new Attachment(stream, filename, mimeType);
            }
        }

        /// <summary>
        /// Builds the date plus the letters and digits of the match name, e.g. "Spring Cup 2" on
        /// 2011-05-07 gives "2011-05-07_SpringCup2.pdf". Without a match only the results are
        /// sent, named "Results.pdf".
        /// </summary>
        private String MakeFilename(String extension) {
            if (match == null) {
                return "Results." + extension;
            }
            char[] matchName = match.name.ToCharArray();
            StringBuilder filename = new StringBuilder(match.date.ToString("yyyy-MM-dd_"));

            foreach (Char c in matchName) {
                // Spaces and punctuation are dropped, so "Spring Cup 2" contributes "SpringCup2".
                if (Char.IsLetterOrDigit(c)) {
                    filename.Append(c);
                }
            }

            filename.Append(".");
            filename.Append(extension);

            return filename.ToString();
        }

        /// <summary>
        /// Writes the match as indented gzip-compressed XML without a declaration. On failure it
        /// shows a message and returns null.
        /// </summary>
        private Stream SerializeMatch() {
            MemoryStream stream = new MemoryStream();
            try {
                XmlWriterSettings xmlSettings = new XmlWriterSettings();
                xmlSettings.Indent = true;
                xmlSettings.OmitXmlDeclaration = true;
                xmlSettings.NewLineOnAttributes = false;
                // CloseOutput false means closing the writer leaves the gzip stream open. Closing
                // compressedStream afterwards writes the rest of the compressed data, and
                // leaveOpen true keeps the memory stream open.
                xmlSettings.CloseOutput = false;

                Stream compressedStream = new GZipStream(stream, CompressionMode.Compress, true);
                XmlWriter writer = XmlWriter.Create(compressedStream, xmlSettings);
                match.Save(writer);
                writer.Flush();
                writer.Close();
                compressedStream.Close();
            } catch (Exception) {
                MessageBox.Show("Match serialization failed.", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                return null;
            }

            // The copy starts at position 0, while the original stream sits at its end after
            // writing, so the attachment reads the whole content.
            return new MemoryStream(stream.ToArray());
        }

        private Stream SerializeResult(BasicRaportProducerBase producer) {
            MemoryStream stream = new MemoryStream();
            try {
                producer.Save(stream);
            } catch (Exception) {
                MessageBox.Show("Result serialization failed.", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                return null;
            }

            // Copied into a new stream for the same reason as in SerializeMatch: the new stream is
            // read from the start.
            return new MemoryStream(stream.ToArray());
        }

        private void integer_PreviewTextInput(object sender, TextCompositionEventArgs e) {
            int temp;

            // Rejects any typed text that is not an integer, such as "a" or a lone "-".
            if (!int.TryParse(e.Text, out temp)) {
                e.Handled = true;
            }
        }

        public void SetToolTip(String text) {
            toolTipTextElement.Content = text;
        }

        /// <summary>
        /// Runs on the worker thread after a task has thrown. The helper may still be null if
        /// PrepareEmail failed before creating it.
        /// </summary>
        public void EmailFailed() {
            attachments = null;
            if (helper != null) {
                helper.Dispose();
            }
            helper = null;
        }
        public void PrepareEmail() {
            helper = new EmailHelper();

            attachments = new List<Attachment>();

            try {
                // Int32.Parse throws on an empty or non-numeric port. The message is shown and the
                // exception is rethrown, so ProgressWindow stops the remaining tasks.
                helper.SetServer(preFetchedHost, Int32.Parse(preFetchedPort), preFetchedUseTLS);
            } catch (Exception ex) {
                MessageBox.Show("Host or port invalid.", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                throw ex;
            }

            //Check email validity
            try {
                helper.SetSender(preFetchedFrom, preFetchedFromName);
            } catch (Exception ex) {
                MessageBox.Show("From field invalid.", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                throw ex;
            }

            // Credentials are set only when a username is given; an empty username leaves the
            // helper without them.
            if (preFetchedUsername.Length > 0) {
                try {
                    helper.SetSenderCredential(preFetchedUsername, preFetchedPassword);
                } catch (Exception ex) {
                    MessageBox.Show("Username or password invalid.", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    throw ex;
                }
            }
        }

        public void CreateMatch() {
            // The compressed match gets the "zxml" extension and no MIME type.
            Attachment matchAttachment = MakeAttachment(SerializeMatch(), MakeFilename("zxml"), null);  

            if (matchAttachment != null) {
                attachments.Add(matchAttachment);
            } else {
                // Turns a failed serialization into an exception, so the progress window aborts
                // and calls EmailFailed.
                throw new ApplicationException("Saving match failed");
            }
        }

        public void CreatePDFResults() {
            Attachment PDFAttachment = MakeAttachment(SerializeResult(producers[0]), MakeFilename("pdf"), "application/pdf");

            if (PDFAttachment != null) {
                attachments.Add(PDFAttachment);
            } else {
                throw new ApplicationException("Exporting PDF results failed");
            }
        }

        public void CreateHTMLResults() {
            Attachment HTMLAttachment = MakeAttachment(SerializeResult(producers[1]), MakeFilename("html"), "text/html");

            if (HTMLAttachment != null) {
                attachments.Add(HTMLAttachment);
            } else {
                throw new ApplicationException("Exporting HTML results failed");
            }
        }

        public void CreateXMLResults() {
            Attachment XMLAttachment = MakeAttachment(SerializeResult(producers[2]), MakeFilename("xml"), "application/xml");

            if (XMLAttachment != null) {
                attachments.Add(XMLAttachment);
            } else {
                throw new ApplicationException("Exporting XML results failed");
            }
        }

        public void SendEmail() {
            try {
                // Recipients are separated by ';' and trimmed, so "one ; two" gives "one" and
                // "two". A trailing ';' leaves an empty entry, which is passed on unchanged.
                String[] mailTo = preFetchedRecipients.Split(';');

                for (int i = 0; i < mailTo.Length; ++i) {
                    mailTo[i] = mailTo[i].Trim();
                }

                helper.SendEmail(mailTo, preFetchedTitle, preFetchedBody, attachments.ToArray());
            } catch (SmtpFailedRecipientsException ex) {
                MessageBox.Show("Failed to deliver message to one or more recipients.", "Error", MessageBoxButton.OK, MessageBoxImage.Information);
                throw ex;
            } catch (SmtpException ex) {
                MessageBox.Show("Unable to connect to server or invalid credentials.", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                throw ex;
            } catch (Exception ex) {
                MessageBox.Show("Email sending failed due to unknown reason.", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                throw ex;
            }

            // Releases the helper after a successful send, in the same way as EmailFailed does
            // after a failure.
            attachments = null;
            if (helper != null) {
                helper.Dispose();
            }
            helper = null;
        }
    }
}
