/*
 * Stores string pairs in a tab-separated text file under either the user's or the machine-wide
 * application data folder. Every Get and Set rereads the whole file, and Set rewrites it. All of
 * this happens under one lock that every instance shares.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography.X509Certificates;

namespace Lantevan.Lss.Logic.Implementation
{
	/// <summary>
	/// Файл пар "ключ - значение" в папке данных программы.
	/// </summary>
	internal sealed class KeyValueFile
	{
		/// <summary>
		/// The lock is static, so instances for different files also wait on each other.
		/// </summary>
		private static readonly object sync = new object();
		private readonly string path;

		public KeyValueFile(string fileName, StoreLocation location = StoreLocation.CurrentUser)
		{
			// CurrentUser maps to the per-user application data folder; any other location maps to
			// the machine-wide folder.
			string folder = Environment.GetFolderPath(location == StoreLocation.CurrentUser
				? Environment.SpecialFolder.ApplicationData
				: Environment.SpecialFolder.CommonApplicationData);
			path = Path.Combine(folder, "Lantevan", "Lss", fileName);
		}

		public string Get(string key)
		{
			lock (sync)
			{
				Read().TryGetValue(key, out string value);
				return value;
			}
		}

		public void Set(string key, string value)
		{
			lock (sync)
			{
				Dictionary<string, string> values = Read();
				if (value == null)
				{
					// A null value deletes the key instead of storing an empty entry.
					values.Remove(key);
				}
				else
				{
					values[key] = value;
				}
				Directory.CreateDirectory(Path.GetDirectoryName(path));
				// Example: key "AB" with value "c1" is written as the line AB, a tab, then c1.
				File.WriteAllLines(path, values.Select(x => x.Key + "\t" + x.Value));
			}
		}

		private Dictionary<string, string> Read()
		{
			if (!File.Exists(path))
			{
				return new Dictionary<string, string>();
			}
			return File.ReadAllLines(path)
				.Select(x => x.Split('\t'))
				.Where(x => x.Length == 2)
				.ToDictionary(x => x[0], x => x[1]);
		}
	}
}
