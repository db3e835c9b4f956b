/*
 * Provides stateless static helpers used across the application. They strip characters XML cannot
 * hold, append exception details or plain lines to a per-user log file, and check membership in
 * the administrators role. They also speak text aloud, name POV hat values, trim a device GUID,
 * read the screen size through a native call, and find the display adapter vendor via WMI.
 * SpeakText reads Translations.curLangIndex, so the spoken culture follows the language chosen for
 * the UI.
 */
using Microsoft.Win32;
using System;
using System.Globalization;
using System.IO;
using System.Management;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Speech.Synthesis;
using System.Text.RegularExpressions;
using System.Windows;

namespace MeldaRa
{
    internal static class Utils
    {
        /// <summary>
        /// Native call used by GetDisplaySize.
        /// </summary>
        [DllImport("user32.dll")]
        private static extern int GetSystemMetrics(int smIndex);

        public static string CleanInvalidXmlChars(string text)
        {
            // From xml spec valid chars:
            // #x9 | #xA | #xD | [#x20-#xD7FF] | [#xE000-#xFFFD] | [#x10000-#x10FFFF]     
            // In UTF-16 the chars above #xFFFF are surrogate pairs: a pair is kept, a lone
            // surrogate is removed.
            string re = @"[^\x09\x0A\x0D\x20-\uD7FF\uE000-\uFFFD\uD800-\uDFFF]|[\uD800-\uDBFF](?![\uDC00-\uDFFF])|(?<![\uD800-\uDBFF])[\uDC00-\uDFFF]";
            return Regex.Replace(text, re, "");
        }

        /// <summary>
        /// Builds the same log path as Append_line_to_error_log and creates the folder and a header
        /// line on first use. It then appends the time, the exception type name, the message and
        /// the stack trace as four lines.
        /// </summary>
        public static void Error_log(Exception ex)
        {
            string error_log_folder = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            error_log_folder += "\\MelraRen XInput Emulator";

            if (!Directory.Exists(error_log_folder))
            {
                Directory.CreateDirectory(error_log_folder);
            }

            error_log_folder += "\\error_log.txt";

            if (!File.Exists(error_log_folder))
            {
                using (StreamWriter sw = File.CreateText(error_log_folder))
                {
                    sw.WriteLine("Error Log File Created");
                }
            }

            // The file is opened and closed on every call, so no handle stays open between writes.
            using (StreamWriter sw = File.AppendText(error_log_folder))
            {
                string error = ex.GetType().Name;
                sw.WriteLine("Error Time: " + DateTime.Now.ToString());
                sw.WriteLine("Error Type: " + error);
                sw.WriteLine("Message: " + ex.Message);
                sw.WriteLine("StackTrace: " + ex.StackTrace);
            }
        }

        /// <summary>
        /// Writes the given text as a single line to the file Error_log uses, creating the folder
        /// and the header line first when needed.
        /// </summary>
        public static void Append_line_to_error_log(string str)
        {
            string error_log_folder = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            error_log_folder += "\\MelraRen XInput Emulator";

            if (!Directory.Exists(error_log_folder))
            {
                Directory.CreateDirectory(error_log_folder);
            }

            error_log_folder += "\\error_log.txt";

            if (!File.Exists(error_log_folder))
            {
                using (StreamWriter sw = File.CreateText(error_log_folder))
                {
                    sw.WriteLine("Error Log File Created");
                }
            }

            using (StreamWriter sw = File.AppendText(error_log_folder))
            {
                sw.WriteLine(str);
            }
        }

        public static bool IsUserAdministrator()
        {
            //bool value to hold our return value
            bool isAdmin;
            // Any failure while reading the current identity counts as not being an administrator.
            try
            {
                //get the currently logged in user
                WindowsIdentity user = WindowsIdentity.GetCurrent();
                WindowsPrincipal principal = new WindowsPrincipal(user);
                isAdmin = principal.IsInRole(WindowsBuiltInRole.Administrator);
            }
            catch (UnauthorizedAccessException ex)
            {
                isAdmin = false;
            }
            catch (Exception ex)
            {
                isAdmin = false;
            }
            return isAdmin;
        }

