/*
 * Shared request pipeline for every task processor. Post rejects a null task, then checks with the
 * website filter that processing is allowed. It then takes a lock from the locker and runs the
 * subclass's ProcessCore while holding it. Any exception on that path is logged and returned as an
 * ErrorReport carrying the exception message, so callers get a report instead of an exception.
 */
using System;
using System.Windows;
using Lantevan.Lss.Contracts.Reports;
using Lantevan.Lss.Contracts.Reports.Base;
using Lantevan.Lss.Contracts.Tasks.Base;
using Lantevan.Lss.Logic;
using Lantevan.Lss.Logic.Authorization;
using Nelibur.ServiceModel.Services.Operations;
using NLog;
using Lantevan.Lss.Logic.Authorization.ByPass;
using Lantevan.Lss.Logic.Documents;
using Lantevan.Lss.Logic.Locking;
namespace Lantevan.LocalSignTray.Processors.Base
{
    public abstract class ProcessorBase<TTask> : IPost<TTask>
        where TTask : Task
    {
        private static readonly Logger logger = LogManager.GetCurrentClassLogger();
        private const string ErrorCaption = "Ошибка";
        private readonly IAuthorizerFactory authorizerFactory;
        private readonly ILocker locker;
        private readonly IWebsiteFilter requestFilter;
        /// <summary>
        /// Implemented by each processor; runs only after the null and license checks pass, and
        /// while the lock is held.
        /// </summary>
        protected abstract ReportBase ProcessCore(TTask task);
        protected ProcessorBase(
            IAuthorizerFactory authorizerFactory,
            ILocker locker,
            IWebsiteFilter requestFilter)
        {
            this.authorizerFactory = authorizerFactory;
            this.locker = locker;
            this.requestFilter = requestFilter;
        }
        public object Post(TTask task)
        {
            try
            {
                VerifyTask(task);
                VerifyLicense();
                return ProcessTask(task);
            }
            catch (Exception ex)
            {
                logger.Error(ex);
                // The request id is null when the task itself was null.
                return CreateErrorReport(ex, task?.RequestId);
            }
        }
        protected AuthorizationInfo Authorize(Document document)
        {
            // The factory picks an authorizer for this specific document, then that authorizer
            // checks it.
            IAuthorizer authorizer = authorizerFactory.CreateAuthorizer(document);
            return authorizer.Authorize(document);
        }
        private static void ShowError(string errorMessage)
        {
            MessageBox.Show(errorMessage, ErrorCaption, MessageBoxButton.OK, MessageBoxImage.Error);
        }
        private ErrorReport CreateErrorReport(Exception exception, string requestId)
        {
            return new ErrorReport(requestId)
            {
                IsSuccessful = false,
                ErrorMessage = exception.Message
            };
        }
        private ReportBase ProcessTask(TTask task)
        {
            // The lock is disposed when ProcessCore returns or throws.
            using (locker.TryGetLock(task))
            {
                return ProcessCore(task);
            }
        }
        private void VerifyLicense()
        {
            // Throws UnauthorizedAccessException, which Post turns into an error report asking for
            // a license update.
            if (!requestFilter.IsProcessingAllowed())
            {
                throw new UnauthorizedAccessException("Обработка запроса запрещена. Необходимо обновить лицензию.");
            }
        }
        private void VerifyTask(TTask task)
        {
            if (task == null)
            {
                throw new ArgumentException("Невозможно обработать пустой запрос.");
            }
        }
    }
}
