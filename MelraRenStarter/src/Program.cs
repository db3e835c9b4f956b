/*
 * Starts MeldaRa.exe from this executable's own folder, then exits without waiting for it.
 */
using System;
using System.Diagnostics;
using System.IO;

namespace MelraRenStarter
{
    internal static class Program
    {
        private static void Main()
        {
            var newProcess = new Process();
            try
            {
                // The path comes from the running module's location, not the working directory.
                newProcess.StartInfo.FileName = Path.GetDirectoryName(Process.GetCurrentProcess().MainModule.FileName) + "\\MeldaRa.exe";
                newProcess.Start();
            }
            catch (Exception ex)
            {
                // If starting fails, only the message is printed.
                Console.WriteLine(ex.Message);
            }
        }
    }
}
