/*
 * Verification flags and interfaces for signing, co-signing, verifying, encrypting, decrypting and
 * hashing raw bytes with X.509 certificates.
 */
using System;
using System.Security.Cryptography.X509Certificates;

namespace Lantevan.Lss.Logic.Cryptography
{
	/// <summary>
	/// Each value is a distinct power of two, so flags combine with OR. For example, 1 | 2 | 4 = 7
	/// is the set DialogAuthorizer uses.
	/// </summary>
	[Flags]
	public enum CertificateVerifyFlags
	{
		NoFlags = 0,
		IgnoreCertificatePeriod = 1,
		UseRevocationList = 2,
		VerifyCertificateExtensions = 4,
		CheckSignatureWithKey = 8,
		CheckSignatureWithCrl = 16,
		CheckSignatureOnline = 32
	}

	public interface ICertificateVerifier
	{
		void Verify(X509Certificate2 certificate, CertificateVerifyFlags flags);

		/// <summary>
		/// Takes the same flags as Verify, but reports its outcome through a bool, whereas Verify
		/// returns nothing.
		/// </summary>
		bool IsVerified(X509Certificate2 certificate, CertificateVerifyFlags flags);
	}

	public interface ISigner
	{
		byte[] Sign(byte[] data, X509Certificate2 certificate);

		byte[] CoSign(byte[] signature, X509Certificate2 certificate);
	}

	public interface ISignatureVerifier
	{
		/// <summary>
		/// Проверяет присоединенную подпись и возвращает сертификат подписавшего.
		/// </summary>
		X509Certificate2 Verify(byte[] signature);

		byte[] GetSignedContent(byte[] signature);

		bool IsAttachedSignature(byte[] data);
	}

	public interface IEncryptor
	{
		byte[] Encrypt(byte[] data, X509Certificate2Collection recipients);
	}

	public interface IDecryptor
	{
		byte[] Decrypt(byte[] encryptedData);
	}

	public interface IHasher
	{
		byte[] ComputeHash(byte[] data);
	}

	public interface ITimeStampService
	{
	}
}
