/*
 * Drives certificate enrollment through the running service from start to finish. It asks the
 * service for a PKCS#10 request, checks the request's subject and extended key usage, issues a
 * certificate for its public key from the test CA, installs that certificate through the service
 * and then signs with it as the default certificate. MonoKeepsKeyOf reads the private key the
 * service stored for the request. Issue plays the CA with BouncyCastle. Install and Store check
 * the result in the current user's personal store. The steps share the service's key containers
 * and store, so their order matters: a certificate installs only for a key the service made a
 * request for.
 */
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.Pkcs;
using System.Security.Cryptography.X509Certificates;
using Lantevan.Lss.Logic;
using Lantevan.Lss.Logic.Implementation;
using Lantevan.Lss.Logic.Implementation.CertificateCreation;
using Org.BouncyCastle.Asn1.Pkcs;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Operators;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Pkcs;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.X509;
using Xunit;

namespace Lantevan.LocalSignTray.Tests
{
	[Collection("Service")]
	public class CertificateRequestTests
	{
		/// <summary>
		/// Object identifier of the client-authentication extended key usage; the request is later
		/// checked to carry it as KeyPurposeID.IdKPClientAuth.
		/// </summary>
		private const string ClientAuthentication = "1.3.6.1.5.5.7.3.2";

		[Fact]
		public void RequestIssueInstallAndSignWithTheNewCertificate()
		{
			ServiceFixture.License(bypass: true);
			TestCertificates.Install();
			// Each of these tasks must be refused: a blank subject, a subject that is not a
			// distinguished name, and a malformed usage identifier.
			foreach (object badTask in new object[]
			{
				new { RequestId = "r", Subject = " ", ExtendedKeyUsages = new[] { ClientAuthentication } },
				new { RequestId = "r", Subject = "не субъект", ExtendedKeyUsages = new[] { ClientAuthentication } },
				new { RequestId = "r", Subject = "CN=Test User", ExtendedKeyUsages = new[] { "1.3.x" } }
			})
			{
				Assert.False((bool)ServiceFixture.Call("CreateCertificateRequestTask", badTask)["IsSuccessful"]);
			}

			Pkcs10CertificationRequest request;
			// The request is asked for again until its stored key passes MonoKeepsKeyOf; the loop
			// relies on each call producing a new key pair even though RequestId stays the same.
			do
			{
				string rawData = (string)ServiceFixture.Call("CreateCertificateRequestTask",
					new { RequestId = "r", Subject = "CN=Test User, O=Test", ExtendedKeyUsages = new[] { ClientAuthentication } })["RawData"];
				request = new Pkcs10CertificationRequest(Convert.FromBase64String(rawData));
			}
			while (!MonoKeepsKeyOf(request));
			Assert.True(request.Verify());
			CertificationRequestInfo info = request.GetCertificationRequestInfo();
			// BouncyCastle prints the name without the space after the comma and keeps the order,
			// CN then O.
			Assert.Equal("CN=Test User,O=Test", info.Subject.ToString());
			// Assumes the request's first attribute is the extension request and that its first
			// value holds the extensions.
			var extensions = X509Extensions.GetInstance(AttributePkcs.GetInstance(info.Attributes[0]).AttrValues[0]);
			Assert.True(ExtendedKeyUsage.GetInstance(extensions.GetExtensionParsedValue(X509Extensions.ExtendedKeyUsage)).HasKeyPurposeId(KeyPurposeID.IdKPClientAuth));

			X509Certificate2 issued = Issue(info.Subject, request.GetPublicKey());
			// Installing the same certificate twice succeeds both times, and the store still holds
			// only one copy of it.
			Assert.True(Install(issued));
			Assert.True(Install(issued));
			Assert.Single(Store().Find(X509FindType.FindByThumbprint, issued.Thumbprint, false));
			// SignTask signs with the default certificate; the signature is checked for the
			// signature only, and its signer must be the new certificate.
			ServiceFixture.Container.Resolve<IAppSettings>().DefaultCertificate = issued;
			var signature = new SignedCms();
			signature.Decode(Convert.FromBase64String((string)ServiceFixture.Call("SignTask", new { RequestId = "s", DataToSign = "AQID" })["Signature"]));
			signature.CheckSignature(true);
			Assert.Equal(issued.Thumbprint, signature.SignerInfos[0].Certificate.Thumbprint);

			// A certificate for a key the service never made a request for (the untrusted test
			// certificate's key) is refused on install.
			X509Certificate2 unrequested = TestCertificates.Load("untrusted");
			Assert.False(Install(Issue(new X509Name(unrequested.Subject), DotNetUtilities.GetRsaPublicKey(unrequested.GetRSAPublicKey()))));
		}

