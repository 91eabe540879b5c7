// Stand-in for the SDK's FileServer (not available): serves the files of its own folder over
// HTTP on localhost until the process is killed.
using System;
using System.IO;
using System.Net;

namespace Lantevan.Lss.Sdk.FileServer
{
	public static class Program
	{
		public const string Prefix = "http://localhost:8096/";

		public static void Main()
		{
			string root = AppDomain.CurrentDomain.BaseDirectory;
			var listener = new HttpListener();
			listener.Prefixes.Add(Prefix);
			listener.Start();
			while (true)
			{
				HttpListenerContext context = listener.GetContext();
				string path = Path.GetFullPath(Path.Combine(root, context.Request.Url.AbsolutePath.TrimStart('/')));
				using (HttpListenerResponse response = context.Response)
				{
					if (!path.StartsWith(root, StringComparison.Ordinal) || !File.Exists(path))
					{
						response.StatusCode = (int)HttpStatusCode.NotFound;
						continue;
					}
					byte[] content = File.ReadAllBytes(path);
					response.OutputStream.Write(content, 0, content.Length);
				}
			}
		}
	}
}
