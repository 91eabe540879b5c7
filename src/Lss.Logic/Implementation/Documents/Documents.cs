/*
 * Defines the documents built from signing, XML and certificate-request tasks, and the operation
 * each one performs. Each document passes a title and content bytes to the Document base, keeps
 * its task, and receives the services it needs as method arguments. The signing documents detect
 * at construction whether the data is already an attached CMS signature and then co-sign instead
 * of signing. Recipients turns the task's certificate bytes into the collection used for
 * encryption.
 */
using System;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using Lantevan.CustomBazinga.Xml;
using Lantevan.Lss.Common.Extensions;
using Lantevan.Lss.Contracts.Reports;
using Lantevan.Lss.Contracts.Reports.Base;
using Lantevan.Lss.Contracts.Reports.Xml;
using Lantevan.Lss.Contracts.Tasks;
using Lantevan.Lss.Contracts.Tasks.Xml;
using Lantevan.Lss.Logic.CertificateCreation;
using Lantevan.Lss.Logic.Cryptography;
using Lantevan.Lss.Logic.Documents;

namespace Lantevan.Lss.Logic.Implementation.Documents
{
	public sealed class DocumentToSign : Document
	{
		/// <summary>
		/// Set once at construction, so the choice between signing and co-signing is fixed for the
		/// lifetime of this document.
		/// </summary>
		private readonly bool isSignature;
		private readonly SignTask task;

		public DocumentToSign(SignTask task, ISignatureVerifier signatureVerifier)
			: base("Подпись данных", task.DataToSign, true)
		{
			this.task = task;
			isSignature = signatureVerifier.IsAttachedSignature(task.DataToSign);
		}

		/// <summary>
		/// Данные, которые уже являются присоединенной подписью, получают еще одну подпись.
		/// </summary>
		public ReportBase Sign(X509Certificate2 certificate, ISigner signer)
		{
			return new SignReport(task.RequestId)
			{
				Signature = Convert.ToBase64String(SignData(task.DataToSign, isSignature, certificate, signer))
			};
		}

		/// <summary>
		/// Shared with DocumentToSignAndEncrypt so both treat existing signatures the same way.
		/// </summary>
		internal static byte[] SignData(byte[] data, bool isSignature, X509Certificate2 certificate, ISigner signer)
		{
			return isSignature ? signer.CoSign(data, certificate) : signer.Sign(data, certificate);
		}
	}

	public sealed class DocumentToSignAndEncrypt : Document
	{
		private readonly bool isSignature;
		private readonly SignAndEncryptTask task;

		public DocumentToSignAndEncrypt(SignAndEncryptTask task, ISignatureVerifier signatureVerifier)
			: base("Подпись и шифрование данных", task.DataToSignAndEncrypt, true)
		{
			this.task = task;
			isSignature = signatureVerifier.IsAttachedSignature(task.DataToSignAndEncrypt);
		}

		public SignAndEncryptReport SignAndEncrypt(X509Certificate2 certificate, ISigner signer, IEncryptor encryptor, string requestId)
		{
			// Recipients are parsed before signing, so a missing or malformed recipient
			// certificate fails before the private key is used.
			X509Certificate2Collection recipients = Recipients.Get(task.RecipientCertificates);
			byte[] signature = DocumentToSign.SignData(task.DataToSignAndEncrypt, isSignature, certificate, signer);
			return new SignAndEncryptReport(requestId)
			{
				SignedAndEncryptedData = Convert.ToBase64String(encryptor.Encrypt(signature, recipients))
			};
		}
	}

	public sealed class SpecialSign01Document : Document
	{
		private readonly SpecialSign01Task task;

		public SpecialSign01Document(SpecialSign01Task task)
			: base("Вычисление хеша и подпись данных", task.DataToSign, true)
		{
			this.task = task;
		}

		public bool? VerifyCertificate => task.VerifyCertificate;

