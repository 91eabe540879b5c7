/*
 * Records which CSP key container holds a certificate's private key, keyed by thumbprint in a
 * KeyValueFile, and opens that container's RSA key.
 */
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace Lantevan.Lss.Logic.Implementation
{
	public sealed class PrivateKeyLinkStore : IPrivateKeyLinkStore
	{
		private readonly KeyValueFile links;

		public PrivateKeyLinkStore(StoreLocation location)
		{
			links = new KeyValueFile("PrivateKeyLinks.txt", location);
		}

		public void Link(string thumbprint, string containerName)
		{
			// Upper-casing makes lookups independent of the thumbprint's case.
			links.Set(thumbprint.ToUpperInvariant(), containerName);
		}

		public string GetContainerName(string thumbprint)
		{
			return links.Get(thumbprint.ToUpperInvariant());
		}

		/// <summary>
		/// Ключ из существующего контейнера CSP.
		/// </summary>
		internal static RSACryptoServiceProvider OpenKey(string containerName)
		{
			// UseExistingKey makes the constructor throw when the container is absent, instead of
			// creating a new key.
			return new RSACryptoServiceProvider(new CspParameters { KeyContainerName = containerName, Flags = CspProviderFlags.UseExistingKey });
		}
	}
}
