/*
 * Builds a read-only text box for viewing document content and empties the program's temporary
 * folder. GetText shows the content as text only when it is valid UTF-8 without non-whitespace
 * control characters; otherwise it shows Base64.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Lantevan.Lss.Logic.Documents;
using Lantevan.Lss.Logic.DocumentView;

namespace Lantevan.Lss.Logic.Implementation.DocumentView
{
	/// <summary>
	/// Просмотр документа: текст, если данные - текст UTF-8, иначе Base64.
	/// </summary>
	public sealed class DocumentViewerFactory : IDocumentViewerFactory
	{
		public Control CreateViewer(Document document)
		{
			return new TextBox
			{
				Name = "documentViewer",
				Multiline = true,
				ReadOnly = true,
				ScrollBars = ScrollBars.Both,
				Dock = DockStyle.Fill,
				Text = GetText(document.Content ?? new byte[0])
			};
		}

		private static string GetText(byte[] content)
		{
			try
			{
				// The second argument makes invalid byte sequences throw instead of becoming
				// replacement characters; the thrown exception derives from ArgumentException.
				string text = new UTF8Encoding(false, true).GetString(content);
				if (!text.Any(x => char.IsControl(x) && !char.IsWhiteSpace(x)))
				{
					return text;
				}
			}
			catch (ArgumentException)
			{
			}
			// Example: the single byte 0xFF is invalid UTF-8, so it is shown as "/w==".
			return Convert.ToBase64String(content);
		}
	}

	/// <summary>
	/// Временная папка программы.
	/// </summary>
	public sealed class TempFileStorage : ITempFileStorage
	{
		public static readonly string FolderPath = Path.Combine(Path.GetTempPath(), "Lantevan.Lss");

		/// <summary>
		/// Removes everything inside the folder but keeps the folder itself; a missing folder is
		/// not an error.
		/// </summary>
		public void Clear()
		{
			if (!Directory.Exists(FolderPath))
			{
				return;
			}
			foreach (string file in Directory.GetFiles(FolderPath))
			{
				File.Delete(file);
			}
			foreach (string directory in Directory.GetDirectories(FolderPath))
			{
				Directory.Delete(directory, true);
			}
		}
	}

	public sealed class FileExtensionChecker : IFileExtensionChecker
	{
	}

	public sealed class FileSystem : IFileSystem
	{
	}
}
