/*
 * Static helpers for a Windows Forms application: string and path splitting, dictionary lookups
 * with fallbacks, hex and byte conversions, bit masking and signed/unsigned reinterpretation.
 * Logging goes two ways: the LogInformation and LogError overloads all end in AddMessageToLog,
 * which writes to the Windows Application event log, while WriteDesktopLogEntry appends to a file
 * on the user's desktop. The dialogue helpers show Constants.FormCaption as the title and map the
 * MessageBox result to a bool or nullable bool. The class holds no fields, so each method works
 * only on its arguments.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Management;                 // Need to add assembly if setting up project manually.
using System.Windows.Forms;              // Need to add full assembly when targetting version 4 or 4 Client Profile (CP) when adding a reference.
using System.Diagnostics;
using System.ServiceProcess;             // Need to add System.ServiceProcess (+CP compatible) to access service-related classes.
using System.Configuration.Install;      // Need to add System.Configuration.Install (+CP compatible).
using System.ComponentModel.Composition; // Need to add System.ComponentModel.Composition (+CP compatible)
using System.ServiceModel.Configuration; // Need to add System.ServiceModel - WCF.
using System.ServiceModel;

namespace Melreren.AlvaDex
{
    public static class Utilities
    {
        /// <summary>
        /// True only for null or zero length; a whitespace-only string counts as not empty.
        /// </summary>
        public static bool IsEmpty(this string str)
        {
            return (str == null || str.Length == 0);
        }

        public static void LogInformation(string message)
        {
            AddMessageToLog(message, EventLogEntryType.Information);
        }

        public static void LogError(string message)
        {
            AddMessageToLog(message, EventLogEntryType.Error);
        }

        /// <summary>
        /// The exception's ToString text, with its type, message and stack trace, becomes the
        /// details; e must not be null.
        /// </summary>
        public static void LogError(string message, Exception e)
        {
            LogError(message, e.ToString());
        }

        public static void LogError(string message, string exceptionText)
        {
            // Parts are joined with carriage returns, so "Disk full" and "X" log as "Disk
            // full\rException details are\rX", as an Error entry.
            LogError(string.Format("{0}\rException details are\r{1}", message, exceptionText));
        }

        public static SettingsCollection ToSettingsCollection(this IDictionary<string, string> dictionary)
        {
            SettingsCollection sc = new SettingsCollection();
            // Entries are added in the dictionary's enumeration order.
            foreach (var kvp in dictionary)
            {
                sc.Add((SerializableKeyValuePair)kvp);
            }
            return sc;
        }

        public static bool IsAnIntegerString(this string inputString)
        {
            var result = 0;
            // TryParse with default styles accepts surrounding whitespace and a sign; "12" gives
            // true, while "1.5", null and values beyond int range give false.
            return int.TryParse(inputString, out result);
        }

        public static void ShowErrorMessage(string message)
        {
            ShowMessage(message, MessageBoxIcon.Error);
        }

        public static void ShowInformationMessage(string message)
        {
            ShowMessage(message, MessageBoxIcon.Information);
        }

        public static bool ShowYesNoDialogue(string message)
        {
            return MessageBox.Show(message, Constants.FormCaption, MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes;
        }

        /// <summary>
        /// Yes maps to true, No to false, and Cancel or closing the box leaves null.
        /// </summary>
        public static bool? ShowYesNoCancelDialogue(string message)
        {
            bool? result = null;
            DialogResult dr = MessageBox.Show(message, Constants.FormCaption, MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question);
            if (dr == DialogResult.Yes)
            {
                result = true;
            }
            else if (dr == DialogResult.No)
            {
                result = false;
            }

            return result;
        }

        private static void ShowMessage(string message, MessageBoxIcon icon)
        {
            MessageBox.Show(message, Constants.FormCaption, MessageBoxButtons.OK, icon);
        }

        /// <summary>
        /// Any exception is caught and discarded, including the security exception from creating
        /// the source without administrator rights, so a failed write logs nothing and never
        /// reaches the caller.
        /// </summary>
        private static void AddMessageToLog(string message, EventLogEntryType messageType)
        {
            try
            {
                // Code adapted from http://support.microsoft.com/kb/329291
                const string applicationLog = "Application";
                const string applicationSourceName = Constants.ApplicationNameForErrorLog;
                // Need to run 'EventLog.CreateEventSource' if the source name does not exist in the log.
                // Running this will throw a security exception if run by a non-administrator user.
                if (!EventLog.SourceExists(applicationSourceName))
                {
                    EventLog.CreateEventSource(applicationSourceName, applicationLog);
                }

                EventLog.WriteEntry(applicationSourceName, message, messageType);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Both a missing key and a key stored with a null value yield "".
        /// </summary>
        public static string GetValue(this IDictionary<string, string> dictionary, string key)
        {
            var value = "";
            // On a miss TryGetValue overwrites value with null, so the "" start value is lost and
            // the next line restores it.
            dictionary.TryGetValue(key, out value);
            return (value == null) ? "" : value;
        }

        public static bool IsValid(this UserInfo userInfo)
        {
            // All three fields must be non-null and non-empty for the user info to count as valid.
            return ((userInfo != null) && (!IsEmpty(userInfo.Name) && (!IsEmpty(userInfo.Sid) && (!IsEmpty(userInfo.AppDir)))));
        }

        public static void WriteDesktopLogEntry(string logstring)
        {
            // AppendText creates the file if absent; the writer is opened and closed on every
            // call.
            using (var w = File.AppendText(Environment.GetFolderPath(Environment.SpecialFolder.Desktop) + "\\NPMLog.log"))
            {
                w.WriteLine(logstring);
            }
        }

        /// <summary>
        /// The delimiter goes only between items: ["a","b","c"] with ',' gives "a,b,c", and an
        /// empty list gives "".
        /// </summary>
        public static string PackArrayIntoString(this IList<string> stringList, char delimiter)
        {
            var sb = new StringBuilder();

            var count = stringList.Count;
            for (var i = 0; i < count; i++)
            {
                sb.Append(stringList[i]);
                if (i < count - 1)
                {
                    sb.Append(delimiter);
                }
            }

            return sb.ToString();
        }

        public static int NumberOfBackslashesInString(this string str)
        {
            var delimiters = new[] { '\\' };
            // Splitting "a\b\c" gives three parts, so the count is two; a null string throws.
            var splitString = str.Split(delimiters);
            return splitString.Length - 1;
        }

        /// <summary>
        /// "host\share\dir" returns "host" with remainder "share\dir"; without any backslash both
        /// results are "", so a bare "host" returns "".
        /// </summary>
        public static string SplitPathAtFirstBackslash(this string pathToSplit, out string remainder)
        {
            string hostPart;

            int backslash = pathToSplit.IndexOf('\\');
            if (backslash == -1)
            {
                hostPart = "";
                remainder = "";
            }
            else
            {
                hostPart = pathToSplit.Substring(0, backslash);
                remainder = pathToSplit.Substring(backslash + 1);
            }

            return hostPart;
        }

        /// <summary>
        /// "a\b\c" sets lastNode to "c" and returns "a\b"; without a backslash lastNode is the
        /// whole string and the result is "".
        /// </summary>
        public static string SplitPathAtLastBackslash(this string pathToSplit, out string lastNode)
        {
            string preNode;

            var splitPath = pathToSplit.Split('\\');
            lastNode = splitPath[splitPath.Length - 1];

            if (splitPath.Length == 1)
            {
                preNode = "";
            }
            else
            {
                // Cuts off the last node plus its preceding backslash.
                preNode = pathToSplit.Substring(0, pathToSplit.Length - splitPath[splitPath.Length - 1].Length - 1);
            }

            return preNode;
        }

        /// <summary>
        /// Unlike GetValue, a key stored with a null value returns null rather than the fallback.
        /// </summary>
        public static string GetStringOrDefault(this IDictionary<string, string> dictionary, string key, string notFoundString)
        {
            string value;
            if (!dictionary.TryGetValue(key, out value))
            {
                value = notFoundString;
            }
            return value;
        }

        /// <summary>
        /// "server:8080" gives ("server", 8080), "server:abc" gives ("server", defaultPort), and
        /// null gives (null, defaultPort).
        /// </summary>
        public static Tuple<string, int> SplitUrlAndPort(this string stringToSplit, int defaultPort)
        {
            // The trimmed text is the result only when no colon is found; the colon branch takes
            // the untrimmed text before the colon.
            var url = stringToSplit?.Trim();
            var port = defaultPort;

            if (!IsEmpty(stringToSplit))
            {
                int colon;
                if ((colon = stringToSplit.IndexOf(':')) != -1)
                {
                    url = stringToSplit.Substring(0, colon);
                    // Everything after the first colon is parsed, so "a:1:2" yields "1:2", which
                    // fails and falls back to defaultPort.
                    var portText = stringToSplit.Substring(colon + 1);
                    if (!int.TryParse(portText, out port))
                    {
                        port = defaultPort;
                    }
                }
            }

            return new Tuple<string, int>(url, port);
        }

        /// <summary>
        /// For numberOfLevels of one or more, returns the text before a chosen backslash, or null
        /// when the path has fewer backslashes than levels.
        /// </summary>
        public static string GetParentDirectoryName(this string pathString, int numberOfLevels = 1)
        {
            const char Backslash = '\\';
            string result = null;

            var numberOfBackslashes = pathString.Count(f => f == Backslash);
            if (numberOfBackslashes >= numberOfLevels)
            {
                var backslashCount = 0;
                var resultNdx = -1;
                // For "C:\a\b\c" (three backslashes) and one level this is 2; the loop stops once
                // the third backslash is counted, giving "C:\a\b"; two levels give 1 and "C:\a".
                var endSearchNdx = numberOfBackslashes - numberOfLevels;
                var ndx = 0;
                while (backslashCount <= endSearchNdx)
                {
                    if (pathString[ndx] == Backslash)
                    {
                        backslashCount++;
                        resultNdx = ndx;
                    }
                    ndx++;
                }
                result = pathString.Substring(0, resultNdx);
            }
            return result;
        }

        /// <summary>
        /// Each two hex characters make one byte: "0aff" gives {0x0A, 0xFF}; the input must have
        /// even length, or the last Substring throws.
        /// </summary>
        public static byte[] StringToByteArray(string hex)
        {
            var numberChars = hex.Length;
            var bytes = new byte[numberChars / 2];
            for (var i = 0; i < numberChars; i += 2)
            {
                bytes[i / 2] = Convert.ToByte(hex.Substring(i, 2), 16);
            }
            return bytes;
        }

        /// <summary>
        /// Writes two lowercase hex digits per byte, the inverse of StringToByteArray.
        /// </summary>
        public static string ByteArrayToString(byte[] ba)
        {
            var hex = new StringBuilder(ba.Length * 2);
            foreach (var b in ba)
            {
                hex.AppendFormat("{0:x2}", b);
            }
            return hex.ToString();
        }

        /// <summary>
        /// An empty list returns null rather than an empty array; ArrayToList turns null back into
        /// an empty list.
        /// </summary>
        public static T[] ListToArray<T>(IList<T> list)
        {
            T[] result = null;
            if (list.Count > 0)
            {
                result = new T[list.Count];
                var resultNdx = 0;
                foreach (var item in list)
                {
                    result[resultNdx++] = item;
                }
            }
            return result;
        }

        public static List<T> ArrayToList<T>(T[] array)
        {
            List<T> result;
            if (array != null)
            {
                result = new List<T>(array);
            }
            else
            {
                result = new List<T>();
            }
            return result;
        }

        /// <summary>
        /// Reinterprets the same bits: -1 becomes 4294967295, and ToSignedRepresentation reverses
        /// it. Both steps use the same byte order, so endianness does not matter.
        /// </summary>
        public static uint ToUnsignedRepresentation(this int signed)
        {
            byte[] bytes = BitConverter.GetBytes(signed);
            return BitConverter.ToUInt32(bytes, 0);
        }

        public static ulong ToUnsignedRepresentation(this long signed)
        {
            byte[] bytes = BitConverter.GetBytes(signed);
            return BitConverter.ToUInt64(bytes, 0);
        }

        public static int ToSignedRepresentation(this uint unsigned)
        {
            byte[] bytes = BitConverter.GetBytes(unsigned);
            return BitConverter.ToInt32(bytes, 0);
        }

        public static long ToSignedRepresentation(this ulong unsigned)
        {
            byte[] bytes = BitConverter.GetBytes(unsigned);
            return BitConverter.ToInt64(bytes, 0);
        }

        /// <summary>
        /// Returns defaultInt when parsing fails, including for null or out-of-range text.
        /// </summary>
        public static int ToInteger(this string stringToConvert, int defaultInt)
        {
            int result;
            if (!int.TryParse(stringToConvert, out result))
            {
                result = defaultInt;
            }
            return result;
        }

        /// <summary>
        /// Keeps the top numberOfBitsToMask bits: the mask shifts left eight times and gains a one
        /// on each early pass, so 3 builds 1, 3, 7 and then shifts to 0xE0. 0 keeps nothing; 8 or
        /// more keeps all.
        /// </summary>
        public static byte MaskByte(this byte byteToMask, int numberOfBitsToMask)
        {
            byte mask = 0;
            for (var ndx = 0; ndx < 8; ndx++)
            {
                mask = (byte)(mask << 1);
                if (ndx < numberOfBitsToMask)
                {
                    mask++;
                }
            }
            var maskedByte = (byte)(mask & byteToMask);
            return maskedByte;
        }

        /// <summary>
        /// Sets the low 8 minus maskLength bits: ones are added only on the later passes, so 3
        /// builds 0x1F, and 0xC0 becomes 0xDF.
        /// </summary>
        public static byte MaskByteInverted(this byte byteToMask, int maskLength)
        {
            byte mask = 0;
            for (var ndx = 0; ndx < 8; ndx++)
            {
                mask = (byte)(mask << 1);
                if (ndx >= maskLength)
                {
                    mask++;
                }
            }
            var maskedByte = (byte)(mask | byteToMask);
            return maskedByte;
        }
    }
}
