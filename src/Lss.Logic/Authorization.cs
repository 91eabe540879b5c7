/*
 * Abstractions for approving operations per website, together with the license data behind them. A
 * factory picks an IAuthorizer for each Document, and that authorizer returns the certificate to
 * use. The website filter and the bypass book are filled with LicensedWebsite lists: the filter
 * decides which sites may use the service at all, and the bypass book decides which sites skip
 * confirmation.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;
using Lantevan.Lss.Logic.Configuration;
using Lantevan.Lss.Logic.Documents;

namespace Lantevan.Lss.Logic.Authorization
{
	public class AuthorizationInfo
	{
		public X509Certificate2 Certificate { get; set; }
	}

	public interface IAuthorizer
	{
		AuthorizationInfo Authorize(Document document);
	}

	public interface IAuthorizerFactory
	{
		IAuthorizer CreateAuthorizer(Document document);
	}

	public interface IWebsiteProvider
	{
		/// <summary>
		/// Сайт текущего запроса или null.
		/// </summary>
		Uri GetWebsite();
	}
}

namespace Lantevan.Lss.Logic.Authorization.ByPass
{
	public interface IWebsiteFilter
	{
		void InitializeWhiteListDomains(List<LicensedWebsite> websites);

		bool IsProcessingAllowed();
	}

	public interface IWebsitesBypassBook
	{
		void InitializeBypassDomains(List<LicensedWebsite> websites);

		bool IsBypassed(Uri website);
	}
}

namespace Lantevan.Lss.Logic.Configuration
{
	public class LicensedWebsite
	{
		public string Domain { get; set; }

		/// <summary>
		/// The schemes accepted for the domain, which UriFilter compares against the address scheme
		/// without regard to case.
		/// </summary>
		public string[] Protocols { get; set; }
	}

	public class LicenseConfiguration
	{
		private readonly List<LicensedWebsite> sites;

		public LicenseConfiguration(List<LicensedWebsite> sites)
		{
			this.sites = sites;
		}

		public List<LicensedWebsite> GetSites()
		{
			// Returns the list that was passed to the constructor itself, not a copy.
			return sites;
		}
	}
}

namespace Lantevan.Lss.Logic.Locking
{
	public interface ILockPolicy
	{
		bool TryEnter(Contracts.Tasks.Base.Task task);

		void Exit(Contracts.Tasks.Base.Task task);
	}

	public interface ILocker
	{
		IDisposable TryGetLock(Contracts.Tasks.Base.Task task);
	}
}
