/*
 * Shows a modal window that lists the user's certificates and returns the one chosen.
 * SelectCertificate loads the certificates from the store and fills a list box in the same order.
 * While the window is open it is kept in form, so TryActivate can bring it to the front.
 */
using System;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Windows.Forms;
using Lantevan.Lss.Logic.Cryptography;

namespace Lantevan.Lss.Logic.Implementation
{
	/// <summary>
	/// Диалог выбора сертификата пользователя.
	/// </summary>
	public sealed class DialogCertificateSelector : IDialogCertificateSelector
	{
		private readonly ICertificateStore certificateStore;
		private Form form;

		public DialogCertificateSelector(ICertificateStore certificateStore)
		{
			this.certificateStore = certificateStore;
		}

		public X509Certificate2 SelectCertificate(bool needOnlyWithPrivateKey, CertificateVerifyFlags verifyFlags)
		{
			X509Certificate2[] certificates = (needOnlyWithPrivateKey
				? certificateStore.GetSignApplicableCertificates(verifyFlags)
				: certificateStore.GetCertificates(verifyFlags)).Cast<X509Certificate2>().ToArray();
			var list = new ListBox { Name = "certificates", Dock = DockStyle.Fill };
			// Items are added in array order, so the selected list index is also the index into
			// certificates.
			list.Items.AddRange(certificates.Select(x => $"{x.GetNameInfo(X509NameType.SimpleName, false)} ({x.Issuer}, до {x.NotAfter:d})").ToArray<object>());
			var selectButton = new Button { Name = "selectButton", Text = "Выбрать", DialogResult = DialogResult.OK, Dock = DockStyle.Bottom };
			using (var dialog = new Form { Name = "certificateSelector", Text = "Выбор сертификата", Width = 600, Height = 300, TopMost = true })
			{
				dialog.Controls.Add(list);
				dialog.Controls.Add(selectButton);
				dialog.AcceptButton = selectButton;
				form = dialog;
				try
				{
					// Closing the window, or pressing the button with nothing selected, returns
					// null.
					return dialog.ShowDialog() == DialogResult.OK && list.SelectedIndex >= 0 ? certificates[list.SelectedIndex] : null;
				}
				finally
				{
					// The field is cleared before the window is disposed, so TryActivate does not
					// reach a disposed window through it.
					form = null;
				}
			}
		}

		public void TryActivate()
		{
			// Copied into a local because the field can be cleared between the check and the call.
			Form dialog = form;
			if (dialog != null && dialog.IsHandleCreated)
			{
				// BeginInvoke runs Activate on the window's own UI thread, as WinForms requires
				// for controls.
				dialog.BeginInvoke(new Action(dialog.Activate));
			}
		}
	}
}