        public static void SpeakText(string text)
        {
            try
            {
                // Null or empty text does nothing, and the empty catch below swallows any
                // exception from building or starting speech.
                if (text != null && text.Length > 0)
                {
                    PromptBuilder pb = new PromptBuilder();

                    // Values 1 to 11 each select a matching culture for the prompt. Zero and any
                    // other value fall back to en-US.
                    if (Translations.curLangIndex == 1)
                    {
                        pb = new PromptBuilder(new CultureInfo("ru-RU"));
                    }
                    else if (Translations.curLangIndex == 2)
                    {
                        pb = new PromptBuilder(new CultureInfo("de-DE"));
                    }
                    else if (Translations.curLangIndex == 3)
                    {
                        pb = new PromptBuilder(new CultureInfo("es-ES"));
                    }
                    else if (Translations.curLangIndex == 4)
                    {
                        pb = new PromptBuilder(new CultureInfo("id-ID"));
                    }
                    else if (Translations.curLangIndex == 5)
                    {
                        pb = new PromptBuilder(new CultureInfo("ro-RO"));
                    }
                    else if (Translations.curLangIndex == 6)
                    {
                        pb = new PromptBuilder(new CultureInfo("pt-BR"));
                    }
                    else if (Translations.curLangIndex == 7)
                    {
                        pb = new PromptBuilder(new CultureInfo("it-IT"));
                    }
                    else if (Translations.curLangIndex == 8)
                    {
                        pb = new PromptBuilder(new CultureInfo("pl-PL"));
                    }
                    else if (Translations.curLangIndex == 9)
                    {
                        pb = new PromptBuilder(new CultureInfo("fr-FR"));
                    }
                    else if (Translations.curLangIndex == 10)
                    {
                        pb = new PromptBuilder(new CultureInfo("ja-JP"));
                    }
                    else if (Translations.curLangIndex == 11)
                    {
                        pb = new PromptBuilder(new CultureInfo("ko-KR"));
                    }
                    else
                    {
                        pb = new PromptBuilder(new CultureInfo("en-US"));
                    }

                    pb.AppendText(text);
                    // A new synthesizer is made on each call and disposes itself once its
                    // asynchronous speech completes, so the method returns before speaking ends.
                    // Volume 100 is the maximum, and Rate -2 is a little slower than the default
                    // of 0.
                    SpeechSynthesizer synth = new SpeechSynthesizer() { Volume = 100, Rate = -2 };
                    synth.SpeakCompleted += (sender, e) => synth.Dispose();
                    synth.SpeakAsync(pb);
                }
            }
            catch
            {

            }
        }


        /// <summary>
        /// Values are hundredths of a degree measured clockwise from up, so 9000 is right, 18000
        /// down and 27000 left. 4500 lies halfway between up and right, so it maps to UpRight. Any
        /// other value gives the error text.
        /// </summary>
        public static string PovValueToString(int value)
        {
            switch (value)
            {
                case 0:
                    return "Pov Up";
                case 18000:
                    return "Pov Down";
                case 27000:
                    return "Pov Left";
                case 9000:
                    return "Pov Right";
                case 31500:
                    return "Pov UpLeft";
                case 4500:
                    return "Pov UpRight";
                case 22500:
                    return "Pov DownLeft";
                case 13500:
                    return "Pov DownRight";
                default:
                    return "Error, illegal Pov value!";
            }
        }
        public static string GetPidVidFromGuid(string guid)
        {
            // Returns the lowercase first hyphen-separated group, so "ABCD1234-0000-…" gives
            // "abcd1234". A string without hyphens comes back whole, in lowercase.
            return guid.Split('-')[0].ToLower();
        }

        public static bool IsEqualTypeNames(string typeName1, string typeName2)
        {
            if (typeName1 == typeName2)
                return true;
            return false;
        }

        public static Size GetDisplaySize()
        {
            // Width comes from metric index 0 and height from index 1 of the native call.
            return new Size { Width = GetSystemMetrics(0), Height = GetSystemMetrics(1) };
        }

        //this function returns System.String contains the manufucture of the primary gpu on the computer.
        //if there is no gpu on the computer the function return an empty string
        //suported gpu manufacturer are NVIDIA and AMD
        public static string GetGPUManufacturer()
        {
            using ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT * FROM Win32_DisplayConfiguration");
            using ManagementObjectCollection results = searcher.Get();

            // Each display configuration object is checked in turn, and the first Description
            // containing a keyword decides the result. Within one Description, the first vendor's
            // keywords are tested before the second's. The empty string is returned whenever no
            // Description contains any keyword.
            foreach (var obj in results)
            {
                foreach (PropertyData prop in obj.Properties)
                {
                    if (prop.Name == "Description")
                    {
                        // Lowercasing makes the keyword search case-insensitive.
                        string val=prop.Value.ToString().ToLower();

                        //checking for NVIDIA
                        if (val.IndexOf("nvidia") != -1|| val.IndexOf("geforce") != -1)
                        {
                            return "nvidia";
                        }

                        //checking for AMD
                        if (val.IndexOf("amd") != -1|| val.IndexOf("radeon") != -1)
                        {
                            return "amd";
                        }
                    }
                }
            }
            return "";
        }
    }
}
