/*
 * Handles an encrypt request. It rejects empty data, wraps the task in a document, and authorizes
 * the document. It then passes the encryptor to the document, which does the encryption and builds
 * the report.
 */
using Lantevan.Lss.Contracts.Reports;
using Lantevan.Lss.Contracts.Reports.Base;
using Lantevan.Lss.Contracts.Tasks;
using Lantevan.Lss.Logic;
using Lantevan.Lss.Logic.Authorization;
using Lantevan.Lss.Logic.Cryptography;
using Lantevan.Lss.Logic.Documents;
using Lantevan.Lss.Logic.Authorization.ByPass;
using Lantevan.Lss.Logic.Locking;
using Lantevan.Lss.Common.Extensions;
using Lss.Logic.Implementation.Documents;
namespace Lantevan.LocalSignTray.Processors
{
    public sealed class EncryptProcessor : Base.ProcessorBase<EncryptTask>
    {
        private readonly IEncryptor encryptor;
        public EncryptProcessor(IAuthorizerFactory authorizerFactory, IEncryptor encryptor, ILocker locker, IWebsiteFilter requestFilter)
            : base(authorizerFactory, locker, requestFilter)
        {
            this.encryptor = encryptor;
        }
        protected override ReportBase ProcessCore(EncryptTask task)
        {
            task.DataToEncrypt.AssertNotEmpty("Данные для шифрования пустые или некорректно закодированы в Base64.");
            DocumentToEncrypt documentToEncrypt = new DocumentToEncrypt(task);
            // The result is not used; only an exception here prevents encryption.
            Authorize(documentToEncrypt);
            return documentToEncrypt.Encrypt(encryptor);
        }
    }
}
