/*
 * Handles a hash request by hashing the supplied data and returning the hash as Base64 text.
 * Unlike the document-based processors, it has no authorization step.
 */
using Lantevan.Lss.Common.Extensions;
using Lantevan.Lss.Contracts.Reports;
using Lantevan.Lss.Contracts.Reports.Base;
using Lantevan.Lss.Contracts.Tasks;
using Lantevan.Lss.Logic;
using Lantevan.Lss.Logic.Authorization;
using Lantevan.Lss.Logic.Authorization.ByPass;
using Lantevan.Lss.Logic.Cryptography;
using Lantevan.Lss.Logic.Locking;
using System;
namespace Lantevan.LocalSignTray.Processors
{
    public sealed class HashProcessor : Base.ProcessorBase<HashTask>
    {
        private readonly IHasher hasher;
        public HashProcessor(IAuthorizerFactory authorizerFactory, ILocker locker, IWebsiteFilter requestFilter, IHasher hasher)
            : base(authorizerFactory, locker, requestFilter)
        {
            // Checks the hasher at construction, so a missing dependency fails when the processor
            // is built, not on the first request.
            hasher.AssertNotNull("hasher");
            this.hasher = hasher;
        }
        protected override ReportBase ProcessCore(HashTask task)
        {
            task.DataToHash.AssertNotEmpty("Данные для хеширования пустые или некорректно закодированы в Base64.");
            var hash = hasher.ComputeHash(task.DataToHash);
            // The raw hash bytes are returned Base64-encoded in a HashReport that carries the
            // request id.
            return new HashReport(task.RequestId)
            {
                Hash = Convert.ToBase64String(hash)
            };
        }
    }
}
