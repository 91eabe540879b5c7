using System;
using System.Linq;
using Lantevan.Lss.Logic.CertificateCreation;
using Lantevan.Lss.Logic.CryptoProviders;

namespace Lantevan.Lss.Logic.Implementation.CryptoProviders
{
	/// <summary>
	/// Криптопровайдеры RSA (тип PROV_RSA_FULL), в которых создается ключ запроса на сертификат.
	/// </summary>
	public sealed class CryptoProviderInformer : ICryptoProviderInformer
	{
		private const string DefaultProvider = "Microsoft Enhanced Cryptographic Provider v1.0";

		private static readonly string[] providers =
		{
			DefaultProvider,
			"Microsoft Strong Cryptographic Provider",
			"Microsoft Base Cryptographic Provider v1.0"
		};

		public string GetCryptoProvider(string name)
		{
			if (string.IsNullOrWhiteSpace(name))
			{
				return DefaultProvider;
			}
			return providers.FirstOrDefault(x => x.Equals(name, StringComparison.OrdinalIgnoreCase))
				?? throw new ArgumentException($"Криптопровайдер '{name}' не поддерживается.");
		}
	}

	/// <summary>
	/// Новое имя контейнера закрытого ключа для каждого запроса.
	/// </summary>
	public sealed class PrivateKeyContainerName : IPrivateKeyContainerName
	{
		public string NameForCsp { get; } = "lss-" + Guid.NewGuid().ToString("N");
	}
}
