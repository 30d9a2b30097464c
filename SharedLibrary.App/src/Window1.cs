/*
 * Runs the main window of a WPF application that edits a match: a list of competitors, a series of
 * stages, and one result per competitor per stage, each result being a time plus a score string.
 * The window holds the working match, the index of the shown stage and the id counters as shared
 * state. Grids of controls are rebuilt from that model by the UIRefresh methods, and each control
 * finds its model object again through its Tag. Reset or LoadMatch must create a match before the
 * editing handlers can run, because most of them dereference it. Settings are read from an XML
 * file when the window loads and written back on closing. Rotating XML backups are written
 * whenever a result field loses focus and whenever the tab changes.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Windows.Resources;
using System.Xml;
using Microsoft.Win32;
using SharedLibrary.BusinessObjects;
using SharedLibrary.BusinessObjects.Results;
using SharedLibrary.Logic;
using SharedLibrary.Reports;
using SharedLibrary.UIObjects;
using StageResult = SharedLibrary.UIObjects.StageResult;
using SharedLibrary.Utils;
using SharedInterfaces.ModuleInterfaces;
using System.Windows.Documents;
using System.Windows.Media;

namespace SharedLibrary
{
    /// <summary>
    /// Interaction logic for Window1.xaml
    /// </summary>
    public partial class Window1 : Window, IToolTipEnabledWindow
    {
        /// <summary>
        /// Each read builds a new AppSettings snapshot from the current window state and settings
        /// controls through GetSettings. Assignments are accepted but discarded.
        /// </summary>
        public AppSettings settings { get { return GetSettings(); } set { } }

        /// <summary>
        /// Registered for every FrameworkElement in the static constructor. It cancels the normal
        /// tooltip popup and sends the tooltip text to the window that contains the element, which
        /// shows it in a text element instead.
        /// </summary>
        private static void ToolTipHandler(object sender, ToolTipEventArgs e)
        {
            // Marking ToolTipOpening as handled stops WPF from opening the floating tooltip, so
            // the text appears only in the window footer.
            e.Handled = true;
            // Fetch the visual parent of the 'sender' and then call a class method to show the correct tooltip 
            // in a text element at the foot of the application window.
            FrameworkElement controlFrameworkElement = (e.Source as FrameworkElement);
            if (controlFrameworkElement != null)
            {
                FrameworkElement windowFrameworkElement = controlFrameworkElement;
                // Climbs the visual tree one parent at a time until a Window is reached. Elements
                // hosted outside a window's visual tree stop the climb at the first
                // non-FrameworkElement parent.
                while (windowFrameworkElement != null && !(windowFrameworkElement is Window))
                {
                    Object parent = VisualTreeHelper.GetParent(windowFrameworkElement);
                    if (parent is FrameworkElement)
                    {
                        windowFrameworkElement = (FrameworkElement)parent;
                    }
                    else
                    {
                        // A parent that is not a FrameworkElement means no hosting window can be
                        // reached, so nothing is shown.
                        return;
                    }
                }
                // The window found must implement IToolTipEnabledWindow, or the cast throws. The
                // tooltip object is turned into text with ToString, so a plain string tooltip
                // appears unchanged.
                if (windowFrameworkElement != null)
                {
                    ((IToolTipEnabledWindow)windowFrameworkElement).SetToolTip(controlFrameworkElement.ToolTip.ToString());
                }
            }
        }

        /// <summary>
        /// Registered for MouseLeave on every FrameworkElement, so leaving any element blanks the
        /// footer text that ToolTipHandler filled.
        /// </summary>
        private static void ToolTipClearHandler(object sender, MouseEventArgs e)
        {
            e.Handled = true;
            // Always clears the application's main window, whichever window raised the event. The
            // main window must therefore be a Window1.
            Window1 window = (Window1)(Application.Current.MainWindow);
            window.toolTipTextElement.Content = "";
        }

        /// <summary>
        /// The next id handed to a new or imported competitor. LoadMatch raises it above every id
        /// found in a loaded file, so new ids do not collide with existing ones.
        /// </summary>
        private int nextCompetitorId = 1;
        /// <summary>
        /// The next stage id. It is also used in the default stage name, so ids and "Stage N" names
        /// advance together and are never reused within a session.
        /// </summary>
        private int nextStageId = 1;

        /// <summary>
        /// The font size offset last applied, kept within -5 to 10 when it comes from saved
        /// settings. The settings combo box preselects the entry equal to this value.
        /// </summary>
        private int uiFontSize;
        /// <summary>
        /// Stays null until a match is created or loaded. Several handlers check it to decide
        /// whether to warn about data loss or to refuse to act.
        /// </summary>
        private Match match;
        /// <summary>
        /// Position in match.stages of the stage shown on the stage tab. UIRefreshStage resets it
        /// to 0 when it has run past the end of the list.
        /// </summary>
        private int stageIndex;
        /// <summary>
        /// Kept in the same order as the competitor grid rows, with entry i in grid row i + 1
        /// because row 0 holds the headers. UIRemoveCompetitor relies on this order.
        /// </summary>
        private List<Competitor> competitors;
        /// <summary>
        /// Row objects for the shown stage, in grid order. The list is rebuilt by
        /// UIResetStageResults each time the stage grid is redrawn.
        /// </summary>
        private List<StageResult> stageResults;
        /// <summary>
        /// Tag of the selected tab as a string. The stage navigation commands are only enabled
        /// while it is "1".
        /// </summary>
        private string tabId = "0";
        private BitmapImage removeButtonImage;
        /// <summary>
        /// Two number formats that differ only in the decimal separator. Parsing with each in turn
        /// lets a time be typed as either 12.34 or 12,34.
        /// </summary>
        private NumberFormatInfo numberFormatPeriod;
        private NumberFormatInfo numberFormatComma;
        /// <summary>
        /// Backup state: makeBackups switches backups on or off, numberOfBackups is the number of
        /// rotating files, and backupNumber is the slot that the next backup writes to.
        /// </summary>
        private bool makeBackups = true;
        private int numberOfBackups = 3;
        private int backupNumber = 0;
        /// <summary>
        /// Cleared by the "nosettings" command line switch, so that SaveSettings writes nothing on
        /// close.
        /// </summary>
        private bool saveSettings = true;

        /// <summary>
        /// New competitors added by hand get the fourth entry of Person.divisionNames as their
        /// division.
        /// </summary>
        private string defaultDivision = Person.divisionNames[3];

        /// <summary>
        /// The Loaded handler is attached before InitializeComponent, so all settings work runs
        /// only once the named controls exist. The remove icon is decoded once here and shared by
        /// every competitor row.
        /// </summary>
        public Window1()
        {
            Loaded += new RoutedEventHandler(Window1_Loaded);
            InitializeComponent();
            // Reads the bitmap from the application's embedded resources through a pack URI. It
            // throws if the resource is not present.
            StreamResourceInfo streamRI = Application.GetResourceStream(new Uri("pack://application:,,,/Resources/remove.bmp"));
            removeButtonImage = new BitmapImage();
            removeButtonImage.BeginInit();
            removeButtonImage.StreamSource = streamRI.Stream;
            removeButtonImage.EndInit();
            // CultureInfo("") is the invariant culture. A newly constructed culture is writable,
            // so its decimal separator can be replaced.
            numberFormatPeriod = new CultureInfo("").NumberFormat;
            numberFormatPeriod.NumberDecimalSeparator = ".";
            numberFormatComma = new CultureInfo("").NumberFormat;
            numberFormatComma.NumberDecimalSeparator = ",";
        }

        /// <summary>
        /// Applies settings in priority order. Saved settings are read first, command line switches
        /// override them, and the settings tab combo boxes are then filled so that they reflect the
        /// values actually in use.
        /// </summary>
        private void Window1_Loaded(object sender, RoutedEventArgs e)
        {
            // Populate stage type list.
            foreach (string s in Stage.stageTypes)
            {
                ComboBoxItem cbi = new ComboBoxItem();
                cbi.Content = s;
                stageType.Items.Add(cbi);
            }

            // Load settings.
            AppSettings localSettings = LoadSettings();
            if (localSettings != null)
            {
                // Clamps a saved offset into -5 to 10, the same range offered by the font size
                // combo box built below. For example, a saved 14 becomes 10.
                if (localSettings.fontSize < -5)
                {
                    localSettings.fontSize = -5;
                }
                else if (localSettings.fontSize > 10)
                {
                    localSettings.fontSize = 10;
                }
            }

            // Use command line settings to override everything.
            Dictionary<string, object> commandLineSettings = ((App)(Application.Current)).commandLineSettings;
            // "ignoresettings" throws away the loaded file, so every later branch behaves as on a
            // first run.
            if (commandLineSettings.ContainsKey("ignoresettings"))
            {
                localSettings = null;
            }
            // "nosettings" still lets the file be read but stops it from being overwritten on
            // exit.
            if (commandLineSettings.ContainsKey("nosettings"))
            {
                saveSettings = false;
            }

            // Font size.
            if (commandLineSettings.ContainsKey("fontsize"))
            {
                // The command line font size bypasses the clamp above, so any integer given there
                // is applied as it is.
                UIFontSize((int)commandLineSettings["fontsize"]);
            }
            else if (localSettings != null)
            {
                UIFontSize(localSettings.fontSize);
            }

            // Window size and position.
            if (commandLineSettings.ContainsKey("fullscreen") || (localSettings != null && localSettings.fullscreen))
            {
                WindowState = WindowState.Maximized;
            }
            else if (localSettings != null)
            {
                // Position and size are restored only when the window is not maximised. A
                // maximised window ignores the saved bounds.
                Left = localSettings.windowPositionX;
                Top = localSettings.windowPositionY;
                Width = localSettings.windowSizeX;
                Height = localSettings.windowSizeY;
            }

            // Backups.
            if (commandLineSettings.ContainsKey("backup"))
            {
                // A backup count of 0 turns backups off. MakeBackup, which takes the slot number
                // modulo this count, is then never called.
                numberOfBackups = (int)commandLineSettings["backup"];
                makeBackups = (numberOfBackups != 0);
            }

            // Font weight.
            if (commandLineSettings.ContainsKey("boldfont") || (localSettings != null && localSettings.fontBold))
            {
                // The check box is set directly here, so the settings tab shows the bold state
                // without its Click handler running.
                UIFontWeight(true);
                settingsFontWeight.IsChecked = true;
            }

            // Font.
            string fontFromSettings = null;
            // "systemfont" applies the system message font at once. The "font" switch and saved
            // settings only supply a name, which is matched against the installed families further
            // down.
            if (commandLineSettings.ContainsKey("systemfont"))
            {
                UIFont(SystemFonts.MessageFontFamily);
            }
            else if (commandLineSettings.ContainsKey("font"))
            {
                fontFromSettings = (string)commandLineSettings["font"];

            }
            else if (localSettings != null)
            {
                fontFromSettings = localSettings.font;
            }

            // Copies the stored mail settings into the settings tab. Null strings are skipped so
            // that controls keep their default text. The port, TLS and attachment flags are copied
            // unconditionally.
            if (localSettings != null)
            {
                if (localSettings.emailHost != null)
                {
                    settingsEmailHost.Text = localSettings.emailHost;
                }
                settingsEmailPort.Text = localSettings.emailPort.ToString();
                settingsEmailUseTLS.IsChecked = localSettings.emailUseTLS;
                if (localSettings.emailUsername != null)
                {
                    settingsEmailUsername.Text = localSettings.emailUsername;
                }
                if (localSettings.emailPassword != null)
                {
                    settingsEmailPassword.Password = localSettings.emailPassword;
                }
                if (localSettings.emailSenderAddress != null)
                {
                    settingsEmailFrom.Text = localSettings.emailSenderAddress;
                }
                if (localSettings.emailSenderName != null)
                {
                    settingsEmailFromName.Text = localSettings.emailSenderName;
                }
                if (localSettings.emailRecipients != null)
                {
                    settingsEmailRecipients.Text = localSettings.emailRecipients;
                }
                if (localSettings.emailSubject != null)
                {
                    settingsEmailTitle.Text = localSettings.emailSubject;
                }
                if (localSettings.emailBody != null)
                {
                    settingsEmailBody.Text = localSettings.emailBody;
                }
                settingsEmailAttachMatch.IsChecked = localSettings.emailAttachMatch;
                settingsEmailAttachPDFResults.IsChecked = localSettings.emailAttachPDFResult;
                settingsEmailAttachHTMLResults.IsChecked = localSettings.emailAttachHTMLResult;
                settingsEmailAttachXMLResults.IsChecked = localSettings.emailAttachXMLResult;
            }
            else
            {
                // Without saved settings the port box is given 25, the standard SMTP port.
                settingsEmailPort.Text = "25";
            }
            // Font size.
            for (int i = -5; i <= 10; i++)
            {
                ComboBoxItem cbi = new ComboBoxItem();
                // Positive offsets get a plus sign, so entries read -5 to +10. The Tag keeps the
                // plain number for settingsFontSize_SelectionChanged to parse.
                cbi.Content = (i > 0 ? "+" : "") + i.ToString();
                cbi.Tag = i.ToString();
                settingsFontSize.Items.Add(cbi);
                // Preselects the offset in use. That is 0 when neither the command line nor the
                // settings gave a size.
                if (i == uiFontSize)
                {
                    settingsFontSize.SelectedItem = cbi;
                }
            }

            // Fonts
            foreach (FontFamily ff in Fonts.SystemFontFamilies)
            {
                ComboBoxItem cbi = new ComboBoxItem();
                string ffName = ff.ToString();
                cbi.Content = ffName;
                cbi.Tag = ff;
                settingsFont.Items.Add(cbi);
                // Matches the requested font name case-insensitively. If no installed family
                // matches, the window keeps its current font and nothing is reported.
                if (fontFromSettings != null && ffName.Equals(fontFromSettings, StringComparison.OrdinalIgnoreCase))
                {
                    UIFont(ff);
                }
                // Runs after the possible UIFont call above, so the entry selected is the font
                // that is actually applied.
                if (ff.Equals(this.FontFamily))
                {
                    settingsFont.SelectedItem = cbi;
                }
            }

            e.Handled = true;
        }

        /// <summary>
        /// Starts an empty match with one default stage and today's date, and redraws both tabs.
        /// LoadMatch also calls it before parsing, so a failed load still leaves a valid match.
        /// </summary>
        private void Reset()
        {
            nextCompetitorId = 1;
            nextStageId = 1;
            match = new Match();
            // Arguments are evaluated left to right, so after reset the stage gets id 1 and the
            // name "Stage 1", and nextStageId becomes 2.
            match.stages.Add(new Stage(nextStageId, "Stage " + nextStageId++, 0, 0, Stage.stageTypes[0], new List<Result>()));
            match.date = DateTime.Now.Date;
            stageIndex = 0;

            // Day, month and four-digit year separated by dots, without leading zeros.
            // matchDate_LostFocus parses exactly this pattern.
            matchDate.Text = match.date.ToString("d.M.yyyy");
            UIRefresh();
        }

        /// <summary>
        /// Asks for confirmation only once a match exists. Settings are saved even when the user
        /// cancels the close.
        /// </summary>
        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            // The default button is No, so pressing Enter keeps the application open.
            if (match != null && MessageBox.Show("Are you sure you want to close application? All unsaved data will be lost.", "Close application?", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.No)
            {
                e.Cancel = true;
            }
            SaveSettings();
            base.OnClosing(e);
        }

        /// <summary>
        /// Deserialises AppSettings from an XML file in the working directory. Any failure,
        /// including a missing file, returns null, and callers then use built-in defaults.
        /// </summary>
        private AppSettings LoadSettings()
        {
            AppSettings settings = null;
            XmlReaderSettings xmlSettings = new XmlReaderSettings();
            // CloseInput makes disposing the reader close the FileStream that was passed in.
            xmlSettings.CloseInput = true;
            xmlSettings.IgnoreComments = true;
            xmlSettings.IgnoreWhitespace = true;
            xmlSettings.ValidationType = ValidationType.None;
            xmlSettings.ValidationFlags = System.Xml.Schema.XmlSchemaValidationFlags.None;

            try
            {
                // Open mode requires the file to exist. On first start this throws, and the catch
                // turns that into the null result.
                using (XmlReader reader = XmlReader.Create(new FileStream("Pracman.ini", FileMode.Open, FileAccess.Read), xmlSettings))
                {
                    var xmlFactory = new System.Xml.Serialization.XmlSerializerFactory();
                    var serializer = xmlFactory.CreateSerializer(typeof(AppSettings));
                    settings = (AppSettings)serializer.Deserialize(reader);
                    reader.Close();
                }
            }
            catch (Exception e)
            {
                // Failed to load settings, bad luck...
            }
            return settings;
        }

        /// <summary>
        /// Reads the current font, window bounds and every mail control into a new object. It is
        /// used both for saving and by the public settings property.
        /// </summary>
        private AppSettings GetSettings()
        {
            AppSettings settings = new AppSettings();
            settings.font = FontFamily.ToString();
            settings.fontSize = uiFontSize;
            settings.fontBold = (FontWeight == FontWeights.Bold);
            settings.fullscreen = (WindowState == WindowState.Maximized);
            settings.windowPositionX = Left;
            settings.windowPositionY = Top;
            settings.windowSizeX = Width;
            settings.windowSizeY = Height;
            settings.emailHost = settingsEmailHost.Text;
            int emailPort;
            // A port box that does not parse leaves emailPort at the AppSettings default rather
            // than failing.
            if (int.TryParse(settingsEmailPort.Text, out emailPort))
            {
                settings.emailPort = emailPort;
            }
            // A null IsChecked value, the indeterminate state, is stored as false. The same rule
            // is used for every check box below.
            settings.emailUseTLS = settingsEmailUseTLS.IsChecked.HasValue ? settingsEmailUseTLS.IsChecked.Value : false;
            settings.emailUsername = settingsEmailUsername.Text;
            settings.emailPassword = settingsEmailPassword.Password;
            settings.emailSenderAddress = settingsEmailFrom.Text;
            settings.emailSenderName = settingsEmailFromName.Text;
            settings.emailRecipients = settingsEmailRecipients.Text;
            settings.emailSubject = settingsEmailTitle.Text;
            settings.emailBody = settingsEmailBody.Text;
            settings.emailAttachMatch = settingsEmailAttachMatch.IsChecked.HasValue ? settingsEmailAttachMatch.IsChecked.Value : false;
            settings.emailAttachPDFResult = settingsEmailAttachPDFResults.IsChecked.HasValue ? settingsEmailAttachPDFResults.IsChecked.Value : false;
            settings.emailAttachHTMLResult = settingsEmailAttachHTMLResults.IsChecked.HasValue ? settingsEmailAttachHTMLResults.IsChecked.Value : false;
            settings.emailAttachXMLResult = settingsEmailAttachXMLResults.IsChecked.HasValue ? settingsEmailAttachXMLResults.IsChecked.Value : false;
            return settings;
        }

        /// <summary>
        /// Writes the current settings as indented XML without a declaration, the format
        /// LoadSettings reads. It does nothing when saving was disabled on the command line.
        /// </summary>
        private void SaveSettings()
        {
            if (!saveSettings)
            {
                return;
            }
            AppSettings settings = GetSettings();

            // Save settings.
            XmlWriterSettings xmlSettings = new XmlWriterSettings();
            xmlSettings.Indent = true;
            xmlSettings.OmitXmlDeclaration = true;
            xmlSettings.NewLineOnAttributes = false;
            xmlSettings.CloseOutput = true;
            try
            {
                // FileMode.Create truncates an existing file. A failed write can therefore leave
                // the file empty or partial, and the error is not reported.
                using (XmlWriter writer = XmlWriter.Create(new FileStream("Pracman.ini", FileMode.Create, FileAccess.Write), xmlSettings))
                {
                    var xmlFactory = new System.Xml.Serialization.XmlSerializerFactory();
                    var serializer = xmlFactory.CreateSerializer(typeof(AppSettings));
                    serializer.Serialize(writer, settings);
                    writer.Close();
                }
            }
            catch (Exception e)
            {
                // Failed to save settings, meh.
            }
        }

        private void UIFont(FontFamily ff)
        {
            FontFamily = ff;
        }

        private void UIFontWeight(bool bold)
        {
            FontWeight = bold ? FontWeights.Bold : FontWeights.Normal;
        }

        /// <summary>
        /// Applies the offset to the window and to four headings that have their own base sizes.
        /// The value is remembered for saving and for preselecting the combo box.
        /// </summary>
        private void UIFontSize(int size)
        {
            uiFontSize = size;
            // The size setting is an offset added to each base size. Offset +2 gives body text 14,
            // the match title 27 and the help title 22.
            FontSize = 12 + size;
            matchTitle.FontSize = 25 + size;
            helpTitle.FontSize = 20 + size;
            contactText.FontSize = 14 + size;
            helpHeading.FontSize = 16 + size;
        }

        /// <summary>
        /// Enables the sixteen match and stage editing controls. newMatch_Click and LoadMatch call
        /// it once a match exists.
        /// </summary>
        private void UIEnable()
        {
            matchName.IsEnabled = true;
            matchDate.IsEnabled = true;
            saveMatch.IsEnabled = true;
            exportReport.IsEnabled = true;
            addCompetitor.IsEnabled = true;
            importCompetitorsCSV.IsEnabled = true;
            importCompetitorsXML.IsEnabled = true;
            emailReport.IsEnabled = true;
            stageName.IsEnabled = true;
            stageShots.IsEnabled = true;
            stageMaxPoints.IsEnabled = true;
            stageType.IsEnabled = true;
            nextStage.IsEnabled = true;
            previousStage.IsEnabled = true;
            newStage.IsEnabled = true;
            deleteStage.IsEnabled = true;
        }

        /// <summary>
        /// Disables the same sixteen controls that UIEnable enables.
        /// </summary>
        private void UIDisable()
        {
            matchName.IsEnabled = false;
            matchDate.IsEnabled = false;
            saveMatch.IsEnabled = false;
            exportReport.IsEnabled = false;
            addCompetitor.IsEnabled = false;
            importCompetitorsCSV.IsEnabled = false;
            importCompetitorsXML.IsEnabled = false;
            emailReport.IsEnabled = false;
            stageName.IsEnabled = false;
            stageShots.IsEnabled = false;
            stageMaxPoints.IsEnabled = false;
            stageType.IsEnabled = false;
            nextStage.IsEnabled = false;
            previousStage.IsEnabled = false;
            newStage.IsEnabled = false;
            deleteStage.IsEnabled = false;
        }

        /// <summary>
        /// Redraws the competitor tab and then the stage tab from the model. Control values set
        /// here can fire their change handlers, which write the same values back.
        /// </summary>
        private void UIRefresh()
        {
            UIRefreshMatch();
            UIRefreshStage();
        }

        /// <summary>
        /// Rebuilds the competitor grid from scratch, adding one row per person in match.persons
        /// order.
        /// </summary>
        private void UIRefreshMatch()
        {
            UIResetCompetitors();

            // Match
            matchName.Text = match.name;
            // Setting the text fires matchName_TextChanged and matchDate's edit path. Both only
            // store values that came from the match.
            matchDate.Text = match.date.ToString("d.M.yyyy");

            foreach (Person person in match.persons)
            {
                UIAddCompetitor(person);
            }
        }

        /// <summary>
        /// Rebuilds the stage tab for match.stages[stageIndex]. An out-of-range index falls back to
        /// the first stage. When there are no stages at all, the old grid content stays.
        /// </summary>
        private void UIRefreshStage()
        {
            if (match.stages.Count <= stageIndex)
            {
                stageIndex = 0;
            }

            if (match.stages.Count > stageIndex)
            {
                // Going back is only offered away from the first stage. The next button stays
                // enabled because at the last stage it offers to create a new one.
                previousStage.IsEnabled = (stageIndex != 0);

                // Stage
                Stage stage = match.stages[stageIndex];
                UIResetStageResults();
                stageId.Content = stage.id;
                stageName.Text = stage.name;
                stageShots.Text = stage.shots.ToString();
                stageMaxPoints.Text = stage.maxPoints.ToString();
                // Selects the combo entry whose text equals the stage type. If none matches, the
                // previous selection remains and stageType_SelectionChanged does not fire.
                for (int i = 0; i < Stage.stageTypes.Length; i++)
                {
                    if (Stage.stageTypes[i].Equals(stage.type))
                    {
                        stageType.SelectedIndex = i;
                        break;
                    }
                }

                // Match results
                foreach (Result result in stage.results)
                {
                    UIAddStageResult(result);
                }
            }
        }

        /// <summary>
        /// Replaces the current match with an empty one, asking first only if a match already
        /// exists, and then enables the editing controls.
        /// </summary>
        private void newMatch_Click(object sender, RoutedEventArgs e)
        {
            // Short-circuit evaluation means the question is skipped entirely on first use, when
            // match is null.
            if (match == null || MessageBox.Show("Start new match? Existing data will be lost.", "New match?", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
            {
                Reset();
                UIEnable();
            }
            e.Handled = true;
        }

        /// <summary>
        /// Lets the user choose a saved match file and hands it to LoadMatch after confirming that
        /// current data may be discarded.
        /// </summary>
        private void loadMatch_Click(object sender, RoutedEventArgs e)
        {
            if (match == null || MessageBox.Show("Load match? Existing data will be lost.", "Load match?", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
            {
                // Open file dialog
                OpenFileDialog openFileDialog = new OpenFileDialog();
                openFileDialog.RestoreDirectory = true;
                openFileDialog.AddExtension = true;
                openFileDialog.CheckPathExists = true;
                openFileDialog.ValidateNames = true;
                openFileDialog.CheckFileExists = true;
                openFileDialog.Multiselect = false;
                // The first filter accepts both the plain and the gzip-compressed extension.
                // LoadMatch chooses the decoder by extension.
                openFileDialog.Filter = "Saved match (*.xml,*.zxml)|*.zxml;*.xml|XML files (*.xml)|*.xml|Compressed files (*.zxml)|*.zxml";
                openFileDialog.DefaultExt = "Saved match (*.xml,*.zxml)|*.zxml;*.xml";
                bool? result = openFileDialog.ShowDialog(this);

                // ShowDialog returns null or false when the dialog is cancelled, and in that case
                // nothing is loaded.
                if (result.HasValue && result.Value)
                {
                    LoadMatch(openFileDialog.FileName);
                }
            }
            e.Handled = true;
        }

        /// <summary>
        /// Accepts a dropped file as a match to load. It takes the same confirmation path as the
        /// load button.
        /// </summary>
        private void Window_Drop(object sender, System.Windows.DragEventArgs e)
        {
            try
            {
                if (e.Data.GetDataPresent(DataFormats.FileDrop, true))
                {
                    string[] fileNames = (string[])e.Data.GetData(DataFormats.FileDrop, true);
                    // Exactly one existing file is accepted. Multiple files or folders fall
                    // through to the default drop handling.
                    if (fileNames.Length == 1 && File.Exists(fileNames[0]))
                    {
                        // Brings the window to the front first, so the confirmation box is not
                        // hidden behind the drag source.
                        Activate();
                        if (match == null || MessageBox.Show("Load match? Existing data will be lost.", "Load match?", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                        {
                            LoadMatch(fileNames[0]);
                            e.Handled = true;
                        }
                    }
                }
            }
            catch (Exception f)
            {
                // Ignore and perform default operation.
            }
        }

        /// <summary>
        /// Shows the copy cursor only for the same single-file case that Window_Drop accepts, so
        /// the cursor matches what a drop would do.
        /// </summary>
        private void Window_DragOver(object sender, System.Windows.DragEventArgs e)
        {
            try
            {
                if (e.Data.GetDataPresent(DataFormats.FileDrop, true))
                {
                    string[] fileNames = (string[])e.Data.GetData(DataFormats.FileDrop, true);
                    if (fileNames.Length == 1 && File.Exists(fileNames[0]))
                    {
                        // Copy is only the visual effect. The dropped file is read, never moved.
                        e.Effects = DragDropEffects.Copy;
                    }
                    else
                    {
                        e.Effects = DragDropEffects.None;
                    }
                    e.Handled = true;
                }
            }
            catch (Exception f)
            {
                // Ignore and perform default operation.
            }
        }

        /// <summary>
        /// Opens the file, decompressing it when its name ends in .zxml, and parses a Match from
        /// it. It then reconnects results to the match's people and raises the id counters. It
        /// returns false after showing an error box if the file cannot be opened or parsed.
        /// </summary>
        private bool LoadMatch(string filename)
        {
            Stream stream = null;
            try
            {
                // The extension test ignores case. Any other extension is read as plain XML.
                if (filename.EndsWith(".zxml", StringComparison.OrdinalIgnoreCase))
                {
                    stream = new GZipStream(File.OpenRead(filename), CompressionMode.Decompress, false);
                }
                else
                {
                    stream = File.OpenRead(filename);
                }
            }
            catch (Exception ex)
            {
                // Returning here leaves the current match untouched, because Reset has not yet
                // run.
                MessageBox.Show("File not found or not accessible.", "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
                return false;
            }

            try
            {
                // Reset runs before parsing, so the counters start from 1 and a failed parse still
                // leaves a fresh, usable match.
                Reset();
                XmlReaderSettings settings = new XmlReaderSettings();
                // CloseInput is false because the finally block closes the stream itself, which
                // for gzip also closes the underlying file.
                settings.CloseInput = false;
                settings.IgnoreComments = true;
                settings.IgnoreWhitespace = true;
                settings.ValidationType = ValidationType.None;
                settings.ValidationFlags = System.Xml.Schema.XmlSchemaValidationFlags.None;
                XmlReader reader = XmlReader.Create(stream, settings);
                match = Match.Load(reader);
                // A null match or one without stages is reported and replaced by Reset's fresh
                // match. The method then carries on with that empty match.
                if (match == null || match.stages == null || match.stages.Count == 0)
                {
                    MessageBox.Show("Stage information missing. Load cancelled.", "Load error.", MessageBoxButton.OK, MessageBoxImage.Hand);
                    Reset();
                }
                foreach (Person person in match.persons)
                {
                    // Moves the counter past the largest loaded id. With people 3 and 7, for
                    // example, the next new competitor gets id 8.
                    nextCompetitorId = Math.Max(nextCompetitorId, person.id + 1);
                }

                // Update results to point to match's people.
                foreach (Stage stage in match.stages)
                {
                    // Stage ids are treated the same way, so a new stage never reuses a loaded id.
                    nextStageId = Math.Max(nextStageId, stage.id + 1);
                    foreach (Result result in stage.results)
                    {
                        // Result persons are counted too, so ids that appear only in results also
                        // stay reserved.
                        nextCompetitorId = Math.Max(nextCompetitorId, result.person.id + 1);
                        foreach (Person person in match.persons)
                        {
                            // Replaces each result's own Person with the match's Person that has
                            // the same id. Edits to name, division or major on the competitor tab
                            // then also show in the stage rows. A result whose id has no matching
                            // person keeps its own copy.
                            if (result.person.id == person.id)
                            {
                                result.person = person;
                                break;
                            }
                        }
                    }
                }
                // The editing controls are enabled only after a successful parse. The catch path
                // below leaves them as they were.
                UIEnable();
                UIRefresh();
            }
            catch (Exception ex)
            {
                MessageBox.Show("Load failed due to error.", "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
                Reset();
                return false;
            }
            finally
            {
                if (stream != null)
                {
                    stream.Close();
                }
            }
            return true;
        }

        /// <summary>
        /// Saves the match as gzip-compressed XML (.zxml) or plain XML (.xml), depending on the
        /// extension chosen in the dialog.
        /// </summary>
        private void saveMatch_Click(object sender, RoutedEventArgs e)
        {
            if (match == null)
            {
                MessageBox.Show("Nothing to save.", "Save", MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }

            // Generate file name
            char[] cs = match.name.ToCharArray();
            // Proposes the file name as the match date in yyyy-MM-dd_ form followed by only the
            // letters and digits of the match name. A name such as "Club Cup #3" contributes
            // ClubCup3.
            StringBuilder sb = new StringBuilder(match.date.ToString("yyyy-MM-dd_"));
            foreach (char c in cs)
            {
                if (Char.IsLetterOrDigit(c))
                {
                    sb.Append(c);
                }
            }

            // Save file dialog
            SaveFileDialog saveFileDialog = new SaveFileDialog();
            saveFileDialog.RestoreDirectory = true;
            saveFileDialog.AddExtension = true;
            saveFileDialog.CheckPathExists = true;
            saveFileDialog.CreatePrompt = false;
            saveFileDialog.OverwritePrompt = true;
            saveFileDialog.ValidateNames = true;
            saveFileDialog.Filter = "Compressed files (*.zxml)|*.zxml|XML files (*.xml)|*.xml";
            saveFileDialog.DefaultExt = "Compressed files (*.zxml)|*.zxml";
            saveFileDialog.FileName = saveFileDialog.InitialDirectory + sb.ToString() + ".zxml";
            bool? result = saveFileDialog.ShowDialog(this);

            if (result.HasValue && result.Value)
            {
                Stream stream = null;
                try
                {
                    XmlWriterSettings settings = new XmlWriterSettings();
                    settings.Indent = true;
                    settings.OmitXmlDeclaration = true;
                    settings.NewLineOnAttributes = false;
                    // The writer must not close the stream, because the finally block closes it
                    // once. For .zxml, closing the GZipStream finishes the compressed data and
                    // closes the file.
                    settings.CloseOutput = false;
                    if (saveFileDialog.FileName.EndsWith(".zxml", StringComparison.OrdinalIgnoreCase))
                    {
                        stream = new GZipStream(saveFileDialog.OpenFile(), CompressionMode.Compress, false);
                    }
                    else
                    {
                        stream = saveFileDialog.OpenFile();
                    }

                    XmlWriter writer = XmlWriter.Create(stream, settings);
                    match.Save(writer);
                    // Flush pushes the writer's buffered XML into the stream before it is closed.
                    // Without it the file could end early.
                    writer.Flush();
                }
                catch (Exception ex)
                {
                    MessageBox.Show("Save failed due to error.", "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
                }
                finally
                {
                    if (stream != null)
                    {
                        stream.Close();
                    }
                }
            }
            e.Handled = true;
        }

        /// <summary>
        /// Opens a small popup menu to the right of the export button, offering PDF, HTML and XML
        /// reports. Each choice has its own click handler.
        /// </summary>
        private void exportReport_Click(object sender, RoutedEventArgs e)
        {
            if (match == null)
            {
                MessageBox.Show("Nothing to export.", "Export", MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }

            Menu menu = new Menu();
            menu.Background = Brushes.LightGray;
            // The "VerticalMenu" style must exist in the application resources, or FindResource
            // throws.
            menu.Style = (Style)Application.Current.FindResource("VerticalMenu");
            MenuItem item = null;

            item = new MenuItem();
            item.Header = "PDF file";
            item.Click += new RoutedEventHandler(pdfReport_Click);
            menu.Items.Add(item);

            item = new MenuItem();
            item.Header = "HTML page";
            item.Click += new RoutedEventHandler(htmlReport_Click);
            menu.Items.Add(item);

            item = new MenuItem();
            item.Header = "XML file";
            item.Click += new RoutedEventHandler(xmlReport_Click);
            menu.Items.Add(item);

            Popup popup = new Popup();
            popup.Child = menu;
            popup.Placement = PlacementMode.Right;
            popup.PlacementTarget = exportReport;
            // StaysOpen set to false makes a click anywhere outside the popup close it.
            popup.StaysOpen = false;
            popup.IsOpen = true;
            e.Handled = true;
        }

        // Email match file and results file in PDF, HTML and XML.
        private void emailMatchAndReport_Click(object sender, RoutedEventArgs e)
        {
            if (match != null)
            {
                MatchResults matchResults = new MatchResults(match);
                // One MatchResults is computed and shared by the three report producers, so every
                // attachment reflects the same snapshot of the match.
                EmailWindow ew = new EmailWindow(this, match, new BasicRaportProducerBase[] { new PDFBasicRaportProducer(match, matchResults), new HTMLBasicRaportProducer(match, matchResults), new XMLBasicRaportProducer(match, matchResults) });
                ew.FontFamily = this.FontFamily;
                ew.FontSize = this.FontSize;
                ew.FontWeight = this.FontWeight;
                // The dialog copies the main window's font first, so the chosen font settings also
                // apply there. ShowDialog blocks until it is closed.
                ew.ShowDialog();
            }
            else
            {
                MessageBox.Show("Nothing to email.", "Email", MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }
            e.Handled = true;
        }

        /// <summary>
        /// Builds the results from the match as it is now and saves a PDF report through the shared
        /// save dialog path. Errors while building the report are shown as an export failure.
        /// </summary>
        private void pdfReport_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                MatchResults matchResults = new MatchResults(match);
                BasicRaportProducerBase producer = new PDFBasicRaportProducer(match, matchResults);
                ProduceBasicRaport(producer, "PDF files (*.pdf)|*.pdf", "pdf");
            }
            catch (Exception ex)
            {
                MessageBox.Show("Export failed due to error.", "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
            e.Handled = true;
        }

        /// <summary>
        /// Same flow as pdfReport_Click but with the HTML report producer and an .html file filter.
        /// </summary>
        private void htmlReport_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                MatchResults matchResults = new MatchResults(match);
                BasicRaportProducerBase producer = new HTMLBasicRaportProducer(match, matchResults);
                ProduceBasicRaport(producer, "HTML files (*.html)|*.html", "html");
            }
            catch (Exception ex)
            {
                MessageBox.Show("Export failed due to error.", "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
            e.Handled = true;
        }

        /// <summary>
        /// Same flow as pdfReport_Click but with the XML report producer and an .xml file filter.
        /// </summary>
        private void xmlReport_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                MatchResults matchResults = new MatchResults(match);
                BasicRaportProducerBase producer = new XMLBasicRaportProducer(match, matchResults);
                ProduceBasicRaport(producer, "XML files (*.xml)|*.xml", "xml");
            }
            catch (Exception ex)
            {
                MessageBox.Show("Export failed due to error.", "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
            e.Handled = true;
        }

        /// <summary>
        /// Asks for a target file named like saved matches, then lets the producer write the report
        /// into the opened stream. Write errors are reported here, so callers only see errors
        /// raised while constructing the producer.
        /// </summary>
        private void ProduceBasicRaport(BasicRaportProducerBase producer, string fileFilter, string extension)
        {
            // Generate file name
            char[] cs = match.name.ToCharArray();
            StringBuilder sb = new StringBuilder(match.date.ToString("yyyy-MM-dd_"));
            foreach (char c in cs)
            {
                if (Char.IsLetterOrDigit(c))
                {
                    sb.Append(c);
                }
            }

            // Save file dialog
            SaveFileDialog saveFileDialog = new SaveFileDialog();
            saveFileDialog.RestoreDirectory = true;
            saveFileDialog.AddExtension = true;
            saveFileDialog.CheckPathExists = true;
            saveFileDialog.CreatePrompt = false;
            saveFileDialog.OverwritePrompt = true;
            saveFileDialog.ValidateNames = true;
            saveFileDialog.Filter = fileFilter;
            // DefaultExt receives the whole filter string, and the proposed file name already
            // carries the extension argument.
            saveFileDialog.DefaultExt = fileFilter;
            saveFileDialog.FileName = saveFileDialog.InitialDirectory + sb.ToString() + "." + extension;
            bool? result = saveFileDialog.ShowDialog(this);

            if (result.HasValue && result.Value)
            {
                Stream stream = null;
                try
                {
                    stream = saveFileDialog.OpenFile();
                    // The producer writes into the stream, and the finally block closes the stream
                    // afterwards.
                    producer.Save(stream);
                }
                catch (Exception e)
                {
                    MessageBox.Show("Export failed due to IO error.", "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
                }
                finally
                {
                    if (stream != null)
                    {
                        stream.Close();
                    }
                }
            }
        }

        /// <summary>
        /// Copies every change to the match name straight into the model. The name therefore never
        /// has to be committed before saving.
        /// </summary>
        private void matchName_TextChanged(object sender, TextChangedEventArgs e)
        {
            TextBox textBox = (TextBox)sender;
            match.name = textBox.Text;
            e.Handled = true;
        }

        /// <summary>
        /// The date is committed only when the box loses focus, and only when it parses.
        /// </summary>
        private void matchDate_LostFocus(object sender, RoutedEventArgs e)
        {
            TextBox textBox = (TextBox)sender;
            DateTime dateTime;
            // Requires the exact day.month.four-digit-year pattern, with one or two digits for day
            // and month. A two-digit year is rejected.
            if (DateTime.TryParseExact(textBox.Text, "d.M.yyyy", null, DateTimeStyles.AssumeLocal, out dateTime))
            {
                match.date = dateTime;
            }
            else
            {
                // After a rejected date the box keeps the typed text while the match keeps its
                // previous date.
                MessageBox.Show("Match date invalid.");
            }
            e.Handled = true;
        }

        /// <summary>
        /// Adds the person to the match unless the same person is already in the list, so adding
        /// twice has no effect.
        /// </summary>
        private void AddCompetitor(Person person)
        {
            if (!match.persons.Contains(person))
            {
                match.persons.Add(person);
            }
        }

        /// <summary>
        /// Removes a person from the match and, when asked, deletes that person's results in every
        /// stage, matching them by id.
        /// </summary>
        private void RemoveCompetitor(Person person, bool removeExistingResults)
        {
            if (removeExistingResults)
            {
                foreach (Stage stage in match.stages)
                {
                    for (int i = 0; i < stage.results.Count; i++)
                    {
                        Result result = stage.results[i];
                        if (result.person.id == person.id)
                        {
                            stage.results.Remove(result);
                            // Removing shifts the later results down one place, so the index steps
                            // back to test the element that moved into this slot.
                            i--;
                        }
                    }
                }
            }
            // When results are kept, they stay in their stages and still name this person,
            // although the person is gone from the competitor list.
            match.persons.Remove(person);
        }

        private void addCompetitor_Click(object sender, RoutedEventArgs e)
        {
            // A new competitor has the next free id, an empty name, the default division and major
            // set to false.
            Person person = new Person(nextCompetitorId++, "", defaultDivision, false);
            AddCompetitor(person);
            UIAddCompetitor(person);
            e.Handled = true;
        }

        /// <summary>
        /// Imports competitors from a CSV file through Person.LoadPersons. Every accepted person
        /// gets a new id and is added to both the model and the grid.
        /// </summary>
        private void importCompetitorsCSV_Click(object sender, RoutedEventArgs e)
        {
            // Open file dialog
            OpenFileDialog openFileDialog = new OpenFileDialog();
            openFileDialog.RestoreDirectory = true;
            openFileDialog.AddExtension = true;
            openFileDialog.CheckPathExists = true;
            openFileDialog.ValidateNames = true;
            openFileDialog.CheckFileExists = true;
            openFileDialog.Multiselect = false;
            openFileDialog.Filter = "CSV files (*.csv)|*.csv";
            openFileDialog.DefaultExt = "CSV files (*.csv)|*.csv";
            bool? result = openFileDialog.ShowDialog(this);

            Stream stream = null;
            try
            {
                if (result.HasValue && result.Value)
                {
                    stream = openFileDialog.OpenFile();
                    List<Person> persons = Person.LoadPersons(new StreamReader(stream));
                    if (persons == null || persons.Count == 0)
                    {
                        MessageBox.Show("No persons found from file or invalid input. Load cancelled.", "Load error.", MessageBoxButton.OK, MessageBoxImage.Hand);
                        // The finally block still closes the stream on this early return.
                        return;
                    }

                    foreach (Person person in persons)
                    {
                        foreach (string division in Person.divisionNames)
                        {
                            // Only people whose division exactly matches an entry of
                            // Person.divisionNames are imported. Others are skipped without
                            // notice.
                            if (division.Equals(person.division))
                            {
                                // Ids in the file are ignored and replaced by fresh ones from the
                                // counter, so imported people never collide with existing
                                // competitors.
                                person.id = nextCompetitorId++;
                                AddCompetitor(person);
                                UIAddCompetitor(person);
                                break;
                            }
                        }
                    }
                }
            }
            catch (Exception f)
            {
                MessageBox.Show("Load failed due to error in CSV.", "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
            finally
            {
                if (stream != null)
                {
                    stream.Close();
                }
            }
        }

        /// <summary>
        /// Same import flow as the CSV version, but the people are parsed from an XML reader over
        /// the chosen file.
        /// </summary>
        private void importCompetitorsXML_Click(object sender, RoutedEventArgs e)
        {
            // Open file dialog
            OpenFileDialog openFileDialog = new OpenFileDialog();
            openFileDialog.RestoreDirectory = true;
            openFileDialog.AddExtension = true;
            openFileDialog.CheckPathExists = true;
            openFileDialog.ValidateNames = true;
            openFileDialog.CheckFileExists = true;
            openFileDialog.Multiselect = false;
            openFileDialog.Filter = "XML files (*.xml)|*.xml";
            openFileDialog.DefaultExt = "XML files (*.xml)|*.xml";
            bool? result = openFileDialog.ShowDialog(this);

            Stream stream = null;
            try
            {
                if (result.HasValue && result.Value)
                {
                    XmlReaderSettings xmlSettings = new XmlReaderSettings();
                    xmlSettings.CloseInput = false;
                    xmlSettings.IgnoreComments = true;
                    xmlSettings.IgnoreWhitespace = true;
                    xmlSettings.ValidationType = ValidationType.None;
                    xmlSettings.ValidationFlags = System.Xml.Schema.XmlSchemaValidationFlags.None;
                    stream = openFileDialog.OpenFile();
                    XmlReader reader = XmlReader.Create(stream, xmlSettings);
                    // The reader does not close the stream because CloseInput is false. The
                    // finally block closes it instead.
                    List<Person> persons = Person.LoadPersons(reader);
                    if (persons == null || persons.Count == 0)
                    {
                        MessageBox.Show("No persons found from file or invalid input. Load cancelled.", "Load error.", MessageBoxButton.OK, MessageBoxImage.Hand);
                        return;
                    }

                    foreach (Person person in persons)
                    {
                        foreach (string division in Person.divisionNames)
                        {
                            if (division.Equals(person.division))
                            {
                                person.id = nextCompetitorId++;
                                AddCompetitor(person);
                                UIAddCompetitor(person);
                                break;
                            }
                        }
                    }
                }
            }
            catch (Exception f)
            {
                MessageBox.Show("Load failed due to error in XML.", "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
            finally
            {
                if (stream != null)
                {
                    stream.Close();
                }
            }
        }

        /// <summary>
        /// Clears the competitor grid down to its header row (row 0) and starts a new competitors
        /// list that matches it.
        /// </summary>
        private void UIResetCompetitors()
        {
            competitorsGrid.Children.Clear();
            competitorsGrid.Children.Add(UIMakeHeaderLabel(0, 0, "Id", HorizontalAlignment.Left, VerticalAlignment.Center));
            competitorsGrid.Children.Add(UIMakeHeaderLabel(0, 1, "Name", HorizontalAlignment.Left, VerticalAlignment.Center));
            competitorsGrid.Children.Add(UIMakeHeaderLabel(0, 2, "Class", HorizontalAlignment.Left, VerticalAlignment.Center));
            competitorsGrid.Children.Add(UIMakeHeaderLabel(0, 3, "Major", HorizontalAlignment.Center, VerticalAlignment.Center));
            competitorsGrid.Children.Add(UIMakeHeaderLabel(0, 4, "Delete", HorizontalAlignment.Center, VerticalAlignment.Center));
            competitorsGrid.RowDefinitions.Clear();
            RowDefinition rd = new RowDefinition();
            rd.Height = GridLength.Auto;
            competitorsGrid.RowDefinitions.Add(rd);
            // A new list is needed so that competitors indices line up with grid rows again,
            // starting at row 1.
            competitors = new List<Competitor>();
        }

        /// <summary>
        /// Adds one grid row of editors for a person: id label, name box, division combo, major
        /// check box and remove button. A Competitor object ties them to the person.
        /// </summary>
        private void UIAddCompetitor(Person person)
        {
            Competitor competitor = new Competitor();
            competitors.Add(competitor);
            // The new row index equals the current row count. With only the header present, the
            // first competitor goes to row 1.
            int row = competitorsGrid.RowDefinitions.Count;
            RowDefinition rd = new RowDefinition();
            rd.Height = GridLength.Auto;
            competitorsGrid.RowDefinitions.Add(rd);

            Label idLabel = UIMakeLabel(row, 0, "" + person.id, HorizontalAlignment.Left, VerticalAlignment.Center);

            TextBox nameTextBox = new TextBox();
            Grid.SetRow(nameTextBox, row);
            Grid.SetColumn(nameTextBox, 1);
            nameTextBox.Margin = new Thickness(2.0);
            // Each control's Tag points to the shared Competitor, which is how the row handlers
            // find the person they edit.
            nameTextBox.Tag = competitor;
            nameTextBox.Text = person.name;
            // The handler is attached after Text is set, so filling in the initial name does not
            // write back into the model.
            nameTextBox.TextChanged += new TextChangedEventHandler(nameTextBox_TextChanged);

            ComboBox divisionComboBox = new ComboBox();
            Grid.SetRow(divisionComboBox, row);
            Grid.SetColumn(divisionComboBox, 2);
            divisionComboBox.Margin = new Thickness(2.0);
            divisionComboBox.Tag = competitor;
            // The combo is not editable, so the division can only be one of the listed names.
            divisionComboBox.IsEditable = false;
            divisionComboBox.IsReadOnly = true;
            foreach (string division in Person.divisionNames)
            {
                ComboBoxItem cbi = new ComboBoxItem();
                cbi.Content = division;
                divisionComboBox.Items.Add(cbi);
                if (person.division.Equals(division))
                {
                    divisionComboBox.SelectedItem = cbi;
                }
            }
            // As with the name box, the handler is attached after the initial selection, so
            // building the row does not fire it.
            divisionComboBox.SelectionChanged += new SelectionChangedEventHandler(divisionComboBox_SelectionChanged);

            CheckBox majorCheckBox = new CheckBox();
            Grid.SetRow(majorCheckBox, row);
            Grid.SetColumn(majorCheckBox, 3);
            majorCheckBox.VerticalAlignment = VerticalAlignment.Center;
            majorCheckBox.HorizontalAlignment = HorizontalAlignment.Center;
            majorCheckBox.Tag = competitor;
            majorCheckBox.IsChecked = person.major;
            // Click fires only for user clicks, not when IsChecked is set in code, so the initial
            // value above does not write back.
            majorCheckBox.Click += new RoutedEventHandler(majorCheckBox_Click);

            Button removeButton = new Button();
            Grid.SetRow(removeButton, row);
            Grid.SetColumn(removeButton, 4);
            removeButton.VerticalAlignment = VerticalAlignment.Center;
            removeButton.HorizontalAlignment = HorizontalAlignment.Center;
            removeButton.BorderBrush = Brushes.Transparent;
            removeButton.Background = Brushes.Transparent;
            Image removeButtonImageElement = new Image();
            removeButtonImageElement.Source = removeButtonImage;
            removeButton.Content = removeButtonImageElement;
            removeButton.Width = 20;
            removeButton.Height = 20;
            // The remove button is tied to the row by the same Tag, so deleteButton_Click can find
            // the whole Competitor.
            removeButton.Tag = competitor;
            removeButton.Click += new RoutedEventHandler(deleteButton_Click);

            competitor.person = person;
            competitor.idLabel = idLabel;
            competitor.nameTextBox = nameTextBox;
            competitor.divisionComboBox = divisionComboBox;
            competitor.majorCheckBox = majorCheckBox;
            competitor.removeButton = removeButton;

            competitorsGrid.Children.Add(idLabel);
            competitorsGrid.Children.Add(nameTextBox);
            competitorsGrid.Children.Add(divisionComboBox);
            competitorsGrid.Children.Add(majorCheckBox);
            competitorsGrid.Children.Add(removeButton);
        }

        /// <summary>
        /// Takes a competitor's controls out of the grid and moves every later row up one place,
        /// keeping the competitors list in step with the grid rows.
        /// </summary>
        private void UIRemoveCompetitor(Competitor competitor)
        {
            int competitorRowIndex = competitors.IndexOf(competitor);
            // The count is taken before the removal, so the loop below covers every row after the
            // removed one.
            int competitorCount = competitors.Count;
            if (competitorRowIndex == -1)
            {
                // Competitor missing from GUI, that is impossible.
                return;
            }

            competitorsGrid.Children.Remove(competitor.idLabel);
            competitorsGrid.Children.Remove(competitor.nameTextBox);
            competitorsGrid.Children.Remove(competitor.divisionComboBox);
            competitorsGrid.Children.Remove(competitor.majorCheckBox);
            competitorsGrid.Children.Remove(competitor.removeButton);
            // Moves each later row up one place. Removing the second of four competitors, for
            // example, moves grid rows 3 and 4 to rows 2 and 3.
            for (int i = competitorRowIndex + 1; i < competitorCount; i++)
            {
                Competitor c = competitors[i];
                int row = Grid.GetRow(c.idLabel);
                Grid.SetRow(c.idLabel, row - 1);
                Grid.SetRow(c.nameTextBox, row - 1);
                Grid.SetRow(c.divisionComboBox, row - 1);
                Grid.SetRow(c.majorCheckBox, row - 1);
                Grid.SetRow(c.removeButton, row - 1);
            }
            // After the shift the last row definition is empty, so that one is dropped rather than
            // the removed row's own definition.
            competitorsGrid.RowDefinitions.RemoveAt(competitorsGrid.RowDefinitions.Count - 1);
            competitors.Remove(competitor);
        }

        /// <summary>
        /// Asks whether to delete the competitor's results as well. Yes removes them, No keeps them
        /// in the stages, and Cancel, the default, aborts the deletion.
        /// </summary>
        private void deleteButton_Click(object sender, RoutedEventArgs e)
        {
            // Remove any existing results using the competitor
            MessageBoxResult result = MessageBox.Show("Remove any existing competitor results?", "Remove results?", MessageBoxButton.YesNoCancel, MessageBoxImage.Question, MessageBoxResult.Cancel);
            if (result == MessageBoxResult.Cancel)
            {
                return;
            }
            Button removeButton = (Button)sender;
            Competitor competitor = (Competitor)(removeButton.Tag);
            // The model is updated before the grid, and both use the Competitor found through the
            // button's Tag.
            RemoveCompetitor(competitor.person, result == MessageBoxResult.Yes);
            UIRemoveCompetitor(competitor);
            e.Handled = true;
        }

        /// <summary>
        /// Stores the check box state in the person. A null state is stored as false.
        /// </summary>
        private void majorCheckBox_Click(object sender, RoutedEventArgs e)
        {
            CheckBox majorCheckBox = (CheckBox)sender;
            Competitor competitor = (Competitor)(majorCheckBox.Tag);
            competitor.person.major = majorCheckBox.IsChecked.HasValue ? majorCheckBox.IsChecked.Value : false;
            e.Handled = true;
        }

        /// <summary>
        /// Stores the selected division name as the person's division. The name is the text of the
        /// chosen ComboBoxItem.
        /// </summary>
        private void divisionComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ComboBox divisionComboBox = (ComboBox)sender;
            Competitor competitor = (Competitor)(divisionComboBox.Tag);
            competitor.person.division = (String)(((ComboBoxItem)divisionComboBox.SelectedItem).Content);
            e.Handled = true;
        }

        /// <summary>
        /// Copies each change of the name box straight into the person.
        /// </summary>
        private void nameTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            TextBox personTextBox = (TextBox)sender;
            Competitor competitor = (Competitor)(personTextBox.Tag);
            competitor.person.name = personTextBox.Text;
            e.Handled = true;
        }

        /// <summary>
        /// Stores the stage name on every change. Only events raised by stageName itself are
        /// handled.
        /// </summary>
        private void stageName_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (sender != stageName)
            {
                return;
            }
            if (match.stages.Count > stageIndex)
            {
                Stage stage = match.stages[stageIndex];
                TextBox stageNameTextBox = (TextBox)sender;
                stage.name = stageNameTextBox.Text;
            }
            e.Handled = true;
        }

        /// <summary>
        /// Parses the shot count on each change, stores it, and recalculates the maximum points
        /// from it.
        /// </summary>
        private void stageShots_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (sender != stageShots)
            {
                return;
            }
            if (match.stages.Count > stageIndex)
            {
                Stage stage = match.stages[stageIndex];
                TextBox stageShotsTextBox = (TextBox)sender;
                int shots = 0;
                if (int.TryParse(stageShotsTextBox.Text, out shots))
                {
                    stage.shots = shots;
                }
                else if (stageShotsTextBox.Text.Trim().Length == 0)
                {
                    stage.shots = 0;
                }
                else
                {
                    // Text that neither parses nor is blank is replaced by the stored value. That
                    // assignment raises this handler again with valid text.
                    stageShotsTextBox.Text = stage.shots.ToString();
                }
                // Maximum points are always reset to five per shot, so 12 shots give 60. An
                // earlier manual entry in stageMaxPoints is overwritten.
                stage.maxPoints = stage.shots * 5;
                stageMaxPoints.Text = "" + stage.maxPoints;
            }
            e.Handled = true;
        }

        /// <summary>
        /// Uses the same parse, blank-to-zero and revert rules as stageShots_TextChanged, but for
        /// maximum points, and leaves the shot count alone.
        /// </summary>
        private void stageMaxPoints_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (sender != stageMaxPoints)
            {
                return;
            }
            if (match.stages.Count > stageIndex)
            {
                Stage stage = match.stages[stageIndex];
                TextBox stageMaxPointsTextBox = (TextBox)sender;
                int maxPoints = 0;
                if (int.TryParse(stageMaxPointsTextBox.Text, out maxPoints))
                {
                    stage.maxPoints = maxPoints;
                }
                else if (stageMaxPointsTextBox.Text.Trim().Length == 0)
                {
                    stage.maxPoints = 0;
                }
                else
                {
                    stageMaxPointsTextBox.Text = stage.maxPoints.ToString();
                }
            }
            e.Handled = true;
        }

        /// <summary>
        /// Stores the text of the newly selected stage type in the shown stage.
        /// </summary>
        private void stageType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (sender != stageType)
            {
                return;
            }
            if (match.stages.Count > stageIndex)
            {
                Stage stage = match.stages[stageIndex];
                // The first added item is the newly selected entry.
                ComboBoxItem stageTypeItem = (ComboBoxItem)e.AddedItems[0];
                stage.type = stageTypeItem.Content.ToString();
            }
            e.Handled = true;
        }

        /// <summary>
        /// Blocks any piece of typed text that is not an integer on its own. Digits pass, while
        /// signs, spaces and letters are stopped.
        /// </summary>
        private void integer_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            int i;
            if (!int.TryParse(e.Text, out i))
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// Steps back one stage, staying at the first one. Empty results are added for any
        /// competitor missing from that stage before the grid is redrawn.
        /// </summary>
        private void previousStage_Click(object sender, RoutedEventArgs e)
        {
            if (stageIndex > 0)
            {
                stageIndex--;
            }
            RefreshStageCompetitors();
            UIRefreshStage();
            e.Handled = true;
        }

        /// <summary>
        /// Advances one stage. At the last stage it offers to append a new one, and refusing leaves
        /// everything as it was.
        /// </summary>
        private void nextStage_Click(object sender, RoutedEventArgs e)
        {
            bool toNew = false;
            // True exactly when the shown stage is the last one in the list.
            if (stageIndex + 1 == match.stages.Count)
            {
                // Already at end, propose new stage
                if (MessageBox.Show("Already at the end of stages, create a new one?", "Create stage?", MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes)
                {
                    return;
                }
                // The new stage is appended before the index moves, so stageIndex + 1 points at
                // it.
                match.stages.Add(new Stage(nextStageId, "Stage " + nextStageId++, 0, 0, Stage.stageTypes[0], new List<Result>()));
                toNew = true;
            }
            stageIndex++;
            RefreshStageCompetitors();
            UIRefreshStage();
            if (toNew)
            {
                // After creating a stage, focus goes to its name with the text selected, so typing
                // replaces "Stage N" at once.
                stageName.Focus();
                stageName.SelectAll();
            }
            e.Handled = true;
        }

        /// <summary>
        /// Appends a default stage, shows it, and selects its name for renaming. Unlike
        /// nextStage_Click, it never asks first.
        /// </summary>
        private void newStage_Click(object sender, RoutedEventArgs e)
        {
            match.stages.Add(new Stage(nextStageId, "Stage " + nextStageId++, 0, 0, Stage.stageTypes[0], new List<Result>()));
            stageIndex = match.stages.Count - 1;
            RefreshStageCompetitors();
            UIRefreshStage();
            stageName.Focus();
            stageName.SelectAll();
            e.Handled = true;
        }

        /// <summary>
        /// Deletes the shown stage and its results after confirmation. No is the default answer.
        /// </summary>
        private void deleteStage_Click(object sender, RoutedEventArgs e)
        {
            if (MessageBox.Show("Are you sure you want to remove stage and all results in it? There is no undo!", "Confirm delete.", MessageBoxButton.YesNo, MessageBoxImage.Exclamation, MessageBoxResult.No) == MessageBoxResult.Yes)
            {
                if (stageIndex == 0 && match.stages.Count == 1) // Only first stage MUST exist.
                {
                    match.stages.Clear();
                    // The only stage is replaced by a fresh one with the next id. Deleting a lone
                    // "Stage 1", for example, leaves "Stage 2".
                    match.stages.Add(new Stage(nextStageId, "Stage " + nextStageId++, 0, 0, Stage.stageTypes[0], new List<Result>()));
                }
                else
                {
                    match.stages.RemoveAt(stageIndex);
                    // Keeps the index in range. Deleting the last of three stages (index 2) shows
                    // the new last one (index 1), while deleting a middle stage shows the one that
                    // moved into its place.
                    stageIndex = Math.Min(stageIndex, match.stages.Count - 1);
                }
                RefreshStageCompetitors();
                UIRefreshStage();
            }
            e.Handled = true;
        }

        /// <summary>
        /// Clears the stage grid down to its thirteen header columns (0 to 12) and starts a
        /// matching new stageResults list.
        /// </summary>
        private void UIResetStageResults()
        {
            stageResultsGrid.Children.Clear();
            stageResultsGrid.Children.Add(UIMakeHeaderLabel(0, 0, "Competitor", HorizontalAlignment.Left, VerticalAlignment.Center));
            stageResultsGrid.Children.Add(UIMakeHeaderLabel(0, 1, "Time", HorizontalAlignment.Left, VerticalAlignment.Center));
            stageResultsGrid.Children.Add(UIMakeHeaderLabel(0, 2, "Result", HorizontalAlignment.Left, VerticalAlignment.Center));
            stageResultsGrid.Children.Add(UIMakeHeaderLabel(0, 3, "Shots", HorizontalAlignment.Center, VerticalAlignment.Center));
            stageResultsGrid.Children.Add(UIMakeHeaderLabel(0, 4, "A", HorizontalAlignment.Center, VerticalAlignment.Center));
            stageResultsGrid.Children.Add(UIMakeHeaderLabel(0, 5, "C", HorizontalAlignment.Center, VerticalAlignment.Center));
            stageResultsGrid.Children.Add(UIMakeHeaderLabel(0, 6, "D", HorizontalAlignment.Center, VerticalAlignment.Center));
            stageResultsGrid.Children.Add(UIMakeHeaderLabel(0, 7, "Miss", HorizontalAlignment.Center, VerticalAlignment.Center));
            stageResultsGrid.Children.Add(UIMakeHeaderLabel(0, 8, "N/S", HorizontalAlignment.Center, VerticalAlignment.Center));
            stageResultsGrid.Children.Add(UIMakeHeaderLabel(0, 9, "Plate", HorizontalAlignment.Center, VerticalAlignment.Center));
            stageResultsGrid.Children.Add(UIMakeHeaderLabel(0, 10, "Proc", HorizontalAlignment.Center, VerticalAlignment.Center));
            stageResultsGrid.Children.Add(UIMakeHeaderLabel(0, 11, "Pts", HorizontalAlignment.Center, VerticalAlignment.Center));
            stageResultsGrid.Children.Add(UIMakeHeaderLabel(0, 12, "HF", HorizontalAlignment.Center, VerticalAlignment.Center));
            stageResultsGrid.RowDefinitions.Clear();
            RowDefinition rd = new RowDefinition();
            rd.Height = GridLength.Auto;
            stageResultsGrid.RowDefinitions.Add(rd);
            stageResults = new List<StageResult>();
        }

        /// <summary>
        /// Adds one grid row for a result: competitor label, time and score text boxes, and labels
        /// for the counts, points and hit factor derived from the score.
        /// </summary>
        private void UIAddStageResult(Result result)
        {
            StageResult stageResult = new StageResult();
            stageResults.Add(stageResult);

            stageResult.result = result;
            // The row index equals the current row count, so the first result sits directly under
            // the header row.
            int row = stageResultsGrid.RowDefinitions.Count;
            RowDefinition rd = new RowDefinition();
            rd.Height = GridLength.Auto;
            stageResultsGrid.RowDefinitions.Add(rd);

            // Major competitors are marked with " (M)" after their name.
            stageResult.competitor = UIMakeLabel(row, 0, result.person.name + (result.person.major ? " (M)" : ""), HorizontalAlignment.Left, VerticalAlignment.Center);

            stageResult.time = new TextBox();
            Grid.SetRow(stageResult.time, row);
            Grid.SetColumn(stageResult.time, 1);
            // A zero time stands for "not entered" and is shown as an empty box.
            stageResult.time.Text = result.time == 0 ? "" : FormatUtil.FormatTime(result.time);
            stageResult.time.Margin = new Thickness(2.0);
            stageResult.time.Tag = stageResult;
            stageResult.time.PreviewTextInput += new TextCompositionEventHandler(timeTextBox_PreviewTextInput);
            stageResult.time.LostFocus += new RoutedEventHandler(timeTextBox_LostFocus);
            // Both key down and key up go to the same handler, which swallows the space key.
            stageResult.time.PreviewKeyDown += new KeyEventHandler(timeTextBox_PreviewKeyDownUp);
            stageResult.time.PreviewKeyUp += new KeyEventHandler(timeTextBox_PreviewKeyDownUp);

            stageResult.resultText = new TextBox();
            Grid.SetRow(stageResult.resultText, row);
            Grid.SetColumn(stageResult.resultText, 2);
            stageResult.resultText.Text = result.score.scoreString;
            stageResult.resultText.Margin = new Thickness(2.0);
            stageResult.resultText.Tag = stageResult;
            stageResult.resultText.PreviewTextInput += new TextCompositionEventHandler(score_PreviewTextInput);
            // The score box has three handlers: character filtering, live recount on every change,
            // and normalisation on leaving.
            stageResult.resultText.TextChanged += new TextChangedEventHandler(resultTextBox_TextChanged);
            stageResult.resultText.LostFocus += new RoutedEventHandler(resultTextBox_LostFocus);

            // Without a score string every derived column shows "-". Otherwise the counts come
            // from the Score object, and points and hit factor from PointCalculator.
            if (result.score.scoreString.Length > 0)
            {
                stageResult.shots = UIMakeLabel(row, 3, "" + result.score.shots, HorizontalAlignment.Center, VerticalAlignment.Center);
                stageResult.a = UIMakeLabel(row, 4, "" + result.score.a, HorizontalAlignment.Center, VerticalAlignment.Center);
                stageResult.c = UIMakeLabel(row, 5, "" + result.score.c, HorizontalAlignment.Center, VerticalAlignment.Center);
                stageResult.d = UIMakeLabel(row, 6, "" + result.score.d, HorizontalAlignment.Center, VerticalAlignment.Center);
                stageResult.miss = UIMakeLabel(row, 7, "" + result.score.m, HorizontalAlignment.Center, VerticalAlignment.Center);
                stageResult.ns = UIMakeLabel(row, 8, "" + result.score.n, HorizontalAlignment.Center, VerticalAlignment.Center);
                stageResult.plate = UIMakeLabel(row, 9, "" + result.score.l, HorizontalAlignment.Center, VerticalAlignment.Center);
                stageResult.proc = UIMakeLabel(row, 10, "" + result.score.p, HorizontalAlignment.Center, VerticalAlignment.Center);
                stageResult.pts = UIMakeLabel(row, 11, "" + PointCalculator.CalculatePoints(result.person, result.score), HorizontalAlignment.Center, VerticalAlignment.Center);
                stageResult.hf = UIMakeLabel(row, 12, "" + FormatUtil.FormatPoints(PointCalculator.CalculateHitFactor(result)), HorizontalAlignment.Left, VerticalAlignment.Center);
            }
            else
            {
                stageResult.shots = UIMakeLabel(row, 3, "-", HorizontalAlignment.Center, VerticalAlignment.Center);
                stageResult.a = UIMakeLabel(row, 4, "-", HorizontalAlignment.Center, VerticalAlignment.Center);
                stageResult.c = UIMakeLabel(row, 5, "-", HorizontalAlignment.Center, VerticalAlignment.Center);
                stageResult.d = UIMakeLabel(row, 6, "-", HorizontalAlignment.Center, VerticalAlignment.Center);
                stageResult.miss = UIMakeLabel(row, 7, "-", HorizontalAlignment.Center, VerticalAlignment.Center);
                stageResult.ns = UIMakeLabel(row, 8, "-", HorizontalAlignment.Center, VerticalAlignment.Center);
                stageResult.plate = UIMakeLabel(row, 9, "-", HorizontalAlignment.Center, VerticalAlignment.Center);
                stageResult.proc = UIMakeLabel(row, 10, "-", HorizontalAlignment.Center, VerticalAlignment.Center);
                stageResult.pts = UIMakeLabel(row, 11, "-", HorizontalAlignment.Center, VerticalAlignment.Center);
                stageResult.hf = UIMakeLabel(row, 12, "-", HorizontalAlignment.Left, VerticalAlignment.Center);
            }

            stageResultsGrid.Children.Add(stageResult.competitor);
            stageResultsGrid.Children.Add(stageResult.time);
            stageResultsGrid.Children.Add(stageResult.resultText);
            stageResultsGrid.Children.Add(stageResult.shots);
            stageResultsGrid.Children.Add(stageResult.a);
            stageResultsGrid.Children.Add(stageResult.c);
            stageResultsGrid.Children.Add(stageResult.d);
            stageResultsGrid.Children.Add(stageResult.miss);
            stageResultsGrid.Children.Add(stageResult.ns);
            stageResultsGrid.Children.Add(stageResult.plate);
            stageResultsGrid.Children.Add(stageResult.proc);
            stageResultsGrid.Children.Add(stageResult.pts);
            stageResultsGrid.Children.Add(stageResult.hf);
        }

        /// <summary>
        /// Stores the score text on every keystroke and refreshes the derived labels from the
        /// Score. An empty string switches them back to "-".
        /// </summary>
        private void resultTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            TextBox resultTextBox = (TextBox)sender;
            StageResult stageResult = (StageResult)(resultTextBox.Tag);
            // The counts are read back from the score after the string is assigned, so they always
            // match the text just typed.
            stageResult.result.score.scoreString = resultTextBox.Text;
            if (stageResult.result.score.scoreString.Length > 0)
            {
                stageResult.shots.Content = "" + stageResult.result.score.shots;
                stageResult.a.Content = "" + stageResult.result.score.a;
                stageResult.c.Content = "" + stageResult.result.score.c;
                stageResult.d.Content = "" + stageResult.result.score.d;
                stageResult.miss.Content = "" + stageResult.result.score.m;
                stageResult.ns.Content = "" + stageResult.result.score.n;
                stageResult.plate.Content = "" + stageResult.result.score.l;
                stageResult.proc.Content = "" + stageResult.result.score.p;
                stageResult.pts.Content = "" + PointCalculator.CalculatePoints(stageResult.result.person, stageResult.result.score);
                stageResult.hf.Content = "" + FormatUtil.FormatPoints(PointCalculator.CalculateHitFactor(stageResult.result));
            }
            else
            {
                stageResult.shots.Content = "-";
                stageResult.a.Content = "-";
                stageResult.c.Content = "-";
                stageResult.d.Content = "-";
                stageResult.miss.Content = "-";
                stageResult.ns.Content = "-";
                stageResult.plate.Content = "-";
                stageResult.proc.Content = "-";
                stageResult.pts.Content = "-";
                stageResult.hf.Content = "-";
            }
            e.Handled = true;
        }

        /// <summary>
        /// On leaving the score box it normalises the score text and compares the shot count with
        /// the stage. It then writes a backup.
        /// </summary>
        private void resultTextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            TextBox resultTextBox = (TextBox)sender;
            StageResult stageResult = (StageResult)(resultTextBox.Tag);
            stageResult.result.score.scoreString = resultTextBox.Text;
            // The normalised string is written back into the box, which raises TextChanged and
            // refreshes the derived labels once more.
            stageResult.result.score.FormatScoreString();
            resultTextBox.Text = stageResult.result.score.scoreString;

            if (match.stages.Count > stageIndex && stageResult.result.score.shots != 0)
            {
                // A stage with no shot count takes it from the first scored result. A result
                // showing 10 shots, for example, sets the stage to 10 shots and 50 maximum points.
                if (match.stages[stageIndex].shots == 0)
                {
                    match.stages[stageIndex].shots = stageResult.result.score.shots;
                    stageShots.Text = "" + match.stages[stageIndex].shots;
                    match.stages[stageIndex].maxPoints = match.stages[stageIndex].shots * 5;
                    stageMaxPoints.Text = "" + match.stages[stageIndex].maxPoints;
                }
                else if (match.stages[stageIndex].shots != stageResult.result.score.shots)
                {
                    // A shot count that differs from the stage's is flagged in red on the shots
                    // label and with a tinted score box. A matching count resets both colours.
                    stageResult.shots.Foreground = Brushes.Red;
                    stageResult.resultText.Background = Brushes.MistyRose;
                }
                else
                {
                    stageResult.shots.Foreground = Brushes.Black;
                    stageResult.resultText.Background = Brushes.White;
                }
            }

            // Make a backup of match data when user has entered result on spot information in.
            if (makeBackups)
            {
                // Every committed score leads to a backup, so typed results are kept on disk.
                MakeBackup();
            }
        }

        /// <summary>
        /// Commits a time when its box loses focus. It accepts an empty box as zero and either a
        /// period or a comma as decimal separator.
        /// </summary>
        private void timeTextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            TextBox timeTextBox = (TextBox)sender;
            StageResult stageResult = (StageResult)(timeTextBox.Tag);
            double t = 0.0;

            // An empty box leaves t at 0. AllowDecimalPoint permits digits and one decimal point
            // only, so signs, exponents and group separators make the parse fail.
            if (timeTextBox.Text.Length == 0 || double.TryParse(timeTextBox.Text, NumberStyles.AllowDecimalPoint, numberFormatPeriod, out t) || double.TryParse(timeTextBox.Text, NumberStyles.AllowDecimalPoint, numberFormatComma, out t))
            {
                stageResult.result.time = t;
                // The parsed value is reformatted for display, and zero again shows as an empty
                // box.
                timeTextBox.Text = stageResult.result.time == 0 ? "" : FormatUtil.FormatTime(stageResult.result.time);
                if (stageResult.result.score.scoreString.Length > 0)
                {
                    // Only the hit factor depends on time, so that is the only label refreshed,
                    // and only when a score exists.
                    stageResult.hf.Content = "" + FormatUtil.FormatPoints(PointCalculator.CalculateHitFactor(stageResult.result));
                }
            }
            else
            {
                // After a rejected time, the stored time and the invalid text in the box both stay
                // as they are.
                MessageBox.Show("Invalid time given for person.", "Invalid time.", MessageBoxButton.OK, MessageBoxImage.Exclamation);
            }
        }

        /// <summary>
        /// Lets only digits, comma and period into a time box. Anything else beeps and is dropped.
        /// </summary>
        private void timeTextBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            if (!("0".Equals(e.Text) || "1".Equals(e.Text) || "2".Equals(e.Text) || "3".Equals(e.Text) || "4".Equals(e.Text) || "5".Equals(e.Text) || "6".Equals(e.Text) || "7".Equals(e.Text) || "8".Equals(e.Text) || "9".Equals(e.Text) || ",".Equals(e.Text) || ".".Equals(e.Text)))
            {
                System.Media.SystemSounds.Beep.Play();
                e.Handled = true;
            }
        }

        /// <summary>
        /// Swallows the space key in time boxes on both key down and key up.
        /// </summary>
        private void timeTextBox_PreviewKeyDownUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Space)
            {
                // Beeping only on key down means one press gives one beep.
                if (e.IsDown)
                {
                    System.Media.SystemSounds.Beep.Play();
                }
                e.Handled = true;
            }
        }

        /// <summary>
        /// Filters score input. The letters a, c, d, m, n, p and l are inserted in upper case by
        /// hand, digits and spaces pass through as typed, and anything else beeps and is dropped.
        /// </summary>
        private void score_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            if ("a".Equals(e.Text, StringComparison.OrdinalIgnoreCase) || "c".Equals(e.Text, StringComparison.OrdinalIgnoreCase) || "d".Equals(e.Text, StringComparison.OrdinalIgnoreCase) || "m".Equals(e.Text, StringComparison.OrdinalIgnoreCase) || "n".Equals(e.Text, StringComparison.OrdinalIgnoreCase) || "p".Equals(e.Text, StringComparison.OrdinalIgnoreCase) || "l".Equals(e.Text, StringComparison.OrdinalIgnoreCase))
            {
                TextBox tb = (TextBox)sender;
                string text = tb.Text;
                int where = tb.CaretIndex;
                // Deletes the selected text first, as normal typing over a selection would, before
                // the letter is inserted.
                if (tb.SelectionLength > 0)
                {
                    if (tb.SelectionStart == 0)
                    {
                        text = text.Substring(tb.SelectionLength);
                    }
                    else if (tb.SelectionStart + tb.SelectionLength == text.Length)
                    {
                        text = text.Substring(0, tb.SelectionStart);
                    }
                    else
                    {
                        text = text.Substring(0, tb.SelectionStart) + text.Substring(tb.SelectionStart + tb.SelectionLength);
                    }
                }

                // Inserts the upper-case letter at the caret. For example, "AC" with the caret at
                // 1 and "d" typed becomes "ADC".
                if (where == 0)
                {
                    text = e.Text.ToUpper() + text;
                }
                else if (where == text.Length)
                {
                    text = text + e.Text.ToUpper();
                }
                else
                {
                    text = text.Substring(0, where) + e.Text.ToUpper() + text.Substring(where);
                }
                tb.Text = text;
                // The caret moves past the inserted letter. Marking the event handled stops the
                // lower-case original from being inserted as well.
                tb.CaretIndex = where + e.Text.Length;
                e.Handled = true;
            }
            else if (!("0".Equals(e.Text) || "1".Equals(e.Text) || "2".Equals(e.Text) || "3".Equals(e.Text) || "4".Equals(e.Text) || "5".Equals(e.Text) || "6".Equals(e.Text) || "7".Equals(e.Text) || "8".Equals(e.Text) || "9".Equals(e.Text)))
            {
                // A space returns without setting Handled, so the text box inserts it normally.
                if (" ".Equals(e.Text))
                {
                    return;
                }
                System.Media.SystemSounds.Beep.Play();
                e.Handled = true;
            }
        }

        /// <summary>
        /// Ensures the shown stage has a result for every competitor. Missing ones are added with
        /// an empty score and time 0, and existing results are never changed or removed.
        /// </summary>
        private void RefreshStageCompetitors()
        {
            if (match.stages.Count <= stageIndex)
            {
                return;
            }
            Stage stage = match.stages[stageIndex];
            // Collects the ids that already have a result, so each person is tested with one set
            // lookup.
            HashSet<int> personIds = new HashSet<int>();
            foreach (Result result in stage.results)
            {
                personIds.Add(result.person.id);
            }
            foreach (Person person in match.persons)
            {
                if (!personIds.Contains(person.id))
                {
                    // New results refer to the match's own Person objects, so later edits on the
                    // competitor tab show up in them.
                    stage.results.Add(new Result(person, new Score(), 0));
                }
            }
        }

        /// <summary>
        /// Parses the selected entry's Tag, which holds the plain offset, and applies it as the
        /// font size.
        /// </summary>
        private void settingsFontSize_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ComboBoxItem item = (ComboBoxItem)(e.AddedItems[0]);
            int size;
            if (int.TryParse(item.Tag.ToString(), out size))
            {
                UIFontSize(size);
            }
            e.Handled = true;
        }

        /// <summary>
        /// The entry's Tag holds the FontFamily itself, so it is applied without a lookup by name.
        /// </summary>
        private void settingsFont_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ComboBoxItem item = (ComboBoxItem)(e.AddedItems[0]);
            FontFamily ff = (FontFamily)item.Tag;
            UIFont(ff);
            e.Handled = true;
        }

        /// <summary>
        /// Applies bold or normal weight from the check box. A null state counts as not bold.
        /// </summary>
        private void settingsFontWeight_Click(object sender, RoutedEventArgs e)
        {
            CheckBox checkBox = (CheckBox)sender;
            UIFontWeight(checkBox.IsChecked.HasValue ? checkBox.IsChecked.Value : false);
            e.Handled = true;
        }

        private void settingsRecorder_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
        }

        private void settingsCalibrateRecorder_Click(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// When the tab selection changes, it writes a backup, records the selected tab's tag, and
        /// on the stage tab brings the stage's results up to date.
        /// </summary>
        private void mainTabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Before any match exists, tab changes do nothing at all, not even update tabId.
            if (match == null)
            {
                return;
            }

            // Make a backup of match data when user swaps to other tab.
            if (makeBackups)
            {
                MakeBackup();
            }

            // SelectionChanged bubbles, so changes in selectors inside the tabs also reach here.
            // tabId is always read from the tab control's current selection, and each such event
            // also writes a backup.
            TabControl tabControl = (TabControl)sender;
            TabItem item = (TabItem)tabControl.SelectedItem;
            // Tags are compared as strings: "1" is the stage tab, while "0", "8" and "9" need no
            // work.
            tabId = (string)item.Tag;
            if ("0".Equals(tabId))
            {
                // Info, nothing to do.
            }
            else if ("1".Equals(tabId))
            {
                // Stage, refresh stage persons
                RefreshStageCompetitors();
                UIRefreshStage();
            }
            else if ("8".Equals(tabId))
            {
                // Settings, nothing to do.
            }
            else if ("9".Equals(tabId))
            {
                // Help, nothing to do.
            }
            e.Handled = true;
        }

        /// <summary>
        /// Builds a grid label as UIMakeLabel does and makes it bold with a small margin above and
        /// below, for header rows.
        /// </summary>
        private Label UIMakeHeaderLabel(int row, int column, String text, HorizontalAlignment hAlign, VerticalAlignment vAlign)
        {
            Label label = UIMakeLabel(row, column, text, hAlign, vAlign);
            label.FontWeight = FontWeights.Bold;
            label.Margin = new Thickness(0, 2, 0, 2);
            return label;
        }

        /// <summary>
        /// Creates a label positioned at a grid cell. The caller must still add it to the grid's
        /// children.
        /// </summary>
        private Label UIMakeLabel(int row, int column, String text, HorizontalAlignment hAlign, VerticalAlignment vAlign)
        {
            Label label = new Label();
            Grid.SetRow(label, row);
            Grid.SetColumn(label, column);
            label.Content = text;
            label.HorizontalAlignment = hAlign;
            label.VerticalAlignment = vAlign;
            return label;
        }

        /// <summary>
        /// Writes the whole match as plain indented XML to one of numberOfBackups rotating files in
        /// the working directory. Errors are ignored.
        /// </summary>
        private void MakeBackup()
        {
            if (match == null)
            {
                return;
            }
            Stream stream = null;
            try
            {
                String filename = "backup" + backupNumber + ".xml";
                // The slot advances before writing. With three backups the files go backup0,
                // backup1, backup2, backup0 and so on, and a failed write still moves to the next
                // slot.
                backupNumber = (backupNumber + 1) % numberOfBackups;
                // FileMode.Create overwrites the old file in that slot. FileShare.Read lets other
                // programs read it while it is being written.
                stream = new FileStream(filename, FileMode.Create, FileAccess.ReadWrite, FileShare.Read);
                XmlWriterSettings settings = new XmlWriterSettings();
                settings.Indent = true;
                settings.OmitXmlDeclaration = true;
                settings.NewLineOnAttributes = false;
                // The stream is closed once in the finally block, and the explicit Flush makes
                // sure the XML is written out before that.
                settings.CloseOutput = false;
                XmlWriter writer = XmlWriter.Create(stream, settings);
                match.Save(writer);
                writer.Flush();
            }
            catch (Exception e)
            {
                // Backup failed, we might get nervous, but it just qonks.
            }
            finally
            {
                if (stream != null)
                {
                    stream.Close();
                }
            }
        }

        /// <summary>
        /// The previous and next stage shortcuts work only on the stage tab and once a match
        /// exists.
        /// </summary>
        private void PreviousStage_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.Handled = true;
            e.CanExecute = (match != null && "1".Equals(tabId));
        }

        /// <summary>
        /// Runs the button's click path for the shortcut so that behaviour matches clicking it.
        /// </summary>
        private void PreviousStage_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            e.Handled = true;
            // Moving focus to the button first makes any text box being edited lose focus, which
            // commits its time or score before the stage changes.
            previousStage.Focus();
            previousStage.RaiseEvent(new RoutedEventArgs(Button.ClickEvent, previousStage));
        }

        private void NextStage_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.Handled = true;
            e.CanExecute = (match != null && "1".Equals(tabId));
        }

        private void NextStage_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            e.Handled = true;
            nextStage.Focus();
            nextStage.RaiseEvent(new RoutedEventArgs(Button.ClickEvent, nextStage));
        }

        /// <summary>
        /// The new stage shortcut works on any tab once a match exists.
        /// </summary>
        private void NewStage_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.Handled = true;
            e.CanExecute = (match != null);
        }

        private void NewStage_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            e.Handled = true;
            newStage.Focus();
            newStage.RaiseEvent(new RoutedEventArgs(Button.ClickEvent, newStage));
        }

        /// <summary>
        /// Shared commands bound to keyboard gestures in the static constructor.
        /// </summary>
        public static RoutedCommand previousStageCommand = new RoutedCommand();
        public static RoutedCommand nextStageCommand = new RoutedCommand();
        public static RoutedCommand newStageCommand = new RoutedCommand();

        private IRecordingModuleEntry recordingModuleEntry = null;

        /// <summary>
        /// Runs once per type. It installs the tooltip routing for every FrameworkElement in the
        /// application and binds Ctrl+P to previous stage, Ctrl+N to next stage and Ctrl+W to new
        /// stage.
        /// </summary>
        static Window1()
        {
            // Class handlers see the events of every FrameworkElement, including those in other
            // windows.
            EventManager.RegisterClassHandler(typeof(FrameworkElement), FrameworkElement.ToolTipOpeningEvent, new ToolTipEventHandler(ToolTipHandler));
            EventManager.RegisterClassHandler(typeof(FrameworkElement), FrameworkElement.MouseLeaveEvent, new MouseEventHandler(ToolTipClearHandler));
            previousStageCommand.InputGestures.Add(new KeyGesture(Key.P, ModifierKeys.Control));
            nextStageCommand.InputGestures.Add(new KeyGesture(Key.N, ModifierKeys.Control));
            newStageCommand.InputGestures.Add(new KeyGesture(Key.W, ModifierKeys.Control));
        }

        /// <summary>
        /// Opens a mailto URI through the shell, so the system's default mail program starts a new
        /// message.
        /// </summary>
        private void EmailTo_Click(object sender, RoutedEventArgs e)
        {
            System.Diagnostics.Process.Start("mailto:support@mail.example");
            e.Handled = true;
        }

        /// <summary>
        /// Shows the given text in the footer element. ToolTipHandler calls it through
        /// IToolTipEnabledWindow.
        /// </summary>
        public void SetToolTip(string text)
        {
            toolTipTextElement.Content = text;
        }
    }
}
