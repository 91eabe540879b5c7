using System;
using System.Collections.Generic;
using System.Linq;
using Lantevan.Lss.Logic.Configuration;

namespace Lantevan.Lss.Logic.Implementation.Authorization.ByPass
{
	/// <summary>
	/// Подпадает ли адрес под лицензированный сайт: тот же домен или его поддомен, разрешенный протокол.
	/// </summary>
	public class UriFilter
	{
		public bool IsMatch(Uri uri, IEnumerable<LicensedWebsite> websites)
		{
			return uri != null && websites.Any(x => IsMatch(uri, x));
		}

		private static bool IsMatch(Uri uri, LicensedWebsite website)
		{
			bool isHostMatch = uri.Host.Equals(website.Domain, StringComparison.OrdinalIgnoreCase)
				|| uri.Host.EndsWith("." + website.Domain, StringComparison.OrdinalIgnoreCase);
			return isHostMatch && website.Protocols.Contains(uri.Scheme, StringComparer.OrdinalIgnoreCase);
		}
	}
}
