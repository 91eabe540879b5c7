/*
 * Stores the user's default certificate as its thumbprint in a key-value settings file. Each read
 * resolves it again from the current user's personal store.
 */
using System.Security.Cryptography.X509Certificates;

namespace Lantevan.Lss.Logic.Implementation
{
	/// <summary>
	/// Настройки пользователя: сертификат по умолчанию хранится как отпечаток.
	/// </summary>
	public sealed class AppSettings : IAppSettings
	{
		private const string DefaultCertificateKey = "DefaultCertificate";
		private readonly ICertificateStore certificateStore;
		private readonly KeyValueFile settings = new KeyValueFile("Settings.txt");

		public AppSettings(ICertificateStore certificateStore)
		{
			this.certificateStore = certificateStore;
		}

		public X509Certificate2 DefaultCertificate
		{
			get
			{
				string thumbprint = settings.Get(DefaultCertificateKey);
				// A missing key yields null without querying the certificate store.
				return thumbprint == null
					? null
					: certificateStore.GetByThumbprint(thumbprint, StoreName.My, StoreLocation.CurrentUser);
			}
			set
			{
				// Assigning null passes null instead of a thumbprint.
				settings.Set(DefaultCertificateKey, value?.Thumbprint);
			}
		}
	}
}
