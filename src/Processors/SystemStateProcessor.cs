/*
 * Answers a system-state POST with a fixed report whose State is "ok", with no authorization,
 * locking or other check.
 */
using Lantevan.Lss.Contracts.Reports;
using Lantevan.Lss.Contracts.Tasks;
using Nelibur.ServiceModel.Services.Operations;

namespace Lantevan.LocalSignTray.Processors
{
    /// <summary>
    /// Обработчик запроса состояния системы.
    /// </summary>
    public class SystemStateProcessor : IPost<SystemStateTask>
    {
        public object Post(SystemStateTask request)
        {
            return new SystemStateReport { State = "ok" };
        }
    }
}
