using System.Windows.Forms;
using Lantevan.Lss.Logic.Documents;

namespace Lantevan.Lss.Logic.Documents
{
	/// <summary>
	/// То, что диалог авторизации показывает пользователю.
	/// </summary>
	public abstract class Document
	{
		protected Document(string operation, byte[] content, bool requiresCertificate)
		{
			Operation = operation;
			Content = content;
			RequiresCertificate = requiresCertificate;
		}

		public string Operation { get; }

		public byte[] Content { get; }

		public bool RequiresCertificate { get; }
	}
}

namespace Lantevan.Lss.Logic.DocumentView
{
	public interface IDocumentViewerFactory
	{
		Control CreateViewer(Document document);
	}

	public interface ITempFileStorage
	{
		void Clear();
	}

	public interface IFileExtensionChecker
	{
	}

	public interface IFileSystem
	{
	}
}

namespace Lantevan.Lss.Logic.CryptoProviders
{
	public interface ICryptoProviderInformer
	{
		/// <summary>
		/// Имя криптопровайдера для запроса; пустое имя дает провайдер по умолчанию.
		/// </summary>
		string GetCryptoProvider(string name);
	}
}

namespace Lantevan.Lss.Logic.CertificateCreation
{
	public interface IPrivateKeyContainerName
	{
		string NameForCsp { get; }
	}

	/// <summary>
	/// Запросы на сертификат: открытый ключ (модуль RSA в Base64) и контейнер его закрытого ключа.
	/// </summary>
	public interface ICertificateRequestStore
	{
		void Add(string publicKey, string containerName);

		string GetContainerName(string publicKey);
	}
}
