/*
 * Builds the application's Unity-backed dependency container once and hands out the same container
 * on every later call. ConfigureServices maps interfaces to implementations, then runs steps that
 * resolve services straight away. Those steps cache single instances, build the website filter,
 * and install a process-wide certificate check. These steps depend on earlier registrations, so
 * their order matters. Finally, the container registers itself so other classes can receive it as
 * a dependency.
 */
using Lantevan.Lss.Common.Extensions;
using Lantevan.Lss.Logic;
using Lantevan.Lss.Logic.Authorization;
using Lantevan.Lss.Logic.Authorization.ByPass;
using Lantevan.Lss.Logic.CertificateCreation;
using Lantevan.Lss.Logic.Configuration;
using Lantevan.Lss.Logic.Cryptography;
using Lantevan.Lss.Logic.CryptoProviders;
using Lantevan.Lss.Logic.DocumentView;
using Lantevan.Lss.Logic.Implementation;
using Lantevan.Lss.Logic.Implementation.Authorization;
using Lantevan.Lss.Logic.Implementation.Authorization.ByPass;
using Lantevan.Lss.Logic.Implementation.Configurations;
using Lantevan.Lss.Logic.Implementation.CryptoProviders;
using Lantevan.Lss.Logic.Implementation.DocumentView;
using Lantevan.Lss.Logic.Implementation.Locking;
using Lantevan.Lss.Logic.Locking;
using Lss.Logic.Implementation;
using Unity;
using System;
using System.Security.Cryptography.X509Certificates;
namespace Lantevan.LocalSignTray.Configurations
{
    public sealed class ContainerConfigurator
    {
        private static DIContainer instance = null;
        /// <summary>
        /// Builds the container on the first call and returns that same container on every later
        /// call.
        /// </summary>
        public static DIContainer GetConfiguredContainer()
        {
            if (instance == null)
            {
                instance = Create();
            }
            return instance;
        }
        private static void ConfigureServices(UnityDIContainer container)
        {
            container.Register<ICertificateStore, CertificateStore>();
            container.Register<ICertificateVerifier, Lantevan.Lss.Logic.Implementation.Cryptography.CertificateVerifier>();
            container.Register<IAppSettings, AppSettings>();
            container.Register<IDecryptor, Lantevan.Lss.Logic.Implementation.Cryptography.Decryptor>();
            container.Register<ISigner, Lantevan.Lss.Logic.Implementation.Cryptography.Signer>();
            container.Register<IEncryptor, Lantevan.Lss.Logic.Implementation.Cryptography.Encryptor>();
            container.Register<ISignatureVerifier, Lantevan.Lss.Logic.Implementation.Cryptography.SignatureVerifier>();
            container.Register<IDialogCertificateSelector, DialogCertificateSelector>();
            container.Register<IWebsiteProvider, WcfWebsiteProvider>();
            container.Register<IAuthorizerFactory, AuthorizerFactory>();
            container.Register<IDocumentViewerFactory, DocumentViewerFactory>();
            container.Register<IFileExtensionChecker, FileExtensionChecker>();
            container.Register<ILockPolicy, ManyWindowLockPolicy>();
            container.Register<ILocker, Locker>();
            // Passes StoreLocation.CurrentUser to the PrivateKeyLinkStore registration, so private
            // key links are kept in the current user's store.
            container.Register<StoreLocation>(typeof(IPrivateKeyLinkStore), typeof(PrivateKeyLinkStore), StoreLocation.CurrentUser);
            container.Register<ICryptoProviderInformer, CryptoProviderInformer>();
            container.Register<IPrivateKeyContainerName, PrivateKeyContainerName>();
            container.Register<ICertificateRequestStore, Lantevan.Lss.Logic.Implementation.CertificateCreation.CertificateRequestStore>();
            container.Register<IFileSystem, FileSystem>();
            container.Register<ITempFileStorage, TempFileStorage>();
            container.Register<ITimeStampService, Lantevan.Lss.Logic.Implementation.Cryptography.TimeStampService>();
            container.Register<IHasher, Lantevan.Lss.Logic.Implementation.Cryptography.Hasher>();

            // These three calls resolve services as they run, so they must stay after the plain
            // registrations above that they depend on.
            RegisterSingleton<IWebsitesBypassBook, WebsitesBypassBook>(container);
            RegisterWebsiteFilter(container);
            RegisterIsCertificateValidHandler(container);
        }
        private static DIContainer Create()
        {
            var diContainer = new UnityDIContainer(new UnityContainer());
            ConfigureServices(diContainer);
            // Runs last, so the container's own registration is added after every service
            // registration is in place.
            IncludeSelf(diContainer);
            return diContainer;
        }
        private static void IncludeSelf(DIContainer container)
        {
            // NeliburConfigurator and other classes that ask for a DIContainer receive this same
            // container as a singleton.
            container.RegisterInstance(typeof(DIContainer), container, InstanceLifeTime.Singleton);
        }
        private static void RegisterIsCertificateValidHandler(UnityDIContainer container)
        {
            const CertificateVerifyFlags flags = CertificateVerifyFlags.CheckSignatureWithKey | CertificateVerifyFlags.CheckSignatureWithCrl
                | CertificateVerifyFlags.CheckSignatureOnline;
            // Resolved once here; the lambda below captures this one verifier for every later
            // validity check.
            var certificateVerifier = container.Resolve<ICertificateVerifier>();
            // Installs a global handler on the certificate extension class, so certificate
            // validity checks made through it use key, CRL and online checks.
            X509Certificate2Extensions.SetIsCertificateValidHandler(
                x => certificateVerifier.IsVerified(x, flags));
        }
        private static void RegisterSingleton<TInterface, TConcreteType>(UnityDIContainer container)
        {
            // Builds one instance of the concrete type, then registers it under the interface, so
            // every resolve of the interface returns that same object.
            var instance = container.Resolve<TConcreteType>();
            container.RegisterInstance(typeof(TInterface), instance, InstanceLifeTime.Singleton);
        }
        private static void RegisterWebsiteFilter(UnityDIContainer container)
        {
            // Resolved before WebsiteFilter is registered, so this is the WcfWebsiteProvider
            // registered in ConfigureServices.
            var manualLoadWebsiteProvider = container.Resolve<IWebsiteProvider>();
            var uriFilter = container.Resolve<UriFilter>();
            // A fixed cut-off date passed to WebsiteFilter as its third constructor value.
            var trialEndingDate = new DateTime(2018, 4, 30);
            // Registers WebsiteFilter as itself with the provider, URI filter and date as its
            // constructor values, so the next line can resolve it.
            container.Register<IWebsiteProvider, UriFilter, DateTime>(
                typeof(WebsiteFilter),
                typeof(WebsiteFilter),
                manualLoadWebsiteProvider,
                uriFilter,
                trialEndingDate);
            // The single WebsiteFilter built here is the one that processors and
            // WebsitesConfigurator receive as IWebsiteFilter.
            RegisterSingleton<IWebsiteFilter, WebsiteFilter>(container);
        }
    }
}
