/*
 * Handles a decrypt request. It checks the encrypted data is not empty, builds a document that
 * holds the decryptor, and authorizes that document before decrypting.
 */
using Lantevan.Lss.Contracts.Reports;
using Lantevan.Lss.Contracts.Reports.Base;
using Lantevan.Lss.Contracts.Tasks;
using Lantevan.Lss.Logic;
using Lantevan.Lss.Logic.Authorization;
using Lantevan.Lss.Logic.Cryptography;
using Lantevan.Lss.Logic.Documents;
using System.Security.Cryptography;
using Lantevan.Lss.Logic.Authorization.ByPass;
using Lantevan.Lss.Logic.Locking;
using Lantevan.Lss.Common.Extensions;
using Lss.Logic.Implementation.Documents;
namespace Lantevan.LocalSignTray.Processors
{
    public sealed class DecryptProcessor : Base.ProcessorBase<DecryptTask>
    {
        private readonly IDecryptor decryptor;
        public DecryptProcessor(IAuthorizerFactory authorizerFactory, IDecryptor decryptor, ILocker locker, IWebsiteFilter requestFilter)
            : base(authorizerFactory, locker, requestFilter)
        {
            this.decryptor = decryptor;
        }
        protected override ReportBase ProcessCore(DecryptTask task)
        {
            task.EncryptedData.AssertNotEmpty("Данные для расшифровки пустые или некорректно закодированы в Base64.");
            // Unlike the encrypt and combined processors, the decryptor goes into the document's
            // constructor rather than to the decrypt call.
            DocumentToDecrypt documentToDecrypt = new DocumentToDecrypt(task, decryptor);
            // Authorization runs before Decrypt, so a throwing authorizer stops the decryption.
            Authorize(documentToDecrypt);
            return documentToDecrypt.Decrypt();
        }
    }
}
