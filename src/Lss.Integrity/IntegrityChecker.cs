/*
 * Watches the top-level files of one folder for changes using SHA-256. Start records a baseline of
 * Base64 hashes keyed by full path and starts a timer. Each tick recomputes every hash and logs an
 * error for each baseline file that has disappeared or whose hash differs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Threading;
using NLog;

namespace Lantevan.Lss.Integrity.Interop
{
	/// <summary>
	/// Запоминает хеши файлов папки и с заданным периодом сообщает в журнал об измененных и удаленных файлах.
	/// </summary>
	public sealed class IntegrityChecker
	{
		private static readonly Logger logger = LogManager.GetCurrentClassLogger();
		private readonly string directory;
		private readonly TimeSpan period;
		private Dictionary<string, string> hashes;
		/// <summary>
		/// Kept in a field so the timer stays referenced and keeps firing.
		/// </summary>
		private Timer timer;

		public IntegrityChecker(string directory, TimeSpan period)
		{
			this.directory = directory;
			this.period = period;
		}

		public void Start()
		{
			hashes = ComputeHashes();
			// The first check runs one period after Start and then once every period, on a
			// thread-pool thread.
			timer = new Timer(x => Check(), null, period, period);
		}

		private void Check()
		{
			Dictionary<string, string> current = ComputeHashes();
			// Only files present at Start are examined, and the baseline is never refreshed, so a
			// changed file is logged again on every tick.
			foreach (KeyValuePair<string, string> file in hashes)
			{
				if (!current.TryGetValue(file.Key, out string hash))
				{
					logger.Error($"Нарушена целостность: файл '{file.Key}' удален.");
				}
				else if (hash != file.Value)
				{
					logger.Error($"Нарушена целостность: файл '{file.Key}' изменен.");
				}
			}
		}

		private Dictionary<string, string> ComputeHashes()
		{
			using (SHA256 sha256 = SHA256.Create())
			{
				return Directory.GetFiles(directory).ToDictionary(x => x, x => ComputeHash(sha256, x));
			}
		}

		private static string ComputeHash(HashAlgorithm algorithm, string file)
		{
			try
			{
				return Convert.ToBase64String(algorithm.ComputeHash(File.ReadAllBytes(file)));
			}
			catch (IOException)
			{
				// An unreadable file hashes to null. If it becomes readable later, its hash
				// differs from the baseline and it is reported as changed.
				return null;
			}
		}
	}
}
