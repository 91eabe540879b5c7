/*
 * Sets up the sites allowed to use the service from a signed license configuration. First it
 * verifies the configuration's signature, then it loads the licensed websites. The same list goes
 * to the website filter's whitelist and to the bypass book. Any failure in either step is logged
 * instead of thrown, so startup continues.
 */
#define VERIFY_LICENSE_CONFIG_SIGNATURE
using Lantevan.Lss.Common.Extensions;
using Lantevan.Lss.Logic.Authorization.ByPass;
using Lantevan.LocalSignTray.Properties;
using Lantevan.Lss.Logic.Configuration;
using Lantevan.Lss.Logic.Implementation.Configurations;
using NLog;
using System;
using System.Collections.Generic;
using System.Diagnostics;
namespace Lantevan.LocalSignTray.Configurations
{
    public sealed class WebsitesConfigurator
    {
        private static readonly Logger logger = LogManager.GetCurrentClassLogger();
        private readonly LicenseConfigurationChecker licenseConfigurationChecker;
        private readonly LicenseConfigurationLoader licenseConfigurationLoader;
        private readonly IWebsiteFilter websiteFilter;
        private readonly IWebsitesBypassBook websitesBypassBook;

        public WebsitesConfigurator(
            IWebsitesBypassBook websitesBypassBook,
            LicenseConfigurationChecker licenseConfigurationChecker,
            LicenseConfigurationLoader licenseConfigurationLoader,
            IWebsiteFilter websiteFilter)
        {
            websitesBypassBook.AssertNotNull("websitesBook");
            licenseConfigurationChecker.AssertNotNull("licenseConfigurationChecker");
            licenseConfigurationLoader.AssertNotNull("licenseConfigurationLoader");
            websiteFilter.AssertNotNull("websiteFilter");

            this.websitesBypassBook = websitesBypassBook;
            this.licenseConfigurationChecker = licenseConfigurationChecker;
            this.licenseConfigurationLoader = licenseConfigurationLoader;
            this.websiteFilter = websiteFilter;
        }

        /// <summary>
        /// Leaves the filter and bypass book untouched when the signature check fails.
        /// </summary>
        public void InitializeAllowedWebsites()
        {
            if (!IsLicenseConfigSignatureValid())
            {
                return;
            }
            LoadLicenseConfigAndInitializeWebsites();
        }

        private bool IsLicenseConfigSignatureValid()
        {
            try
            {
                // Any exception from the signature check counts as an invalid signature.
                VerifyConfigSignature();
                return true;
            }
            catch (Exception ex)
            {
                logger.Error(ex);
                return false;
            }
        }

        private void LoadLicenseConfigAndInitializeWebsites()
        {
            try
            {
                var websites = LoadLicensedWebsites();
                // Both consumers get the same list. If the whitelist step throws, the bypass book
                // is not initialized.
                websiteFilter.InitializeWhiteListDomains(websites);
                websitesBypassBook.InitializeBypassDomains(websites);
            }
            catch (Exception ex)
            {
                // Load or initialization errors are logged with a resource message and are not
                // thrown to the caller.
                logger.Error(Resources.WebsitesConfigLoadingError, ex);
            }
        }

        private List<LicensedWebsite> LoadLicensedWebsites()
        {
            LicenseConfiguration configuration = licenseConfigurationLoader.Load();
            return configuration.GetSites();
        }

        /// <summary>
        /// The call to this method is compiled in only because the file defines
        /// VERIFY_LICENSE_CONFIG_SIGNATURE. Without that symbol the call is removed, and
        /// IsLicenseConfigSignatureValid returns true every time.
        /// </summary>
        [Conditional("VERIFY_LICENSE_CONFIG_SIGNATURE")]
        private void VerifyConfigSignature()
        {
            licenseConfigurationChecker.VerifySignature();
        }
    }
}
