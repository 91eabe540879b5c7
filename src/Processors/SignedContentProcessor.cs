/*
 * Handles a request to extract the content wrapped inside signed data. It rejects empty input,
 * asks the signature verifier for the signed content, and returns it in a report with the request
 * id.
 */
using Lantevan.Lss.Common.Extensions;
using Lantevan.Lss.Contracts.Reports;
using Lantevan.Lss.Contracts.Reports.Base;
using Lantevan.Lss.Contracts.Tasks;
using Lantevan.Lss.Logic.Authorization;
using Lantevan.Lss.Logic.Authorization.ByPass;
using Lantevan.Lss.Logic.Cryptography;
using Lantevan.Lss.Logic.Locking;
namespace Lantevan.LocalSignTray.Processors
{
    public class SignedContentProcessor : Base.ProcessorBase<SignedContentTask>
    {
        private readonly ISignatureVerifier signatureVerifier;
        public SignedContentProcessor(
            IAuthorizerFactory authorizerFactory,
            ILocker locker,
            IWebsiteFilter requestFilter,
            ISignatureVerifier signatureVerifier) : base(authorizerFactory, locker, requestFilter)
        {
            this.signatureVerifier = signatureVerifier;
        }
        protected override ReportBase ProcessCore(SignedContentTask task)
        {
            task.SignedData.AssertNotEmpty("Данные подписи пустые или некорректно закодированы в Base64");
            // The verifier extracts the content from the signed data; this method itself does not
            // authorize the request.
            var signedContent = signatureVerifier.GetSignedContent(task.SignedData);
            return new SignedContentReport(task.RequestId, signedContent);
        }
    }
}
