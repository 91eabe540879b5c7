/*
 * Covers the two halves of issuing a user certificate. UserCertificateRequestCreator makes a
 * persisted 2048-bit RSA key in a named CSP container, builds a signed PKCS#10 request with
 * BouncyCastle, and records the key's modulus against the container name. UserCertificateInstaller
 * later looks up that container by the issued certificate's modulus, installs the certificate with
 * its key into the current user's personal store, and links the thumbprint to the container.
 * Create therefore has to run before the matching install.
 */
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Lantevan.Lss.Logic.CertificateCreation;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.Pkcs;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Pkcs;
using Org.BouncyCastle.Security;

namespace Lantevan.Lss.Logic.Implementation.CertificateCreation
{
	public sealed class CertificateRequestParameters
	{
		public string[] ExtendedKeyUsages { get; set; }

		public string Subject { get; set; }

		public string CryptoProvider { get; set; }

		public string ContainerNameForCsp { get; set; }
	}

	public sealed class CertificateRequestStore : ICertificateRequestStore
	{
		private readonly KeyValueFile requests = new KeyValueFile("CertificateRequests.txt");

		public void Add(string publicKey, string containerName)
		{
			requests.Set(publicKey, containerName);
		}

		public string GetContainerName(string publicKey)
		{
			return requests.Get(publicKey);
		}

		public static string GetPublicKey(RSA key)
		{
			// Only the public parameters are exported. The Base64 modulus identifies the key pair;
			// a 2048-bit key has a 256-byte modulus, which gives 344 characters.
			return Convert.ToBase64String(key.ExportParameters(false).Modulus);
		}
	}

	/// <summary>
	/// Создает ключ в именованном контейнере и запрос PKCS#10 на сертификат для него.
	/// </summary>
	public sealed class UserCertificateRequestCreator
	{
		private const int KeySize = 2048;
		private const int RsaFullProviderType = 1;
		private readonly ICertificateRequestStore certificateRequestStore;

		public UserCertificateRequestCreator(ICertificateRequestStore certificateRequestStore)
		{
			this.certificateRequestStore = certificateRequestStore;
		}

		public string Create(CertificateRequestParameters parameters)
		{
			var cspParameters = new CspParameters(RsaFullProviderType, parameters.CryptoProvider, parameters.ContainerNameForCsp);
			// PersistKeyInCsp keeps the key in the container after disposal, and the installer
			// later relies on that key.
			using (var key = new RSACryptoServiceProvider(KeySize, cspParameters) { PersistKeyInCsp = true })
			{
				AsymmetricCipherKeyPair keyPair = DotNetUtilities.GetRsaKeyPair(key);
				// X509Name parses a comma-separated distinguished name such as "CN=Test", and the
				// request is signed with the new private key.
				var request = new Pkcs10CertificationRequest("SHA256WITHRSA", new X509Name(parameters.Subject), keyPair.Public,
					CreateAttributes(parameters.ExtendedKeyUsages), keyPair.Private);
				// Recorded only after the request has been built, so an exception above leaves no
				// entry.
				certificateRequestStore.Add(CertificateRequestStore.GetPublicKey(key), parameters.ContainerNameForCsp);
				return Convert.ToBase64String(request.GetDerEncoded());
			}
		}

		private static DerSet CreateAttributes(string[] extendedKeyUsages)
		{
			if (extendedKeyUsages == null || extendedKeyUsages.Length == 0)
			{
				// With no usages, the request carries no attributes at all.
				return null;
			}
			var extensions = new X509ExtensionsGenerator();
			extensions.AddExtension(X509Extensions.ExtendedKeyUsage, false,
				new ExtendedKeyUsage(extendedKeyUsages.Select(x => KeyPurposeID.GetInstance(new DerObjectIdentifier(x))).ToArray()));
			return new DerSet(new AttributePkcs(PkcsObjectIdentifiers.Pkcs9AtExtensionRequest, new DerSet(extensions.Generate())));
		}
	}

	/// <summary>
	/// Устанавливает сертификат, выпущенный по запросу, и связывает его с ключом запроса.
	/// </summary>
	public sealed class UserCertificateInstaller
	{
		private readonly ICertificateRequestStore certificateRequestStore;
		private readonly IPrivateKeyLinkStore privateKeyLinkStore;

		public UserCertificateInstaller(ICertificateRequestStore certificateRequestStore, IPrivateKeyLinkStore privateKeyLinkStore)
		{
			this.certificateRequestStore = certificateRequestStore;
			this.privateKeyLinkStore = privateKeyLinkStore;
		}

		public void InstallCertificateIssuedByRequest(X509Certificate2 certificate)
		{
			// The shared modulus ties the issued certificate to its request, so a certificate for
			// a key that was never recorded is refused.
			string containerName = certificateRequestStore.GetContainerName(CertificateRequestStore.GetPublicKey(certificate.GetRSAPublicKey()))
				?? throw new InvalidOperationException("Не найден запрос, по которому выпущен сертификат.");
			var store = new X509Store(StoreName.My, StoreLocation.CurrentUser);
			store.Open(OpenFlags.ReadWrite);
			try
			{
				store.Add(certificate.CopyWithPrivateKey(PrivateKeyLinkStore.OpenKey(containerName)));
			}
			finally
			{
				store.Close();
			}
			// The link is written only after the store add succeeds; if adding throws, no link is
			// recorded.
			privateKeyLinkStore.Link(certificate.Thumbprint, containerName);
		}
	}
}
