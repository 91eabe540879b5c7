/*
 * Reads certificates from Windows certificate stores and filters them for display, signing and
 * decryption. Every query goes through Read, which opens the store read-only, takes a snapshot of
 * its certificates and passes each through WithPrivateKey. As a result, a certificate whose key
 * lives in a separately linked CSP container comes back with that key attached. The filters then
 * apply the verifier and, for signing, checks for a private key and for the signature key usage.
 */
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using Lantevan.CustomBazinga.Pki.Oid;
using Lantevan.Lss.Common.Extensions;
using Lantevan.Lss.Logic.Cryptography;

namespace Lantevan.Lss.Logic.Implementation
{
	public sealed class CertificateStore : ICertificateStore
	{
		private readonly ICertificateVerifier certificateVerifier;
		private readonly IPrivateKeyLinkStore privateKeyLinkStore;

		public CertificateStore(IPrivateKeyLinkStore privateKeyLinkStore, ICertificateVerifier certificateVerifier)
		{
			this.privateKeyLinkStore = privateKeyLinkStore;
			this.certificateVerifier = certificateVerifier;
		}

		public X509Certificate2 GetByThumbprint(string thumbprint, StoreName storeName, StoreLocation location)
		{
			// The thumbprint comparison ignores case, so "ab12" finds "AB12"; the method returns
			// null when no certificate matches.
			return Read(storeName, location).FirstOrDefault(x => string.Equals(x.Thumbprint, thumbprint, System.StringComparison.OrdinalIgnoreCase));
		}

		public X509Certificate2Collection GetCertificates(CertificateVerifyFlags verifyFlags)
		{
			return new X509Certificate2Collection(Read(StoreName.My, StoreLocation.CurrentUser)
				.Where(x => certificateVerifier.IsVerified(x, verifyFlags))
				.ToArray());
		}

		public X509Certificate2Collection GetSignApplicableCertificates(CertificateVerifyFlags verifyFlags)
		{
			return new X509Certificate2Collection(Read(StoreName.My, StoreLocation.CurrentUser)
				.Where(x => x.HasPrivateKey && x.HasDigitalSignatureKeyUsage() && certificateVerifier.IsVerified(x, verifyFlags))
				.ToArray());
		}

		public string ToJson(X509Certificate2 certificate)
		{
			return certificate.ToJson();
		}

		private List<X509Certificate2> Read(StoreName storeName, StoreLocation location)
		{
			var store = new X509Store(storeName, location);
			store.Open(OpenFlags.ReadOnly);
			try
			{
				return store.Certificates.Cast<X509Certificate2>().Select(WithPrivateKey).ToList();
			}
			finally
			{
				// Closing in finally releases the store even when attaching a key throws for one
				// certificate.
				store.Close();
			}
		}

		/// <summary>
		/// Сертификат хранилища без ключа получает ключ из связанного с ним контейнера.
		/// </summary>
		private X509Certificate2 WithPrivateKey(X509Certificate2 certificate)
		{
			// The link store is queried only for keyless certificates; a null result means there
			// is no link, and the certificate passes through unchanged.
			string containerName = certificate.HasPrivateKey ? null : privateKeyLinkStore.GetContainerName(certificate.Thumbprint);
			if (containerName == null)
			{
				return certificate;
			}
			// CopyWithPrivateKey returns a new certificate joined to the opened container key;
			// OpenKey throws if that container no longer exists.
			return certificate.CopyWithPrivateKey(PrivateKeyLinkStore.OpenKey(containerName));
		}
	}
}
