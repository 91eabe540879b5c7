/*
 * Runs each CMS job of the service on fixed UTF-8 data and checks the answers with the framework's
 * own SignedCms and EnvelopedCms, so a service result must also decode and verify outside the
 * program. Call and Answer build the task as a dictionary of Base64 fields and unpack the named
 * answer field. Sign and Encrypt make inputs locally with the user certificate for the service to
 * read. The constructor runs again for each test and resets the licence, certificates and default
 * certificate, because all tests share one service and container.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.Pkcs;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using Lantevan.Lss.Logic;
using Xunit;

namespace Lantevan.LocalSignTray.Tests
{
	/// <summary>
	/// CMS jobs through the service, for the licensed and bypassed shop.example with the test user as default certificate.
	/// </summary>
	[Collection("Service")]
	public class CmsTests
	{
		private static readonly byte[] data = Encoding.UTF8.GetBytes("Документ для подписи");
		/// <summary>
		/// Filled from the array Install returns, whose order follows the names passed to it.
		/// </summary>
		private readonly X509Certificate2 ca;
		private readonly X509Certificate2 user;

		public CmsTests()
		{
			ServiceFixture.License(bypass: true);
			X509Certificate2[] certificates = TestCertificates.Install("user", "ca");
			user = certificates[0];
			ca = certificates[1];
			ServiceFixture.Container.Resolve<IAppSettings>().DefaultCertificate = user;
		}

		[Fact]
		public void SignMakesAttachedSignatureAndCoSignsASignature()
		{
			// Signing answers an attached signature. Signing that signature again adds a second
			// signer to it rather than wrapping it, since the content stays the original data.
			byte[] signature = Answer("SignTask", "DataToSign", data, "Signature");
			SignedCms cms = Decode(signature);
			Assert.Equal(data, cms.ContentInfo.Content);
			Assert.Equal(user.Thumbprint, cms.SignerInfos[0].Certificate.Thumbprint);

			cms = Decode(Answer("SignTask", "DataToSign", signature, "Signature"));
			Assert.Equal(2, cms.SignerInfos.Count);
			Assert.Equal(data, cms.ContentInfo.Content);
		}

		[Fact]
		public void VerifyNamesSignerAndRefusesAlteredContent()
		{
			byte[] signature = Sign(data);
			Assert.Contains(user.Thumbprint, (string)Call("VerifyTask", "Signature", signature)["SignCertificateJson"]);

			// The content of an attached signature sits in its encoding as it is, so flipping the
			// lowest bit of its first byte alters the signed data without breaking the structure,
			// and VerifyTask must then report failure.
			signature[IndexOf(signature, data)] ^= 1;
			Assert.False((bool)Call("VerifyTask", "Signature", signature)["IsSuccessful"]);
		}

		[Fact]
		public void SignedContentAnswersTheData()
		{
			Assert.Equal(data, Answer("SignedContentTask", "SignedData", Sign(data), "Content"));
		}

		[Fact]
		public void EncryptEnvelopesForRecipientsAndNeedsSome()
		{
			var cms = new EnvelopedCms();
			// Decrypting with the locally loaded user certificate, which carries the private key,
			// shows the envelope was made for that recipient.
			cms.Decode(Answer("EncryptTask", "DataToEncrypt", data, "EncryptedData", user));
			cms.Decrypt(new X509Certificate2Collection(TestCertificates.Load("user")));
			Assert.Equal(data, cms.ContentInfo.Content);

			// Without RecipientCertificates the task is refused with the missing-recipients
			// message.
			ServiceFixture.AssertError("Сертификаты получателей не заданы или некорректно закодированы в Base64.", Call("EncryptTask", "DataToEncrypt", data));
		}

		[Fact]
		public void DecryptNeedsTheUsersKey()
		{
			// The service decrypts an envelope made for the user certificate, whose key it holds,
			// but reports failure for one made for the untrusted certificate, which the
			// constructor did not install.
			Assert.Equal(data, Answer("DecryptTask", "EncryptedData", Encrypt(data, user), "DecryptedData"));
			Assert.False((bool)Call("DecryptTask", "EncryptedData", Encrypt(data, TestCertificates.Load("untrusted")))["IsSuccessful"]);
		}

		[Fact]
		public void SignAndEncryptThenDecryptAndVerifyGivesDataAndSigner()
		{
			// The output of SignAndEncryptTask feeds DecryptAndVerifyTask, which answers both the
			// original data and the signer's certificate.
			byte[] encrypted = Answer("SignAndEncryptTask", "DataToSignAndEncrypt", data, "SignedAndEncryptedData", user);
			Dictionary<string, object> report = Call("DecryptAndVerifyTask", "EnctyptedDataAndSign", encrypted);

			Assert.Equal(data, Convert.FromBase64String((string)report["Data"]));
			Assert.Contains(user.Thumbprint, (string)report["SignCertificateJson"]);
		}

		[Fact]
		public void HashIsSha256OfData()
		{
			Assert.Equal(SHA256.Create().ComputeHash(data), Answer("HashTask", "DataToHash", data, "Hash"));
		}

		[Fact]
		public void SpecialSign01SignsTheHashAndNeedsDigitalSignatureUsage()
		{
			// The answer carries the SHA-256 hash of the data and a PKCS#1 v1.5 signature over
			// that hash, checked here with the user's public key.
			Dictionary<string, object> report = Call("SpecialSign01Task", "DataToSign", data);
			byte[] hash = Convert.FromBase64String((string)report["Hash"]);
			Assert.Equal(SHA256.Create().ComputeHash(data), hash);
			Assert.True(user.GetRSAPublicKey().VerifyHash(hash, Convert.FromBase64String((string)report["Sign"]), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1));
			Assert.Contains(user.Thumbprint, (string)report["SignCertificateJson"]);

			// With the CA as default and certificate verification off, the task still refuses, so
			// the key usage check does not depend on that verification.
			ServiceFixture.Container.Resolve<IAppSettings>().DefaultCertificate = ca;
			ServiceFixture.AssertError("Сертификат не предназначен для подписи документов", ServiceFixture.Call("SpecialSign01Task",
				new { RequestId = "s", DataToSign = Convert.ToBase64String(data), VerifyCertificate = false }));
		}

		[Theory]
		[InlineData("SignTask", "DataToSign", "Данные для подписи пустые или некорректно закодированы в Base64.")]
		[InlineData("EncryptTask", "DataToEncrypt", "Данные для шифрования пустые или некорректно закодированы в Base64.")]
		[InlineData("DecryptTask", "EncryptedData", "Данные для расшифровки пустые или некорректно закодированы в Base64.")]
		[InlineData("SignAndEncryptTask", "DataToSignAndEncrypt", "Данные для подписи и шифрования пустые или некорректно закодированы в Base64.")]
		[InlineData("DecryptAndVerifyTask", "EnctyptedDataAndSign", "Данные для расшифровки и проверки пустые или некорректно закодированы в Base64.")]
		[InlineData("HashTask", "DataToHash", "Данные для хеширования пустые или некорректно закодированы в Base64.")]
		[InlineData("SignedContentTask", "SignedData", "Данные подписи пустые или некорректно закодированы в Base64")]
		[InlineData("SpecialSign01Task", "DataToSign", "Не заданы данные для подписи.")]
		public void EmptyOrNonBase64DataAnswersTheProcessorsMessage(string type, string field, string message)
		{
			// An empty string and text that is not Base64 must each give the processor's own
			// message; SpecialSign01Task's wording differs from the others.
			foreach (string value in new[] { "", "не Base64" })
			{
				ServiceFixture.AssertError(message, ServiceFixture.Call(type, new Dictionary<string, object> { ["RequestId"] = "e", [field] = value }));
			}
		}

		/// <summary>
		/// The type name doubles as RequestId; a recipient is sent as a one-element array holding
		/// its DER encoding in Base64.
		/// </summary>
		private static Dictionary<string, object> Call(string type, string field, byte[] value, X509Certificate2 recipient = null)
		{
			var task = new Dictionary<string, object> { ["RequestId"] = type, [field] = Convert.ToBase64String(value) };
			if (recipient != null)
			{
				task["RecipientCertificates"] = new[] { Convert.ToBase64String(recipient.RawData) };
			}
			return ServiceFixture.Call(type, task);
		}

		private static byte[] Answer(string type, string field, byte[] value, string answerField, X509Certificate2 recipient = null)
		{
			Dictionary<string, object> report = Call(type, field, value, recipient);
			// When the answer field is missing, the report's values, error message included,
			// become the failure text.
			Assert.True(report.ContainsKey(answerField), string.Join(", ", report.Values));
			return Convert.FromBase64String((string)report[answerField]);
		}

		private static SignedCms Decode(byte[] signature)
		{
			var cms = new SignedCms();
			cms.Decode(signature);
			// Checks the signature only, without building the signer's chain, and throws if it
			// does not match.
			cms.CheckSignature(true);
			return cms;
		}

		/// <summary>
		/// Makes an attached signature locally with the user certificate, independent of the
		/// service.
		/// </summary>
		private static byte[] Sign(byte[] content)
		{
			var cms = new SignedCms(new ContentInfo(content));
			cms.ComputeSignature(new CmsSigner(TestCertificates.Load("user")));
			return cms.Encode();
		}

		private static byte[] Encrypt(byte[] content, X509Certificate2 recipient)
		{
			var cms = new EnvelopedCms(new ContentInfo(content));
			cms.Encrypt(new CmsRecipient(recipient));
			return cms.Encode();
		}

		/// <summary>
		/// Answers the first offset where part starts in source; the loop ends only on a match, so
		/// part must occur in source.
		/// </summary>
		private static int IndexOf(byte[] source, byte[] part)
		{
			for (int i = 0; ; i++)
			{
				if (source.Skip(i).Take(part.Length).SequenceEqual(part))
				{
					return i;
				}
			}
		}
	}
}
