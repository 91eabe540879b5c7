/*
 * Tells whether a certificate allows digital signatures, and produces a SHA-256 hash of data
 * together with its RSA signature made with the certificate's private key. HashSignResult only
 * carries the two byte arrays back to the caller.
 */
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace Lantevan.CustomBazinga.Pki.Oid
{
	public static class KeyUsageExtensions
	{
		private const string KeyUsageOid = "2.5.29.15";

		/// <summary>
		/// Без расширения "использование ключа" подпись разрешена.
		/// </summary>
		public static bool HasDigitalSignatureKeyUsage(this X509Certificate2 certificate)
		{
			// The indexer finds the extension by OID and yields null when the certificate has
			// none, which is what the null test below relies on.
			X509Extension extension = certificate.Extensions[KeyUsageOid];
			return extension == null
				|| new X509KeyUsageExtension(extension, extension.Critical).KeyUsages.HasFlag(X509KeyUsageFlags.DigitalSignature);
		}
	}
}

namespace Lantevan.CustomBazinga.Pki.Crypt
{
	public sealed class HashSignResult
	{
		public HashSignResult(byte[] hash, byte[] sign)
		{
			Hash = hash;
			Sign = sign;
		}

		public byte[] Hash { get; }

		public byte[] Sign { get; }
	}

	public static class CryptSign
	{
		/// <summary>
		/// Хеш SHA-256 данных и подпись RSA этого хеша закрытым ключом сертификата.
		/// </summary>
		public static HashSignResult HashAndSign(X509Certificate2 certificate, byte[] data)
		{
			byte[] hash;
			using (SHA256 sha256 = SHA256.Create())
			{
				hash = sha256.ComputeHash(data);
			}
			RSA key = certificate.GetRSAPrivateKey();
			// SignHash takes the digest that is already computed, so the data is hashed once and
			// that same hash is returned next to the signature.
			return new HashSignResult(hash, key.SignHash(hash, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1));
		}
	}
}
