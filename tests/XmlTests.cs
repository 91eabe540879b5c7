/*
 * Tests the service's XML signing and verification end to end through ServiceFixture calls. The
 * constructor bypasses licensing, installs the "user" certificate as the only one in
 * CurrentUser\My and makes it the default. One test signs an order and checks the signature
 * against that certificate; the other feeds signed, tampered and unsigned XML to the verifier.
 */
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Xml;
using Lantevan.Lss.Logic;
using Xunit;

namespace Lantevan.LocalSignTray.Tests
{
	/// <summary>
	/// Tests in one xUnit collection don't run in parallel, which matters because each constructor
	/// rewrites the certificate store and shared settings.
	/// </summary>
	[Collection("Service")]
	public class XmlTests
	{
		private const string Order = "<order><sum>100</sum></order>";
		private readonly X509Certificate2 user;

		/// <summary>
		/// xUnit builds a new instance per test, so every test starts with freshly installed keys.
		/// </summary>
		public XmlTests()
		{
			ServiceFixture.License(bypass: true);
			user = TestCertificates.Install("user")[0];
			ServiceFixture.Container.Resolve<IAppSettings>().DefaultCertificate = user;
		}

		[Fact]
		public void SignXmlAddsEnvelopedSignatureWithCertificate()
		{
			Dictionary<string, object> report = ServiceFixture.Call("SignXmlTask", new { RequestId = "x", XmlToSign = Order });

			// Whitespace is kept so the checked text matches what was signed; dropping it could
			// alter the digest.
			var document = new XmlDocument { PreserveWhitespace = true };
			document.LoadXml((string)report["SignedXml"]);
			var signedXml = new SignedXml(document);
			signedXml.LoadXml((XmlElement)document.GetElementsByTagName("Signature", SignedXml.XmlDsigNamespaceUrl)[0]);
			// The true argument checks only the signature value, not the certificate chain.
			Assert.True(signedXml.CheckSignature(user, true));
			Assert.Equal("100", document.SelectSingleNode("/order/sum").InnerText);
			Assert.Contains(System.Convert.ToBase64String(user.RawData), document.OuterXml);
			Assert.Contains(user.Thumbprint, (string)report["SignCertificateJson"]);
			Assert.False((bool)ServiceFixture.Call("SignXmlTask", new { RequestId = "x", XmlToSign = "не XML" })["IsSuccessful"]);
		}

		[Fact]
		public void VerifySignedXmlTellsWhetherSignatureHolds()
		{
			string signed = (string)ServiceFixture.Call("SignXmlTask", new { RequestId = "x", XmlToSign = Order })["SignedXml"];

			Dictionary<string, object> report = ServiceFixture.Call("VerifySignedXmlTask", new { RequestId = "v", SignedXml = signed });
			Assert.True((bool)report["IsSignatureValid"]);
			Assert.True((bool)report["IsCertificateValid"]);
			Assert.Contains(user.Thumbprint, (string)report["SignCertificateJson"]);

			// Tampering leaves the call successful and reports only an invalid signature,
			// separating a bad signature from a failed request.
			report = ServiceFixture.Call("VerifySignedXmlTask", new { RequestId = "v", SignedXml = signed.Replace("<sum>100", "<sum>900") });
			Assert.True((bool)report["IsSuccessful"]);
			Assert.False((bool)report["IsSignatureValid"]);

			ServiceFixture.AssertError("Документ не содержит XML-подписи.", ServiceFixture.Call("VerifySignedXmlTask", new { RequestId = "v", SignedXml = Order }));
		}
	}
}
