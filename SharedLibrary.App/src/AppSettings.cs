/*
 * Holds the user's window, font, recording and email settings as plain properties, and the
 * constructor sets the default for each one. The email password is kept in memory as plain text in
 * emailPassword. Serialization skips that property and goes through emailPasswordProtected, which
 * encrypts the password for the current Windows user on read and decrypts it on write. EmailWindow
 * fills its fields from these values and uses the attachment flags as the initial state of its
 * checkboxes.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace SharedLibrary {
    public class AppSettings {
        /// <summary>
        /// Every property gets a value here, so a new instance works without further setup, and the
        /// string properties start as "" rather than null.
        /// </summary>
        public AppSettings() {
            // Window position and size
            windowPositionX = 0.0d;
            windowPositionY = 0.0d;
            windowSizeX = 0.0d;
            windowSizeY = 0.0d;
            fullscreen = false;

            font = null;
            fontSize = 0; //Default to system font size
            fontBold = false;

            recordingDevice = -1; //Default to first device.
            recordingBeepVolume = 1000;
            recordingShotVolume = 10000;
            recordingEchoDelay = 100;

            //Email settings
            emailHost = "";
            // 25 is the standard SMTP port, used together with emailUseTLS off.
            emailPort = 25;
            emailUseTLS = false;
            emailUsername = "";
            emailPassword = "";
            emailSenderAddress = "";
            emailSenderName = "";
            emailRecipients = "";
            emailSubject = "";
            emailBody = "";
            // By default the match and the HTML result are attached, while the PDF and XML results
            // are not.
            emailAttachMatch = true;
            emailAttachPDFResult = false;
            emailAttachHTMLResult = true;
            emailAttachXMLResult = false;
        }

        // Window position and size
        public double windowPositionX {
            get;
            set;
        }
        public double windowPositionY {
            get;
            set;
        }
        public double windowSizeX {
            get;
            set;
        }
        public double windowSizeY {
            get;
            set;
        }
        public Boolean fullscreen {
            get;
            set;
        }

        //Selected fontsize
        public string font {
            get;
            set;
        }
        public int fontSize {
            get;
            set;
        }
        public bool fontBold {
            get;
            set;
        }

        //Selected recording device id
        public int recordingDevice {
            get;
            set;
        }
        public int recordingBeepVolume {
            get;
            set;
        }
        public int recordingShotVolume {
            get;
            set;
        }
        public int recordingEchoDelay {
            get;
            set;
        }

        //Email settings
        public string emailHost {
            get;
            set;
        }
        public int emailPort {
            get;
            set;
        }
        public bool emailUseTLS {
            get;
            set;
        }
        public string emailUsername {
            get;
            set;
        }
        // Never written to the settings file as plain text; emailPasswordProtected holds it there.
        // A plain password in an older settings file is still read.
        public string emailPassword {
            get;
            set;
        }
        /// <summary>
        /// Returning false makes serializers that follow the ShouldSerialize naming pattern leave
        /// emailPassword out.
        /// </summary>
        public bool ShouldSerializeemailPassword() {
            return false;
        }
        // The password encrypted for the current Windows user.
        public string emailPasswordProtected {
            get {
                // Encrypts the UTF-8 bytes with DPAPI in current-user scope and Base64-encodes
                // them for text storage. emailPassword must not be null, because Encoding.GetBytes
                // throws on a null string.
                return Convert.ToBase64String(ProtectedData.Protect(Encoding.UTF8.GetBytes(emailPassword), null, DataProtectionScope.CurrentUser));
            }
            set {
                // Reverses the getter. Unprotect only succeeds for the same Windows user who
                // encrypted the data and throws otherwise, so a settings file copied from another
                // account fails here.
                emailPassword = Encoding.UTF8.GetString(ProtectedData.Unprotect(Convert.FromBase64String(value), null, DataProtectionScope.CurrentUser));
            }
        }
        public string emailSenderAddress {
            get;
            set;
        }
        public string emailSenderName {
            get;
            set;
        }
        public string emailRecipients {
            get;
            set;
        }
        public string emailSubject {
            get;
            set;
        }
        public string emailBody {
            get;
            set;
        }

        public bool emailAttachMatch {
            get;
            set;
        }

        public bool emailAttachPDFResult {
            get;
            set;
        }

        public bool emailAttachHTMLResult {
            get;
            set;
        }

        public bool emailAttachXMLResult {
            get;
            set;
        }
    }
}
