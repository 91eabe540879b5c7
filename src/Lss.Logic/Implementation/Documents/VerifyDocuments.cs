/*
 * Defines the documents for verifying a CMS signature, encrypting, decrypting, and decrypting with
 * a signature check, each built from its task. Each method calls the supplied cryptographic
 * service on the task's bytes. It then packs the Base64 result into a report that carries the
 * task's RequestId. DocumentToDecryptAndVerify reverses DocumentToSignAndEncrypt: it decrypts the
 * envelope to a signature, verifies that signature and then extracts the signed content.
 */
using System;
using System.Security.Cryptography.X509Certificates;
using Lantevan.Lss.Common.Extensions;
using Lantevan.Lss.Contracts.Reports;
using Lantevan.Lss.Contracts.Reports.Base;
using Lantevan.Lss.Contracts.Tasks;
using Lantevan.Lss.Logic.Cryptography;
using Lantevan.Lss.Logic.Documents;
using Lantevan.Lss.Logic.Implementation.Documents;

namespace Lss.Logic.Implementation.Documents
{
	public sealed class DocumentToVerifySign : Document
	{
		private readonly VerifyTask task;

		public DocumentToVerifySign(VerifyTask task)
			: base("Проверка подписи", task.Signature, false)
		{
			this.task = task;
		}

		public ReportBase VerifySign(ISignatureVerifier signatureVerifier)
		{
			// With SignatureVerifier, an invalid signature throws here, so no report is produced
			// for it; the certificate is the first signer's.
			X509Certificate2 certificate = signatureVerifier.Verify(task.Signature);
			return new VerifySignReport(task.RequestId) { SignCertificateJson = certificate.ToJson() };
		}
	}

	public sealed class DocumentToEncrypt : Document
	{
		private readonly EncryptTask task;

		public DocumentToEncrypt(EncryptTask task)
			: base("Шифрование данных", task.DataToEncrypt, false)
		{
			this.task = task;
		}

		public ReportBase Encrypt(IEncryptor encryptor)
		{
			// Recipient certificates are checked and parsed by the same helper used for
			// sign-and-encrypt.
			byte[] encryptedData = encryptor.Encrypt(task.DataToEncrypt, Recipients.Get(task.RecipientCertificates));
			return new EncryptReport(task.RequestId) { EncryptedData = Convert.ToBase64String(encryptedData) };
		}
	}

	public sealed class DocumentToDecrypt : Document
	{
		private readonly IDecryptor decryptor;
		private readonly DecryptTask task;

		public DocumentToDecrypt(DecryptTask task, IDecryptor decryptor)
			: base("Расшифрование данных", task.EncryptedData, false)
		{
			this.task = task;
			this.decryptor = decryptor;
		}

		public ReportBase Decrypt()
		{
			// The decryptor comes through the constructor, while the other documents in this file
			// receive their services per call.
			return new DecryptReport(task.RequestId) { DecryptedData = Convert.ToBase64String(decryptor.Decrypt(task.EncryptedData)) };
		}
	}

	public sealed class DocumentToDecryptAndVerify : Document
	{
		private readonly DecryptAndVerifyTask task;

		public DocumentToDecryptAndVerify(DecryptAndVerifyTask task)
			: base("Расшифрование данных и проверка подписи", task.EnctyptedDataAndSign, false)
		{
			this.task = task;
		}

		public DecryptAndVerifySignReport DecryptAndVerifySign(IDecryptor decryptor, ISignatureVerifier signatureVerifier)
		{
			// The decrypted content is the CMS signature that was produced before encryption.
			byte[] signature = decryptor.Decrypt(task.EnctyptedDataAndSign);
			// The signature is checked before its content is extracted, so content whose signature
			// fails the check does not reach the report.
			X509Certificate2 certificate = signatureVerifier.Verify(signature);
			return new DecryptAndVerifySignReport(task.RequestId)
			{
				Data = Convert.ToBase64String(signatureVerifier.GetSignedContent(signature)),
				SignCertificateJson = certificate.ToJson()
			};
		}
	}
}
