/*
 * Connects each request task type that the Nelibur service can receive to the processor that
 * handles it. The processor is obtained through a factory that resolves it from the shared
 * container. Configure must receive the Nelibur configuration before any binding, because every
 * Bind call reads that stored field.
 */
using Lantevan.Lss.Contracts.Tasks;
using Lantevan.Lss.Contracts.Tasks.Xml;
using Lantevan.Lss.Logic;
using Lantevan.LocalSignTray.Processors;
using Nelibur.ServiceModel.Services;
using Nelibur.ServiceModel.Services.Operations;
namespace Lantevan.LocalSignTray.Configurations
{
    public sealed class NeliburConfigurator
    {
        private readonly DIContainer container;
        private IConfiguration configuration;
        public NeliburConfigurator(DIContainer container)
        {
            this.container = container;
        }
        /// <summary>
        /// Must be stored before the Bind calls below, because Bind reads this field.
        /// </summary>
        public void Configure(IConfiguration configuration)
        {
            this.configuration = configuration;
            Bind<SignTask, SignProcessor>();
            Bind<VerifyTask, VerifySignProcessor>();
            Bind<EncryptTask, EncryptProcessor>();
            Bind<DecryptTask, DecryptProcessor>();
            Bind<SelectCertificateTask, SelectCertificateProcessor>();
            Bind<SignAndEncryptTask, SignAndEncryptProcessor>();
            Bind<DecryptAndVerifyTask, DecryptAndVerifySignProcessor>();
            Bind<SystemStateTask, SystemStateProcessor>();
            Bind<CreateCertificateRequestTask, CertificateRequestProcessor>();
            Bind<InstallCertificateIssuedByRequestTask, InstallCertificateIssuedByRequestProcessor>();
            Bind<HashTask, HashProcessor>();
            Bind<SignedContentTask, SignedContentProcessor>();
            Bind<SpecialSign01Task, SpecialSign01Processor>();
            Bind<SignXmlTask, SignXmlProcessor>();
            Bind<VerifySignedXmlTask, VerifySignedXmlProcessor>();
        }
        private void Bind<TRequest, TProcessor>()
            where TRequest : class
            where TProcessor : IRequestOperation
        {
            // The lambda defers resolution until Nelibur calls it, so the container builds the
            // processor and its dependencies at that time rather than now.
            configuration.Bind<TRequest, TProcessor>(() => container.Resolve<TProcessor>());
        }
    }
}
