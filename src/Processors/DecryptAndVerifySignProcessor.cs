/*
 * Handles a request to decrypt data and verify the signature on it. It rejects empty input, wraps
 * the task in a document, and authorizes that document. It then hands both the decryptor and the
 * signature verifier to the document, which produces the report.
 */
using Lantevan.Lss.Contracts.Reports;
using Lantevan.Lss.Contracts.Reports.Base;
using Lantevan.Lss.Contracts.Tasks;
using Lantevan.Lss.Logic;
using Lantevan.Lss.Logic.Authorization;
using Lantevan.Lss.Logic.Cryptography;
using System.Security.Cryptography;
using Lantevan.Lss.Logic.Authorization.ByPass;
using Lantevan.Lss.Logic.Locking;
using Lantevan.Lss.Common.Extensions;
using Lss.Logic.Implementation.Documents;
namespace Lantevan.LocalSignTray.Processors
{
    public sealed class DecryptAndVerifySignProcessor : Base.ProcessorBase<DecryptAndVerifyTask>
    {
        private readonly IDecryptor decryptor;
        private readonly ISignatureVerifier signatureVerifier;
        public DecryptAndVerifySignProcessor(
            IAuthorizerFactory authorizerFactory,
            IDecryptor decryptor,
            ISignatureVerifier signatureVerifier,
            ILocker locker, IWebsiteFilter requestFilter)
            : base(authorizerFactory, locker, requestFilter)
        {
            this.decryptor = decryptor;
            this.signatureVerifier = signatureVerifier;
        }
        protected override ReportBase ProcessCore(DecryptAndVerifyTask task)
        {
            // Fails before any document is built when the combined payload is empty or was not
            // valid Base64.
            task.EnctyptedDataAndSign.AssertNotEmpty("Данные для расшифровки и проверки пустые или некорректно закодированы в Base64.");
            DocumentToDecryptAndVerify documentToDecryptAndVerify = new DocumentToDecryptAndVerify(task);
            // The returned AuthorizationInfo is ignored. Only an exception from authorization
            // stops the decryption, and Post turns it into an error report.
            Authorize(documentToDecryptAndVerify);
            return documentToDecryptAndVerify.DecryptAndVerifySign(decryptor, signatureVerifier);
        }
    }
}
