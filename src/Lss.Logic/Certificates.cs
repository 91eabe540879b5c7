/*
 * Interfaces for finding certificates in stores, keeping a default certificate, letting the user
 * choose a certificate in a dialog, and recording which key container holds each certificate's
 * private key.
 */
using System.Security.Cryptography.X509Certificates;
using Lantevan.Lss.Logic.Cryptography;

namespace Lantevan.Lss.Logic
{
	public interface ICertificateStore
	{
		/// <summary>
		/// The store name and location are passed explicitly; AppSettings looks up thumbprints in
		/// the current user's personal store.
		/// </summary>
		X509Certificate2 GetByThumbprint(string thumbprint, StoreName storeName, StoreLocation location);

		X509Certificate2Collection GetCertificates(CertificateVerifyFlags verifyFlags);

		X509Certificate2Collection GetSignApplicableCertificates(CertificateVerifyFlags verifyFlags);

		string ToJson(X509Certificate2 certificate);
	}

	public interface IAppSettings
	{
		X509Certificate2 DefaultCertificate { get; set; }
	}

	public interface IDialogCertificateSelector
	{
		X509Certificate2 SelectCertificate(bool needOnlyWithPrivateKey, CertificateVerifyFlags verifyFlags);

		void TryActivate();
	}

	/// <summary>
	/// Связь сертификата (по отпечатку) с контейнером его закрытого ключа.
	/// </summary>
	public interface IPrivateKeyLinkStore
	{
		void Link(string thumbprint, string containerName);

		string GetContainerName(string thumbprint);
	}
}
