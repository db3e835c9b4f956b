/*
 * Checks a remote version list for a newer build. The text is downloaded synchronously and split
 * into lines, and the first line containing "XInput" decides the result. Its second
 * comma-separated field is compared with RunningVersion. If that field is larger, the third field
 * is appended to the update base address and stored in newVersionPath.
 */
using System;
using System.Net;

namespace MeldaRa
{
    public static class Updates
    {        
        private const int RunningVersion = 2730;

        public static bool GetCurrentAppVersion(ref string newVersionPath)
        {
            try
            {
                WebClient webClient = new WebClient();
                string versions_txt = webClient.DownloadString("https://www.updates.example/versions.txt");

                if (versions_txt.Length == 0) return false;

                string[] separator = new string[] { Environment.NewLine };
                string[] versions = versions_txt.Split(separator, StringSplitOptions.None);

                // Lines after the first matching one are never examined.
                for (int i = 0; i < versions.Length; i++)
                {
                    if (versions[i].IndexOf("XInput") != -1)
                    {
                        string[] arr = versions[i].Split(',');
                        // For example, "XInput,2800,setup.zip" gives 2800 > 2730, so the method
                        // returns true. Any download, parse or index failure ends in the catch and
                        // returns false.
                        if (Convert.ToInt32(arr[1]) > RunningVersion)
                        {
                            newVersionPath = "https://www.updates.example/"+arr[2];
                            return true;
                        }
                        else
                            return false;
                    }
                }
                return false;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                return false;
            }
        }
    }
}
