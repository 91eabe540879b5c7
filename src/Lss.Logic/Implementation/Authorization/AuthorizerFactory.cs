/*
 * Decides how an operation on a Document gets approved. CreateAuthorizer reads the request's
 * website and the default certificate once. It then returns either a BypassAuthorizer, which
 * approves silently with the default certificate, or a DialogAuthorizer, which may ask for a
 * certificate and then shows a modal confirmation window. A refusal at any step surfaces as
 * OperationCanceledException.
 */
using System;
using System.Drawing;
using System.Security.Cryptography.X509Certificates;
using System.Windows.Forms;
using Lantevan.Lss.Logic.Authorization;
using Lantevan.Lss.Logic.Authorization.ByPass;
using Lantevan.Lss.Logic.Cryptography;
using Lantevan.Lss.Logic.Documents;
using Lantevan.Lss.Logic.DocumentView;

namespace Lantevan.Lss.Logic.Implementation.Authorization
{
	public sealed class AuthorizerFactory : IAuthorizerFactory
	{
		private readonly IAppSettings appSettings;
		private readonly IDialogCertificateSelector certificateSelector;
		private readonly IDocumentViewerFactory documentViewerFactory;
		private readonly IWebsitesBypassBook websitesBypassBook;
		private readonly IWebsiteProvider websiteProvider;

		public AuthorizerFactory(IWebsiteProvider websiteProvider, IWebsitesBypassBook websitesBypassBook, IAppSettings appSettings,
			IDocumentViewerFactory documentViewerFactory, IDialogCertificateSelector certificateSelector)
		{
			this.websiteProvider = websiteProvider;
			this.websitesBypassBook = websitesBypassBook;
			this.appSettings = appSettings;
			this.documentViewerFactory = documentViewerFactory;
			this.certificateSelector = certificateSelector;
		}

		/// <summary>
		/// Сайт из списка обхода, которому хватает сертификата по умолчанию, обходится без диалога.
		/// </summary>
		public IAuthorizer CreateAuthorizer(Document document)
		{
			Uri website = websiteProvider.GetWebsite();
			X509Certificate2 defaultCertificate = appSettings.DefaultCertificate;
			// Bypass needs a listed site and, when the document requires a certificate, a default
			// certificate. For example, a listed site with a document that needs a certificate but
			// no default certificate falls through to the dialog. With WebsitesBypassBook, a null
			// website never matches.
			if (websitesBypassBook.IsBypassed(website) && (!document.RequiresCertificate || defaultCertificate != null))
			{
				// The default certificate is passed along even when the document needs none, so
				// the result can carry either a certificate or null.
				return new BypassAuthorizer(defaultCertificate);
			}
			return new DialogAuthorizer(website, defaultCertificate, documentViewerFactory, certificateSelector);
		}

		private sealed class BypassAuthorizer : IAuthorizer
		{
			private readonly X509Certificate2 certificate;

			public BypassAuthorizer(X509Certificate2 certificate)
			{
				this.certificate = certificate;
			}

			public AuthorizationInfo Authorize(Document document)
			{
				return new AuthorizationInfo { Certificate = certificate };
			}
		}

		private sealed class DialogAuthorizer : IAuthorizer
		{
			/// <summary>
			/// 1 | 2 | 4 = 7: the validity period is ignored, the revocation list is used and
			/// extensions are verified. These flags apply only to the selection dialog below.
			/// </summary>
			private const CertificateVerifyFlags VerifyFlags = CertificateVerifyFlags.IgnoreCertificatePeriod
				| CertificateVerifyFlags.UseRevocationList | CertificateVerifyFlags.VerifyCertificateExtensions;
			private readonly IDialogCertificateSelector certificateSelector;
			private readonly X509Certificate2 defaultCertificate;
			private readonly IDocumentViewerFactory documentViewerFactory;
			private readonly Uri website;

			public DialogAuthorizer(Uri website, X509Certificate2 defaultCertificate, IDocumentViewerFactory documentViewerFactory,
				IDialogCertificateSelector certificateSelector)
			{
				this.website = website;
				this.defaultCertificate = defaultCertificate;
				this.documentViewerFactory = documentViewerFactory;
				this.certificateSelector = certificateSelector;
			}

			public AuthorizationInfo Authorize(Document document)
			{
				X509Certificate2 certificate = null;
				if (document.RequiresCertificate)
				{
					// The default certificate is used without prompting. Otherwise the selector is
					// called with needOnlyWithPrivateKey set to true, and a null answer counts as
					// a refusal.
					certificate = defaultCertificate ?? certificateSelector.SelectCertificate(true, VerifyFlags) ?? throw Declined();
				}
				// Confirmation is asked even when no certificate is needed, so every operation on
				// this path is shown to the user.
				if (!Ask(document, certificate))
				{
					throw Declined();
				}
				return new AuthorizationInfo { Certificate = certificate };
			}

			private static OperationCanceledException Declined()
			{
				return new OperationCanceledException("Пользователь отклонил операцию.");
			}

			private bool Ask(Document document, X509Certificate2 certificate)
			{
				// When the website is unknown, the label shows a fixed placeholder. The
				// certificate line appears only when a certificate was chosen.
				var info = new Label
				{
					Name = "info",
					Dock = DockStyle.Top,
					Height = 60,
					Text = $"Сайт: {website?.ToString() ?? "неизвестен"}\nОперация: {document.Operation}"
						+ (certificate == null ? string.Empty : $"\nСертификат: {certificate.Subject}")
				};
				var buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 35, FlowDirection = FlowDirection.RightToLeft };
				var declineButton = new Button { Name = "declineButton", Text = "Отклонить", DialogResult = DialogResult.Cancel };
				var allowButton = new Button { Name = "allowButton", Text = "Разрешить", DialogResult = DialogResult.OK };
				// With right-to-left flow, the first button added, Decline, sits at the right
				// edge.
				buttons.Controls.AddRange(new Control[] { declineButton, allowButton });
				using (var form = new Form { Name = "authorizationForm", Text = "Подтверждение операции", Size = new Size(600, 400), TopMost = true })
				{
					form.Controls.Add(documentViewerFactory.CreateViewer(document));
					form.Controls.Add(info);
					form.Controls.Add(buttons);
					// Escape triggers Decline, and closing the window also returns Cancel, so only
					// the Allow button yields OK.
					form.CancelButton = declineButton;
					// ShowDialog blocks the calling thread until the user answers; the using block
					// disposes the form afterwards.
					return form.ShowDialog() == DialogResult.OK;
				}
			}
		}
	}
}
