/*
 * Installs a certificate that the client obtained for an earlier certificate request. It rejects a
 * blank certificate field and parses the text into an X509Certificate2. It installs the
 * certificate only when no certificate with the same thumbprint is already in the current user's
 * personal store. It reports success in both cases.
 */
using Lantevan.Lss.Common.Extensions;
using Lantevan.Lss.Contracts.Reports;
using Lantevan.Lss.Contracts.Reports.Base;
using Lantevan.Lss.Contracts.Tasks;
using Lantevan.Lss.Logic;
using Lantevan.Lss.Logic.Authorization;
using Lantevan.Lss.Logic.Authorization.ByPass;
using Lantevan.Lss.Logic.Implementation.CertificateCreation;
using Lantevan.Lss.Logic.Locking;
using NLog;
using System.Security.Cryptography.X509Certificates;
namespace Lantevan.LocalSignTray.Processors
{
    public class InstallCertificateIssuedByRequestProcessor : Base.ProcessorBase<InstallCertificateIssuedByRequestTask>
    {
        private static readonly Logger logger = LogManager.GetCurrentClassLogger();
        private readonly UserCertificateInstaller userCertificateInstaller;
        private readonly ICertificateStore certificateStore;
        public InstallCertificateIssuedByRequestProcessor(
            IAuthorizerFactory authorizerFactory,
            ILocker locker,
            IWebsiteFilter requestFilter,
            UserCertificateInstaller userCertificateInstaller,
            ICertificateStore certificateStore) : base(authorizerFactory, locker, requestFilter)
        {
            this.userCertificateInstaller = userCertificateInstaller;
            this.certificateStore = certificateStore;
        }
        protected override ReportBase ProcessCore(InstallCertificateIssuedByRequestTask task)
        {
            task.Certificate.AssertNotNullOrWhiteSpace("Поле сертификат не заполнено.");
            // A certificate string that cannot be parsed throws here, and Post turns that into an
            // error report.
            X509Certificate2 certificate = task.Certificate.ToCertificate();
            // Skipping an already-installed certificate makes a repeated request a no-op that
            // still reports success.
            if (!IsInstalled(certificate))
            {
                userCertificateInstaller.InstallCertificateIssuedByRequest(certificate);
            }
            return new ReportBase(task.RequestId)
            {
                IsSuccessful = true
            };
        }
        private bool IsInstalled(X509Certificate2 certificate)
        {
            // Looks only in the current user's My store. A matching thumbprint in any other store
            // does not count as installed.
            return certificateStore.GetByThumbprint(certificate.Thumbprint, StoreName.My, StoreLocation.CurrentUser) != null;
        }
    }
}
