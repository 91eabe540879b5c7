/*
 * Validates a certificate by building its chain and turning every status that is not ignored into
 * a CryptographicException; IsVerified turns that outcome into a boolean. The flags choose the
 * revocation mode, whether validity-period errors are tolerated, and whether the key must allow
 * digital signatures. With NoFlags every check is skipped, so IsVerified returns true for any
 * certificate.
 */
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Lantevan.CustomBazinga.Pki.Oid;
using Lantevan.Lss.Logic.Cryptography;

namespace Lantevan.Lss.Logic.Implementation.Cryptography
{
	public sealed class CertificateVerifier : ICertificateVerifier
	{
		/// <summary>
		/// Any one of these flags switches chain building to online revocation checking.
		/// </summary>
		private const CertificateVerifyFlags RevocationFlags = CertificateVerifyFlags.UseRevocationList
			| CertificateVerifyFlags.CheckSignatureWithCrl | CertificateVerifyFlags.CheckSignatureOnline;

		public void Verify(X509Certificate2 certificate, CertificateVerifyFlags flags)
		{
			if (flags == CertificateVerifyFlags.NoFlags)
			{
				return;
			}
			var chain = new X509Chain();
			// Example: flags UseRevocationList give Online; flags VerifyCertificateExtensions
			// alone give NoCheck.
			chain.ChainPolicy.RevocationMode = (flags & RevocationFlags) != 0 ? X509RevocationMode.Online : X509RevocationMode.NoCheck;
			chain.Build(certificate);
			string[] errors = chain.ChainStatus
				.Where(x => !IsIgnored(x.Status, flags))
				.Select(x => $"{x.Status}: {x.StatusInformation}".Trim())
				.ToArray();
			if (errors.Length > 0)
			{
				// All remaining statuses are joined into one message, each written as "Status:
				// information".
				throw new CryptographicException("Сертификат не прошел проверку. " + string.Join(" ", errors));
			}
			// The key-usage check runs only once the chain has passed.
			if (flags.HasFlag(CertificateVerifyFlags.VerifyCertificateExtensions) && !certificate.HasDigitalSignatureKeyUsage())
			{
				throw new CryptographicException("Сертификат не предназначен для подписи документов");
			}
		}

		public bool IsVerified(X509Certificate2 certificate, CertificateVerifyFlags flags)
		{
			try
			{
				Verify(certificate, flags);
				return true;
			}
			catch (CryptographicException)
			{
				return false;
			}
		}

		/// <summary>
		/// Неизвестный статус отзыва (списка отзыва нет) не считается ошибкой.
		/// </summary>
		private static bool IsIgnored(X509ChainStatusFlags status, CertificateVerifyFlags flags)
		{
			// Example: an expired certificate reports NotTimeValid; with IgnoreCertificatePeriod
			// that status is ignored, and without it verification fails.
			return status == X509ChainStatusFlags.NoError
				|| status == X509ChainStatusFlags.RevocationStatusUnknown
				|| status == X509ChainStatusFlags.OfflineRevocation
				|| (flags.HasFlag(CertificateVerifyFlags.IgnoreCertificatePeriod)
					&& (status == X509ChainStatusFlags.NotTimeValid || status == X509ChainStatusFlags.NotTimeNested));
		}
	}
}
