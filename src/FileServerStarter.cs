/*
 * Starts and stops the separate file server executable found under the application's Sdk folder.
 * Start launches that executable. Stop kills every running process with the same name. Both
 * methods log errors instead of throwing.
 */
using NLog;
using System;
using System.Diagnostics;
using System.IO;
namespace Lantevan.LocalSignTray
{
    public class FileServerStarter
    {
        private const string FileServerExeName = "Lantevan.Lss.Sdk.FileServer.exe";
        /// <summary>
        /// Resolved against the application base directory, not the current working directory.
        /// </summary>
        private const string RelativeExePath = @"Sdk\FileServer\" + FileServerExeName;
        private static readonly Logger logger = LogManager.GetCurrentClassLogger();
        public void Start()
        {
            try
            {
                // Disposing releases only the Process handle; the started server keeps running.
                using (var process = new Process { StartInfo = GetStartInfo() })
                {
                    process.Start();
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex);
            }
        }
        public void Stop()
        {
            try
            {
                // GetProcessesByName needs the name without ".exe", so this yields
                // "Lantevan.Lss.Sdk.FileServer".
                var processName = Path.GetFileNameWithoutExtension(FileServerExeName);
                var processes = Process.GetProcessesByName(processName);
                // Kills every process with that name, including ones this class did not start. An
                // exception on one kill ends the loop and is logged.
                foreach (var process in processes)
                {
                    process.Kill();
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex);
            }
        }
        private static string GetFileServerPath()
        {
            string fileServerPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, RelativeExePath);
            logger.Info($"Путь к FileServer: {fileServerPath}");
            return fileServerPath;
        }
        private static ProcessStartInfo GetStartInfo()
        {
            var fileServerPath = GetFileServerPath();
            return new ProcessStartInfo(fileServerPath);
        }
    }
}
