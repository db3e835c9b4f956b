/*
 * Runs two start-up paths without reaching outside the machine: the update check through an
 * unreachable proxy, and the starter executable when MeldaRa is missing.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using Xunit;

namespace MeldaRa.Tests
{
    public class StartTests
    {
        [Fact]
        public void UpdateCheckWithoutNetworkFindsNoVersion()
        {
            // Every request goes to a closed port on this machine, so none leaves it.
            IWebProxy proxy = WebRequest.DefaultWebProxy;
            WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:9");
            try
            {
                string newVersionPath = "unchanged";
                Assert.False(Updates.GetCurrentAppVersion(ref newVersionPath));
                Assert.Equal("unchanged", newVersionPath);
            }
            finally
            {
                // The default proxy is process-wide, so it is restored even when an assertion
                // fails.
                WebRequest.DefaultWebProxy = proxy;
            }
        }

        [Fact]
        public void StarterPrintsTheErrorWhenMeldaRaIsMissing()
        {
            string starter = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "MelraRenStarter.exe");
            bool onMono = Type.GetType("Mono.Runtime") != null;
            // On Mono the starter runs under the mono command, with its path quoted in case it
            // contains spaces.
            ProcessStartInfo info = new ProcessStartInfo(onMono ? "mono" : starter, onMono ? "\"" + starter + "\"" : "");
            info.UseShellExecute = false;
            info.RedirectStandardOutput = true;
            using (Process process = Process.Start(info))
            {
                // Output is read to the end before WaitForExit, so a full pipe cannot block the
                // child process.
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                Assert.Equal(0, process.ExitCode);
                Assert.NotEqual("", output.Trim());
            }
        }
    }
}
