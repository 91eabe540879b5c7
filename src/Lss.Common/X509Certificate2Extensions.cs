/*
 * Serialises the main fields of a certificate to JSON with DataContractJsonSerializer. The IsValid
 * field comes from a process-wide handler that SetIsCertificateValidHandler replaces. Until that
 * method is called, every certificate is reported as not valid.
 */
using System;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Security.Cryptography.X509Certificates;
using System.Text;

namespace Lantevan.Lss.Common.Extensions
{
	public static class X509Certificate2Extensions
	{
		/// <summary>
		/// Static, so the last handler that was set applies to every later ToJson call, from any
		/// caller and any thread.
		/// </summary>
		private static Func<X509Certificate2, bool> isCertificateValid = x => false;

		public static void SetIsCertificateValidHandler(Func<X509Certificate2, bool> handler)
		{
			handler.AssertNotNull("handler");
			isCertificateValid = handler;
		}

		public static string ToJson(this X509Certificate2 certificate)
		{
			// Dates use the round-trip "o" format and RawData holds the DER bytes in Base64, so
			// the full certificate can be rebuilt from the JSON.
			var info = new CertificateInfo
			{
				Subject = certificate.Subject,
				Issuer = certificate.Issuer,
				SerialNumber = certificate.SerialNumber,
				Thumbprint = certificate.Thumbprint,
				NotBefore = certificate.NotBefore.ToString("o"),
				NotAfter = certificate.NotAfter.ToString("o"),
				RawData = Convert.ToBase64String(certificate.RawData),
				IsValid = isCertificateValid(certificate)
			};
			using (var stream = new MemoryStream())
			{
				new DataContractJsonSerializer(typeof(CertificateInfo)).WriteObject(stream, info);
				return Encoding.UTF8.GetString(stream.ToArray());
			}
		}

		/// <summary>
		/// The field names become the JSON property names, so renaming a field changes the output.
		/// </summary>
		[DataContract]
		private sealed class CertificateInfo
		{
			[DataMember] public string Subject;
			[DataMember] public string Issuer;
			[DataMember] public string SerialNumber;
			[DataMember] public string Thumbprint;
			[DataMember] public string NotBefore;
			[DataMember] public string NotAfter;
			[DataMember] public string RawData;
			[DataMember] public bool IsValid;
		}
	}
}