		/// <summary>
		/// Mono attaches no private key to a certificate when D, DP, DQ or InverseQ of the key starts with a zero byte
		/// that DER would drop (about one key in fifty); Windows keeps every key, so such a request is made again.
		/// </summary>
		private static bool MonoKeepsKeyOf(Pkcs10CertificationRequest request)
		{
			// The private key is found by the container name the store derives from the request's
			// public key, and exported with its private parts.
			string publicKey = CertificateRequestStore.GetPublicKey(DotNetUtilities.ToRSA((RsaKeyParameters)request.GetPublicKey()));
			RSAParameters parameters;
			using (RSACryptoServiceProvider key = PrivateKeyLinkStore.OpenKey(new CertificateRequestStore().GetContainerName(publicKey)))
			{
				parameters = key.ExportParameters(true);
			}
			// Each private value may start with a zero byte only if the next byte has its top bit
			// set. For example, a D beginning 00 7F fails and a new request is made, while 00 80
			// or 3A passes.
			return new[] { parameters.D, parameters.DP, parameters.DQ, parameters.InverseQ }.All(x => x[0] != 0 || x[1] >= 0x80);
		}

		/// <summary>
		/// Sends the certificate's DER bytes as Base64 and answers whether the service reported
		/// success.
		/// </summary>
		private static bool Install(X509Certificate2 certificate)
		{
			return (bool)ServiceFixture.Call("InstallCertificateIssuedByRequestTask",
				new { RequestId = "i", Certificate = Convert.ToBase64String(certificate.RawData) })["IsSuccessful"];
		}

		private static X509Certificate2Collection Store()
		{
			var store = new X509Store(StoreName.My, StoreLocation.CurrentUser);
			store.Open(OpenFlags.ReadOnly);
			return store.Certificates;
		}

		/// <summary>
		/// The new certificate names the CA's subject as issuer and carries the given subject and
		/// public key, with digital-signature and key-encipherment usage. The CA's private key
		/// signs it with SHA-256 and RSA.
		/// </summary>
		private static X509Certificate2 Issue(X509Name subject, AsymmetricKeyParameter publicKey)
		{
			X509Certificate2 ca = TestCertificates.Load("ca");
			var generator = new X509V3CertificateGenerator();
			generator.SetSerialNumber(BigInteger.ValueOf(DateTime.Now.Ticks));
			generator.SetIssuerDN(DotNetUtilities.FromX509Certificate(ca).SubjectDN);
			generator.SetSubjectDN(subject);
			generator.SetPublicKey(publicKey);
			// Validity starts a day back so the certificate is already inside its period despite a
			// small clock difference, and it lasts a year.
			generator.SetNotBefore(DateTime.UtcNow.AddDays(-1));
			generator.SetNotAfter(DateTime.UtcNow.AddYears(1));
			generator.AddExtension(X509Extensions.KeyUsage, true, new KeyUsage(KeyUsage.DigitalSignature | KeyUsage.KeyEncipherment));
			AsymmetricKeyParameter caKey = DotNetUtilities.GetRsaKeyPair(ca.GetRSAPrivateKey()).Private;
			return new X509Certificate2(generator.Generate(new Asn1SignatureFactory("SHA256WITHRSA", caKey)).GetEncoded());
		}
	}
}
