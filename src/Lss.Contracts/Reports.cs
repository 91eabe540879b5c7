/*
 * Data contracts for the results sent back for each operation, one class per task type. Every
 * class except SystemStateReport derives from ReportBase, so it carries the RequestId of its task
 * and a success flag. The two classes that take byte arrays in their constructors turn them into
 * Base64 strings there.
 */
using System;
using System.Runtime.Serialization;
using Lantevan.Lss.Contracts.Reports.Base;

namespace Lantevan.Lss.Contracts.Reports.Base
{
	/// <summary>
	/// Only members marked DataMember are serialised. A derived report is written with its own
	/// members plus RequestId and IsSuccessful.
	/// </summary>
	[DataContract]
	public class ReportBase
	{
		/// <summary>
		/// Only objects built through this constructor start with IsSuccessful true. DataContract
		/// serializers do not run constructors when deserialising, so a deserialised report that
		/// lacks the member gets false.
		/// </summary>
		public ReportBase(string requestId)
		{
			RequestId = requestId;
			IsSuccessful = true;
		}

		[DataMember]
		public string RequestId { get; set; }

		[DataMember]
		public bool IsSuccessful { get; set; }
	}
}

namespace Lantevan.Lss.Contracts.Reports
{
	[DataContract]
	public class ErrorReport : ReportBase
	{
		public ErrorReport(string requestId) : base(requestId)
		{
		}

		[DataMember]
		public string ErrorMessage { get; set; }
	}

	[DataContract]
	public class SignReport : ReportBase
	{
		public SignReport(string requestId) : base(requestId)
		{
		}

		[DataMember]
		public string Signature { get; set; }
	}

	[DataContract]
	public class VerifySignReport : ReportBase
	{
		public VerifySignReport(string requestId) : base(requestId)
		{
		}

		[DataMember]
		public string SignCertificateJson { get; set; }
	}

	[DataContract]
	public class EncryptReport : ReportBase
	{
		public EncryptReport(string requestId) : base(requestId)
		{
		}

		[DataMember]
		public string EncryptedData { get; set; }
	}

	[DataContract]
	public class DecryptReport : ReportBase
	{
		public DecryptReport(string requestId) : base(requestId)
		{
		}

		[DataMember]
		public string DecryptedData { get; set; }
	}

	[DataContract]
	public class SignAndEncryptReport : ReportBase
	{
		public SignAndEncryptReport(string requestId) : base(requestId)
		{
		}

		[DataMember]
		public string SignedAndEncryptedData { get; set; }
	}

	[DataContract]
	public class DecryptAndVerifySignReport : ReportBase
	{
		public DecryptAndVerifySignReport(string requestId) : base(requestId)
		{
		}

		[DataMember]
		public string Data { get; set; }

		[DataMember]
		public string SignCertificateJson { get; set; }
	}

	[DataContract]
	public class CertificateReport : ReportBase
	{
		public CertificateReport(string requestId) : base(requestId)
		{
		}

		[DataMember]
		public string CertificateJson { get; set; }
	}

	[DataContract]
	public class CertificateRequestReport : ReportBase
	{
		public CertificateRequestReport(string requestId) : base(requestId)
		{
		}

		[DataMember]
		public string RawData { get; set; }
	}

	[DataContract]
	public class HashReport : ReportBase
	{
		public HashReport(string requestId) : base(requestId)
		{
		}

		[DataMember]
		public string Hash { get; set; }
	}

	[DataContract]
	public class SignedContentReport : ReportBase
	{
		/// <summary>
		/// Convert.ToBase64String throws ArgumentNullException for a null array, so this report
		/// cannot be built without content.
		/// </summary>
		public SignedContentReport(string requestId, byte[] content) : base(requestId)
		{
			Content = Convert.ToBase64String(content);
		}

		[DataMember]
		public string Content { get; set; }
	}

	[DataContract]
	public class SpecialSign01Report : ReportBase
	{
		/// <summary>
		/// Both arrays are encoded here; for example, the three bytes 1, 2, 3 become "AQID".
		/// SignCertificateJson stays null until it is assigned.
		/// </summary>
		public SpecialSign01Report(string requestId, byte[] hash, byte[] sign) : base(requestId)
		{
			Hash = Convert.ToBase64String(hash);
			Sign = Convert.ToBase64String(sign);
		}

		[DataMember]
		public string Hash { get; set; }

		[DataMember]
		public string Sign { get; set; }

		[DataMember]
		public string SignCertificateJson { get; set; }
	}

	/// <summary>
	/// This is not a ReportBase, so it has no RequestId and no success flag, just as
	/// SystemStateTask is not a Task.
	/// </summary>
	[DataContract]
	public class SystemStateReport
	{
		[DataMember]
		public string State { get; set; }
	}
}

namespace Lantevan.Lss.Contracts.Reports.Xml
{
	[DataContract]
	public class SignXmlReport : ReportBase
	{
		public SignXmlReport(string requestId) : base(requestId)
		{
		}

		[DataMember]
		public string SignedXml { get; set; }

		[DataMember]
		public string SignCertificateJson { get; set; }
	}

	/// <summary>
	/// Carries two independent flags, so a signature that checks out and a certificate that is
	/// valid are reported separately.
	/// </summary>
	[DataContract]
	public class VerifySignedXmlReport : ReportBase
	{
		public VerifySignedXmlReport(string requestId) : base(requestId)
		{
		}

		[DataMember]
		public bool IsSignatureValid { get; set; }

		[DataMember]
		public bool IsCertificateValid { get; set; }

		[DataMember]
		public string SignCertificateJson { get; set; }
	}
}
