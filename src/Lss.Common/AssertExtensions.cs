/*
 * Guard helpers that throw argument exceptions for null or empty input, plus a conversion from
 * Base64 DER text to a certificate.
 */
using System;
using System.Security.Cryptography.X509Certificates;

namespace Lantevan.Lss.Common.Extensions
{
	public static class AssertExtensions
	{
		public static void AssertNotNull(this object value, string name)
		{
			if (value == null)
			{
				throw new ArgumentNullException(name);
			}
		}

		public static void AssertNotEmpty(this byte[] value, string message)
		{
			// A zero-length array fails the same way as null.
			if (value == null || value.Length == 0)
			{
				throw new ArgumentException(message);
			}
		}

		public static void AssertNotNullOrWhiteSpace(this string value, string message)
		{
			if (string.IsNullOrWhiteSpace(value))
			{
				throw new ArgumentException(message);
			}
		}

		/// <summary>
		/// Сертификат из строки Base64 с DER.
		/// </summary>
		public static X509Certificate2 ToCertificate(this string value)
		{
			// Convert.FromBase64String throws FormatException for text that is not Base64, before
			// any certificate parsing happens.
			return new X509Certificate2(Convert.FromBase64String(value));
		}
	}
}
