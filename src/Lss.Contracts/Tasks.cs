/*
 * Data contracts for incoming requests. Most of them derive from Task and carry a RequestId.
 * Binary inputs arrive as Base64 strings in private fields that are bound by wire name. Read-only
 * properties decode those strings through FromBase64 on every access, so missing or malformed data
 * becomes null instead of an exception.
 */
using System;
using System.Linq;
using System.Runtime.Serialization;
using Lantevan.Lss.Contracts.Tasks.Base;

namespace Lantevan.Lss.Contracts.Tasks.Base
{
	[DataContract]
	public abstract class Task
	{
		[DataMember]
		public string RequestId { get; set; }

		/// <summary>
		/// Двоичные данные приходят в Base64; пустая строка или не Base64 дают null.
		/// </summary>
		protected static byte[] FromBase64(string value)
		{
			// Null and an empty string both return here without any decoding.
			if (string.IsNullOrEmpty(value))
			{
				return null;
			}
			try
			{
				// The decoder skips whitespace, so a value made only of spaces decodes to zero
				// bytes and also comes back as null. "AQID" gives the bytes 1, 2, 3.
				byte[] data = Convert.FromBase64String(value);
				return data.Length == 0 ? null : data;
			}
			catch (FormatException)
			{
				return null;
			}
		}
	}
}

namespace Lantevan.Lss.Contracts.Tasks
{
	[DataContract]
	public class SignTask : Task
	{
		/// <summary>
		/// Name fixes the JSON key while the field stays private: renaming the field leaves the
		/// wire format unchanged, but changing Name does not.
		/// </summary>
		[DataMember(Name = "DataToSign")]
		private string dataToSign;

		/// <summary>
		/// Each read decodes the string again and returns a new array.
		/// </summary>
		public byte[] DataToSign => FromBase64(dataToSign);
	}

	[DataContract]
	public class VerifyTask : Task
	{
		[DataMember(Name = "Signature")]
		private string signature;

		public byte[] Signature => FromBase64(signature);
	}

	[DataContract]
	public class EncryptTask : Task
	{
		[DataMember(Name = "DataToEncrypt")]
		private string dataToEncrypt;

		[DataMember(Name = "RecipientCertificates")]
		private string[] recipientCertificates;

		public byte[] DataToEncrypt => FromBase64(dataToEncrypt);

		/// <summary>
		/// A null list stays null. Each entry is decoded on its own, so a malformed entry becomes a
		/// null element instead of failing the whole array.
		/// </summary>
		public byte[][] RecipientCertificates => recipientCertificates?.Select(FromBase64).ToArray();
	}

	[DataContract]
	public class DecryptTask : Task
	{
		[DataMember(Name = "EncryptedData")]
		private string encryptedData;

		public byte[] EncryptedData => FromBase64(encryptedData);
	}

	[DataContract]
	public class SelectCertificateTask : Task
	{
		[DataMember]
		public bool DisableCertificateVerification { get; set; }
	}

	[DataContract]
	public class SignAndEncryptTask : Task
	{
		[DataMember(Name = "DataToSignAndEncrypt")]
		private string dataToSignAndEncrypt;

		[DataMember(Name = "RecipientCertificates")]
		private string[] recipientCertificates;

		public byte[] DataToSignAndEncrypt => FromBase64(dataToSignAndEncrypt);

		public byte[][] RecipientCertificates => recipientCertificates?.Select(FromBase64).ToArray();
	}

	[DataContract]
	public class DecryptAndVerifyTask : Task
	{
		/// <summary>
		/// The wire key is spelled exactly as written here, and clients have to send this exact
		/// name for the value to be bound.
		/// </summary>
		[DataMember(Name = "EnctyptedDataAndSign")]
		private string enctyptedDataAndSign;

		public byte[] EnctyptedDataAndSign => FromBase64(enctyptedDataAndSign);
	}

	/// <summary>
	/// Not derived from Task, so it carries no RequestId.
	/// </summary>
	[DataContract]
	public class SystemStateTask
	{
	}

	[DataContract]
	public class CreateCertificateRequestTask : Task
	{
		[DataMember]
		public string Subject { get; set; }

		[DataMember]
		public string[] ExtendedKeyUsages { get; set; }

		[DataMember]
		public string CryptoProvider { get; set; }
	}

	[DataContract]
	public class InstallCertificateIssuedByRequestTask : Task
	{
		[DataMember]
		public string Certificate { get; set; }
	}

	[DataContract]
	public class HashTask : Task
	{
		[DataMember(Name = "DataToHash")]
		private string dataToHash;

		public byte[] DataToHash => FromBase64(dataToHash);
	}

	[DataContract]
	public class SignedContentTask : Task
	{
		[DataMember(Name = "SignedData")]
		private string signedData;

		public byte[] SignedData => FromBase64(signedData);
	}

	[DataContract]
	public class SpecialSign01Task : Task
	{
		[DataMember(Name = "DataToSign")]
		private string dataToSign;

		public byte[] DataToSign => FromBase64(dataToSign);

		/// <summary>
		/// Nullable, so a request that leaves the member out gives null, which is different from an
		/// explicit false.
		/// </summary>
		[DataMember]
		public bool? VerifyCertificate { get; set; }
	}
}

namespace Lantevan.Lss.Contracts.Tasks.Xml
{
	[DataContract]
	public class SignXmlTask : Task
	{
		[DataMember]
		public string XmlToSign { get; set; }
	}

	[DataContract]
	public class VerifySignedXmlTask : Task
	{
		[DataMember]
		public string SignedXml { get; set; }
	}
}
