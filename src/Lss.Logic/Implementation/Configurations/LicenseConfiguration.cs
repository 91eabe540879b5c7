/*
 * Checks and reads the license file kept in the program's base directory. The checker loads
 * License.xml and a signing certificate, then throws CryptographicException when the XML signature
 * is missing or does not match. The loader reads the Website entries into a LicenseConfiguration.
 * The two classes share only GetPath and the license file name constant.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Xml;
using System.Xml.Linq;
using Lantevan.CustomBazinga.Xml;
using Lantevan.Lss.Logic.Configuration;

namespace Lantevan.Lss.Logic.Implementation.Configurations
{
	/// <summary>
	/// Проверка XML-подписи файла лицензии сертификатом лицензирования производителя.
	/// </summary>
	public class LicenseConfigurationChecker
	{
		private const string LicensingCertificateFileName = "LicenseSigning.cer";

		public void VerifySignature()
		{
			// Whitespace must be preserved because the signed digest covers the exact text;
			// normalizing it would make a valid signature fail.
			var document = new XmlDocument { PreserveWhitespace = true };
			document.Load(LicenseConfigurationLoader.GetPath(LicenseConfigurationLoader.LicenseFileName));
			var certificate = new X509Certificate2(LicenseConfigurationLoader.GetPath(LicensingCertificateFileName));
			SignedXml signedXml = XmlSignVerifier.ReadSignature(document) ?? throw new CryptographicException("Файл лицензии не подписан.");
			// The second argument true checks only the signature against the certificate's key,
			// not the certificate chain or its validity period.
			if (!signedXml.CheckSignature(certificate, true))
			{
				throw new CryptographicException("Подпись файла лицензии недействительна.");
			}
		}
	}

	/// <summary>
	/// Сайты файла лицензии: &lt;License&gt;&lt;Website Domain="..." Protocols="https,http" /&gt;&lt;/License&gt;.
	/// </summary>
	public class LicenseConfigurationLoader
	{
		public const string LicenseFileName = "License.xml";

		public LicenseConfiguration Load()
		{
			XDocument document = XDocument.Load(GetPath(LicenseFileName));
			return new LicenseConfiguration(document.Root.Elements("Website")
				.Select(x => new LicensedWebsite
				{
					Domain = (string)x.Attribute("Domain"),
					Protocols = ((string)x.Attribute("Protocols") ?? string.Empty).Split(new[] { ',', ' ' }, StringSplitOptions.RemoveEmptyEntries)
				})
				.ToList());
		}

		internal static string GetPath(string fileName)
		{
			return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, fileName);
		}
	}
}
