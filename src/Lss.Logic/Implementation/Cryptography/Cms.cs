/*
 * Implements the CMS operations: attached signing and co-signing, signature verification and
 * content extraction, encryption for recipient certificates, decryption with the user's own
 * certificates, and hashing. Signer and SignatureVerifier share Decode, so a signature made here
 * can be co-signed, verified or encrypted again. Decryptor opens the envelope with keys found
 * through the certificate store.
 */
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.Pkcs;
using System.Security.Cryptography.X509Certificates;
using Lantevan.Lss.Logic.Cryptography;

namespace Lantevan.Lss.Logic.Implementation.Cryptography
{
	public sealed class Signer : ISigner
	{
		public byte[] Sign(byte[] data, X509Certificate2 certificate)
		{
			// false keeps the content embedded in the signature, which is what IsAttachedSignature
			// later detects.
			return AddSignature(new SignedCms(new ContentInfo(data), false), certificate);
		}

		public byte[] CoSign(byte[] signature, X509Certificate2 certificate)
		{
			// Decoding keeps the existing signers and content, and ComputeSignature appends one
			// more signer.
			return AddSignature(SignatureVerifier.Decode(signature), certificate);
		}

		private static byte[] AddSignature(SignedCms signedCms, X509Certificate2 certificate)
		{
			signedCms.ComputeSignature(new CmsSigner(certificate)
			{
				DigestAlgorithm = new Oid("2.16.840.1.101.3.4.2.1"),
				IncludeOption = X509IncludeOption.EndCertOnly
			});
			return signedCms.Encode();
		}
	}

	public sealed class SignatureVerifier : ISignatureVerifier
	{
		public X509Certificate2 Verify(byte[] signature)
		{
			SignedCms signedCms = Decode(signature);
			// true checks the signatures only; certificate validity is left to the certificate
			// verifier.
			signedCms.CheckSignature(true);
			// With several signers, only the first signer's certificate is returned.
			return signedCms.SignerInfos[0].Certificate;
		}

		public byte[] GetSignedContent(byte[] signature)
		{
			return Decode(signature).ContentInfo.Content;
		}

		public bool IsAttachedSignature(byte[] data)
		{
			try
			{
				// Data that cannot be decoded and detached signatures both count as not attached.
				return !Decode(data).Detached;
			}
			catch (CryptographicException)
			{
				return false;
			}
		}

		internal static SignedCms Decode(byte[] signature)
		{
			var signedCms = new SignedCms();
			signedCms.Decode(signature);
			return signedCms;
		}
	}

	public sealed class Encryptor : IEncryptor
	{
		public byte[] Encrypt(byte[] data, X509Certificate2Collection recipients)
		{
			var envelopedCms = new EnvelopedCms(new ContentInfo(data));
			// Recipients are identified by issuer and serial number, so decryption needs a
			// certificate that matches both.
			envelopedCms.Encrypt(new CmsRecipientCollection(SubjectIdentifierType.IssuerAndSerialNumber, recipients));
			return envelopedCms.Encode();
		}
	}

	public sealed class Decryptor : IDecryptor
	{
		private readonly ICertificateStore certificateStore;

		public Decryptor(ICertificateStore certificateStore)
		{
			this.certificateStore = certificateStore;
		}

		public byte[] Decrypt(byte[] encryptedData)
		{
			var envelopedCms = new EnvelopedCms();
			envelopedCms.Decode(encryptedData);
			// NoFlags applies no verification filter; only certificates that carry a private key
			// are offered to Decrypt as extra key sources.
			X509Certificate2[] userCertificates = certificateStore.GetCertificates(CertificateVerifyFlags.NoFlags)
				.Cast<X509Certificate2>().Where(x => x.HasPrivateKey).ToArray();
			envelopedCms.Decrypt(new X509Certificate2Collection(userCertificates));
			return envelopedCms.ContentInfo.Content;
		}
	}

	public sealed class Hasher : IHasher
	{
		public byte[] ComputeHash(byte[] data)
		{
			using (SHA256 sha256 = SHA256.Create())
			{
				return sha256.ComputeHash(data);
			}
		}
	}

	public sealed class TimeStampService : ITimeStampService
	{
	}
}
