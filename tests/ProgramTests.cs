/*
 * Tests the parts around the service: the file server process, the integrity watcher and the
 * single-start check, none of which use the Service collection. ServiceFixture also uses WaitFor
 * to wait for windows.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading;
using Lantevan.Lss.Integrity.Interop;
using NLog;
using NLog.Targets;
using Xunit;

namespace Lantevan.LocalSignTray.Tests
{
	public class ProgramTests
	{
		[Fact]
		public void FileServerStarterStartsAndStopsTheFileServer()
		{
			Environment.CurrentDirectory = Path.GetTempPath();
			var starter = new FileServerStarter();
			var client = new HttpClient();
			// The file server is expected to serve its own configuration file; any answer
			// containing a configuration element shows it is up.
			const string address = "http://localhost:8096/Lantevan.Lss.Sdk.FileServer.exe.config";
			starter.Start();
			try
			{
				Assert.Contains("<configuration>", WaitFor(() => client.GetStringAsync(address).Result));
			}
			finally
			{
				// Stopping in finally keeps a failed check from leaving the process running; the
				// test then waits until no process of that name is left.
				starter.Stop();
			}
			Assert.NotNull(WaitFor(() => Process.GetProcessesByName("Lantevan.Lss.Sdk.FileServer").Length == 0 ? "stopped" : null));
		}

		[Fact]
		public void IntegrityCheckerLogsChangedFile()
		{
			string directory = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(directory);
			string file = Path.Combine(directory, "watched.dll");
			File.WriteAllText(file, "original");
			var log = new MemoryTarget { Layout = "${level} ${message}" };
			// Error-level messages also go to memory, so the test can look for the one naming the
			// changed file.
			LogManager.Configuration.AddRuleForOneLevel(LogLevel.Error, log);
			LogManager.ReconfigExistingLoggers();

			// Checks every 200 ms; the file is changed only after the watcher has started.
			new IntegrityChecker(directory, TimeSpan.FromMilliseconds(200)).Start();
			File.WriteAllText(file, "changed");

			Assert.NotNull(WaitFor(() => log.Logs.FirstOrDefault(x => x.Contains(file))));
		}

		[Fact]
		public void ApplicationExistsOnlyAfterFirstStart()
		{
			string name = "Lss.Tests." + Guid.NewGuid().ToString("N");
			// A new GUID name is unknown on the first call, which records it, so the second call
			// finds it.
			Assert.False(ApplicationStartChecker.ApplicationExists(name));
			Assert.True(ApplicationStartChecker.ApplicationExists(name));
		}

		internal static T WaitFor<T>(Func<T> probe) where T : class
		{
			// Up to 50 probes 200 ms apart, about ten seconds in all. A thrown exception counts as
			// not ready yet, and null comes back if no probe answers.
			for (int attempt = 0; attempt < 50; attempt++)
			{
				try
				{
					T result = probe();
					if (result != null)
					{
						return result;
					}
				}
				catch (Exception)
				{
				}
				Thread.Sleep(200);
			}
			return null;
		}
	}
}
