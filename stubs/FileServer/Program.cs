// Stand-in for the SDK's FileServer (not available): serves the files of its own folder over
// HTTP on localhost until the process is killed.
using System;
using System.Diagnostics;
using System.IO;
using System.Net;

namespace Lantevan.Lss.Sdk.FileServer
{
	public static class Program
	{
		public const string Prefix = "http://localhost:8096/";

		public static void Main()
		{
			string location = typeof(Program).Assembly.Location.Replace('\\', Path.DirectorySeparatorChar);
			string root = Path.GetDirectoryName(location);
			if (RestartUnderOwnName(location, root))
			{
				return;
			}
			var listener = new HttpListener();
			listener.Prefixes.Add(Prefix);
			listener.Start();
			while (true)
			{
				HttpListenerContext context = listener.GetContext();
				string relativePath = Uri.UnescapeDataString(context.Request.Url.AbsolutePath).TrimStart('/');
				string path = Path.Combine(root, relativePath);
				using (HttpListenerResponse response = context.Response)
				{
					if (relativePath.Contains("..") || !File.Exists(path))
					{
						response.StatusCode = (int)HttpStatusCode.NotFound;
						continue;
					}
					byte[] content = File.ReadAllBytes(path);
					response.OutputStream.Write(content, 0, content.Length);
				}
			}
		}

		/// <summary>
		/// Under Mono a process is named after the runtime's executable (mono-sgen), so the tray program
		/// could not find it by name to stop it: the server restarts through a copy of the runtime
		/// that bears its own name.
		/// </summary>
		private static bool RestartUnderOwnName(string location, string root)
		{
			string name = Path.GetFileNameWithoutExtension(location);
			Process current = Process.GetCurrentProcess();
			if (Type.GetType("Mono.Runtime") == null || current.ProcessName == name)
			{
				return false;
			}
			string runtime = Path.Combine(root, name);
			if (!File.Exists(runtime))
			{
				File.Copy(current.MainModule.FileName, runtime);
			}
			Process.Start(runtime, "\"" + location + "\"");
			return true;
		}
	}
}
