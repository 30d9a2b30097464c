/*
 * Turns the command-line arguments into a dictionary of settings that other code reads through
 * commandLineSettings. Each argument is split at its first '=' into a name and a value, and an
 * argument without '=' gets an empty value. Names that are not recognised are ignored. Switches
 * without a value are stored with an empty string, so only the presence of their key matters.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;


namespace SharedLibrary {
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application {
        private Dictionary<string, object> settings = new Dictionary<string, object>();

        /// <summary>
        /// Returns the same dictionary that startup fills, not a copy, so changes made through it
        /// are seen everywhere.
        /// </summary>
        public Dictionary<string, object> commandLineSettings {
            get {
                return settings;
            }
        }

        private void Application_Startup(object sender, StartupEventArgs e) {
            //Parse commandline
            foreach (String arg in e.Args) {
                if (arg.Contains('=')) {
                    // Only the first '=' splits, so "-font=A=B" gives the name "-font" and the
                    // value "A=B".
                    ProcessParameter(arg.Substring(0, arg.IndexOf('=')), arg.Substring(arg.IndexOf('=') + 1), settings);
                } else {
                    ProcessParameter(arg, "", settings);
                }
            }
        }

        private void ProcessParameter(string parameter, string value, Dictionary<string, object> parameters) {
            // Only the name is trimmed; the value keeps any spaces it had, which matters for
            // "-font".
            string param = parameter.Trim();

            if ("-fontsize".Equals(param)) {
                int size;
                if (Int32.TryParse(value, out size)) {
                    // Values are clamped to the range -5 to 10, so "-fontsize=12" stores 10. A
                    // value that does not parse, such as "-fontsize=big", stores nothing.
                    if (size < -5) {
                        size = -5;
                    } else if (size > 10) {
                        size = 10;
                    }
                    parameters["fontsize"] = size;
                }
            } else if ("-fullscreen".Equals(param)) {
                parameters["fullscreen"] = "";
            } else if ("-backup".Equals(param)) {
                int count;
                if (Int32.TryParse(value, out count)) {
                    // Clamped to the range 0 to 10, so "-backup=-3" stores 0.
                    if (count < 0) {
                        count = 0;
                    } else if (count > 10) {
                        count = 10;
                    }
                    parameters["backup"] = count;
                }
            } else if ("-boldfont".Equals(param)) {
                parameters["boldfont"] = "";
            } else if ("-font".Equals(param)) {
                parameters["font"] = value;
            } else if ("-systemfont".Equals(param)) {
                parameters["systemfont"] = "";
            } else if ("-ignoresettings".Equals(param)) {
                parameters["ignoresettings"] = "";
            } else if ("-nosettings".Equals(param)) {
                parameters["nosettings"] = "";
            }
        }
    }

    /// <summary>
    /// EmailWindow implements this by showing the text in its tooltip element.
    /// </summary>
    public interface IToolTipEnabledWindow {
        void SetToolTip(String text);
    }
}
