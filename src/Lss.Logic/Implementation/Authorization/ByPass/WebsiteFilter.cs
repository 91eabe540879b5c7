/*
 * Two site gates built on UriFilter, which matches the same domain or a subdomain with an allowed
 * scheme. WebsiteFilter allows every request before the trial end date and, after it, only
 * requests from licensed sites. WebsitesBypassBook tells whether a site is on the bypass list.
 * Both keep the list given to their initialise method rather than a copy, and both start with an
 * empty list that matches nothing.
 */
using System;
using System.Collections.Generic;
using Lantevan.Lss.Logic.Authorization;
using Lantevan.Lss.Logic.Authorization.ByPass;
using Lantevan.Lss.Logic.Configuration;

namespace Lantevan.Lss.Logic.Implementation.Authorization.ByPass
{
	/// <summary>
	/// До конца пробного периода разрешены все запросы, после - только с сайтов лицензии.
	/// </summary>
	public sealed class WebsiteFilter : IWebsiteFilter
	{
		private readonly DateTime trialEndingDate;
		private readonly UriFilter uriFilter;
		private readonly IWebsiteProvider websiteProvider;
		private List<LicensedWebsite> websites = new List<LicensedWebsite>();

		public WebsiteFilter(IWebsiteProvider websiteProvider, UriFilter uriFilter, DateTime trialEndingDate)
		{
			this.websiteProvider = websiteProvider;
			this.uriFilter = uriFilter;
			this.trialEndingDate = trialEndingDate;
		}

		public void InitializeWhiteListDomains(List<LicensedWebsite> websites)
		{
			this.websites = websites;
		}

		public bool IsProcessingAllowed()
		{
			// DateTime.Now is local time and is compared directly with trialEndingDate. From that
			// moment on, a request whose website cannot be determined is refused.
			return DateTime.Now < trialEndingDate || uriFilter.IsMatch(websiteProvider.GetWebsite(), websites);
		}
	}

	public sealed class WebsitesBypassBook : IWebsitesBypassBook
	{
		private readonly UriFilter uriFilter;
		private List<LicensedWebsite> websites = new List<LicensedWebsite>();

		public WebsitesBypassBook(UriFilter uriFilter)
		{
			this.uriFilter = uriFilter;
		}

		public void InitializeBypassDomains(List<LicensedWebsite> websites)
		{
			this.websites = websites;
		}

		public bool IsBypassed(Uri website)
		{
			return uriFilter.IsMatch(website, websites);
		}
	}
}
