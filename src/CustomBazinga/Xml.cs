/*
 * Creates and checks enveloped XML signatures using RSA-SHA256 over the whole document. Both
 * directions parse input through Load, so whitespace is handled the same way when signing and when
 * verifying. Verify finds the signature with ReadSignature and takes the signer certificate from
 * that signature's own KeyInfo.
 */
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Text;
using System.Xml;

namespace Lantevan.CustomBazinga.Xml
{
	/// <summary>
	/// Вложенная (enveloped) подпись XML-документа с сертификатом в KeyInfo.
	/// </summary>
	public class XmlSigner
	{
		public byte[] Sign(string xml, X509Certificate2 certificate)
		{
			XmlDocument document = XmlSignVerifier.Load(xml);
			var signedXml = new SignedXml(document) { SigningKey = certificate.GetRSAPrivateKey() };
			signedXml.SignedInfo.SignatureMethod = SignedXml.XmlDsigRSASHA256Url;
			// An empty reference URI covers the whole document. The enveloped transform leaves the
			// Signature element out of the digest, so appending it afterwards does not change the
			// signed content.
			var reference = new Reference(string.Empty) { DigestMethod = SignedXml.XmlDsigSHA256Url };
			reference.AddTransform(new XmlDsigEnvelopedSignatureTransform());
			signedXml.AddReference(reference);
			signedXml.KeyInfo.AddClause(new KeyInfoX509Data(certificate));
			signedXml.ComputeSignature();
			// GetXml builds the Signature element outside this document, so it has to be imported
			// before it can be appended to the root.
			document.DocumentElement.AppendChild(document.ImportNode(signedXml.GetXml(), true));
			return Encoding.UTF8.GetBytes(document.OuterXml);
		}
	}

	public class XmlSignVerifier
	{
		/// <summary>
		/// Проверяет подпись документа; сертификат подписавшего берется из KeyInfo.
		/// </summary>
		public bool Verify(string xml, out X509Certificate2 certificate)
		{
			XmlDocument document = Load(xml);
			SignedXml signedXml = ReadSignature(document) ?? throw new CryptographicException("Документ не содержит XML-подписи.");
			X509Certificate found = signedXml.KeyInfo.OfType<KeyInfoX509Data>().SelectMany(x => x.Certificates.OfType<X509Certificate>()).FirstOrDefault()
				?? throw new CryptographicException("XML-подпись не содержит сертификата.");
			certificate = new X509Certificate2(found);
			// Passing true limits the check to the signature value against the certificate's key.
			// The certificate chain and its validity are not examined here.
			return signedXml.CheckSignature(certificate, true);
		}

		/// <summary>
		/// XML-подпись документа или null, если ее нет.
		/// </summary>
		internal static SignedXml ReadSignature(XmlDocument document)
		{
			// Takes the first Signature element in the XMLDSIG namespace anywhere in the document,
			// so any later signature is ignored.
			XmlElement signature = document.GetElementsByTagName("Signature", SignedXml.XmlDsigNamespaceUrl).OfType<XmlElement>().FirstOrDefault();
			if (signature == null)
			{
				return null;
			}
			var signedXml = new SignedXml(document);
			signedXml.LoadXml(signature);
			return signedXml;
		}

		internal static XmlDocument Load(string xml)
		{
			// Whitespace text nodes are kept exactly as given. If they were dropped on load, the
			// canonical form would differ between signing and verifying and the digest would not
			// match.
			var document = new XmlDocument { PreserveWhitespace = true };
			document.LoadXml(xml);
			return document;
		}
	}
}