		public byte[] GetRawData()
		{
			return task.DataToSign;
		}
	}

	public sealed class DocumentToSignXml : Document
	{
		private readonly SignXmlTask task;

		public DocumentToSignXml(SignXmlTask task)
			: base("Подпись XML-документа", Encoding.UTF8.GetBytes(task.XmlToSign ?? string.Empty), true)
		{
			this.task = task;
		}

		public byte[] Sign(X509Certificate2 certificate, XmlSigner xmlSigner)
		{
			// The original string is passed on, not the UTF-8 bytes given to the base.
			return xmlSigner.Sign(task.XmlToSign, certificate);
		}
	}

	public sealed class DocumentToVerifySignedXml : Document
	{
		/// <summary>
		/// UseRevocationList makes CertificateVerifier build the chain with online revocation
		/// checking.
		/// </summary>
		private const CertificateVerifyFlags VerifyFlags = CertificateVerifyFlags.CheckSignatureWithKey | CertificateVerifyFlags.UseRevocationList;
		private readonly VerifySignedXmlTask task;

		public DocumentToVerifySignedXml(VerifySignedXmlTask task)
			: base("Проверка подписи XML-документа", Encoding.UTF8.GetBytes(task.SignedXml ?? string.Empty), false)
		{
			this.task = task;
		}

		public XmlVerificationResult VerifyXml(XmlSignVerifier xmlSignVerifier, ICertificateVerifier certificateVerifier)
		{
			bool isSignatureValid = xmlSignVerifier.Verify(task.SignedXml, out X509Certificate2 certificate);
			// Certificate validity is reported separately from signature validity; IsVerified
			// turns a failed chain into false rather than an exception.
			return new XmlVerificationResult(task.RequestId, isSignatureValid, certificateVerifier.IsVerified(certificate, VerifyFlags), certificate);
		}
	}

	public sealed class XmlVerificationResult
	{
		private readonly X509Certificate2 certificate;
		private readonly bool isCertificateValid;
		private readonly bool isSignatureValid;
		private readonly string requestId;

		public XmlVerificationResult(string requestId, bool isSignatureValid, bool isCertificateValid, X509Certificate2 certificate)
		{
			this.requestId = requestId;
			this.isSignatureValid = isSignatureValid;
			this.isCertificateValid = isCertificateValid;
			this.certificate = certificate;
		}

		public VerifySignedXmlReport ToReport()
		{
			return new VerifySignedXmlReport(requestId)
			{
				IsSignatureValid = isSignatureValid,
				IsCertificateValid = isCertificateValid,
				SignCertificateJson = certificate.ToJson()
			};
		}
	}

	public sealed class CertificateRequestDocument : Document
	{
		public CertificateRequestDocument(string subject, string[] extendedKeyUsages, string cryptoProvider, IPrivateKeyContainerName privateKeyContainerName)
			: base("Создание запроса на сертификат", Encoding.UTF8.GetBytes(subject), false)
		{
			Subject = subject;
			ExtendedKeyUsages = extendedKeyUsages;
			CryptoProvider = cryptoProvider;
			PrivateKeyContainerName = privateKeyContainerName;
		}

		public string Subject { get; }

		public string[] ExtendedKeyUsages { get; }

		public string CryptoProvider { get; }

		public IPrivateKeyContainerName PrivateKeyContainerName { get; }
	}

	internal static class Recipients
	{
		public static X509Certificate2Collection Get(byte[][] certificates)
		{
			// A null array, an empty array and any null entry are all rejected with one message.
			if (certificates == null || certificates.Length == 0 || certificates.Any(x => x == null))
			{
				throw new ArgumentException("Сертификаты получателей не заданы или некорректно закодированы в Base64.");
			}
			// Each entry is parsed as an encoded certificate; bytes that are not a certificate
			// make the constructor throw.
			return new X509Certificate2Collection(certificates.Select(x => new X509Certificate2(x)).ToArray());
		}
	}
}
