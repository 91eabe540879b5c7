/*
 * Validates a certificate-request task and turns it into a CertificateRequestDocument. The subject
 * must parse as an X.500 name, each extended key usage must be a dotted OID, and the crypto
 * provider name is resolved through the provider informer. The first check that fails throws
 * ArgumentException.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using Lantevan.Lss.Common.Extensions;
using Lantevan.Lss.Contracts.Tasks;
using Lantevan.Lss.Logic.CertificateCreation;
using Lantevan.Lss.Logic.CryptoProviders;
using Org.BouncyCastle.Asn1.X509;

namespace Lantevan.Lss.Logic.Implementation.Documents.Creators
{
	/// <summary>
	/// Проверяет задачу создания запроса на сертификат и создает по ней документ.
	/// </summary>
	public sealed class CertificateRequestDocumentCreator
	{
		private static readonly Regex oidPattern = new Regex(@"^[0-2](\.\d+)+$");
		private readonly ICryptoProviderInformer cryptoProviderInformer;
		private readonly IPrivateKeyContainerName privateKeyContainerName;

		public CertificateRequestDocumentCreator(ICryptoProviderInformer cryptoProviderInformer, IPrivateKeyContainerName privateKeyContainerName)
		{
			this.cryptoProviderInformer = cryptoProviderInformer;
			this.privateKeyContainerName = privateKeyContainerName;
		}

		public CertificateRequestDocument Create(CreateCertificateRequestTask task)
		{
			task.Subject.AssertNotNullOrWhiteSpace("Не задан субъект сертификата.");
			try
			{
				// The parsed name is discarded; building it only serves to reject subjects that
				// cannot be parsed.
				new X509Name(task.Subject);
			}
			catch (ArgumentException)
			{
				throw new ArgumentException($"Некорректный субъект сертификата: '{task.Subject}'.");
			}
			// A task with no usages gets an empty array, which passes validation.
			string[] extendedKeyUsages = task.ExtendedKeyUsages ?? new string[0];
			// Null entries are rejected along with malformed ones, and all bad values are reported
			// together.
			string[] badOids = extendedKeyUsages.Where(x => x == null || !oidPattern.IsMatch(x)).ToArray();
			if (badOids.Length > 0)
			{
				throw new ArgumentException($"Некорректный OID расширенного использования ключа: '{string.Join("', '", badOids)}'.");
			}
			// A blank provider name gets the default provider; an unknown name throws.
			string cryptoProvider = cryptoProviderInformer.GetCryptoProvider(task.CryptoProvider);
			return new CertificateRequestDocument(task.Subject, extendedKeyUsages, cryptoProvider, privateKeyContainerName);
		}
	}
}
