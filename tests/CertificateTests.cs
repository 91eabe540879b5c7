/*
 * Checks how certificates are chosen. The SelectCertificate task answers alone when one
 * certificate applies and opens the selector window when several do. The tray controller stores,
 * keeps or clears the default certificate. CertificateVerifier fails only for the checks it is
 * given. Tests that need a window run the blocking call on another thread and answer the window
 * through ServiceFixture.Answer.
 */
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using System.Windows.Forms;
using Lantevan.Lss.Logic;
using Lantevan.Lss.Logic.Cryptography;
using Lantevan.Lss.Logic.Implementation;
using Lantevan.Lss.Logic.Implementation.Cryptography;
using Xunit;

namespace Lantevan.LocalSignTray.Tests
{
	[Collection("Service")]
	public class CertificateTests
	{
		/// <summary>
		/// Error text the service answers when the user closes a dialog instead of choosing.
		/// </summary>
		private const string Declined = "Пользователь отклонил операцию.";

		[Fact]
		public void SelectCertificateAnswersTheOnlyApplicableCertificate()
		{
			ServiceFixture.License(bypass: true);
			// Install answers the certificates in the order of the names, so index 0 is the user
			// certificate; with verification on, the untrusted one does not apply, so no window
			// opens.
			X509Certificate2 user = TestCertificates.Install("user", "untrusted")[0];

			string json = (string)ServiceFixture.Call("SelectCertificateTask", new { RequestId = "s" })["CertificateJson"];

			Assert.Contains(user.Thumbprint, json);
			Assert.Contains("CN=Lss Test User", json);
			Assert.Contains("\"IsValid\":true", json);
		}

		[Fact]
		public void SelectCertificateTakesUntrustedOnlyWithoutVerification()
		{
			ServiceFixture.License(bypass: true);
			TestCertificates.Install("untrusted");

			// With verification on, the untrusted certificate alone gives the
			// no-signing-certificates error; turning verification off makes it selectable.
			ServiceFixture.AssertError("У пользователя отсутствуют сертификаты для подписи.",
				ServiceFixture.Call("SelectCertificateTask", new { RequestId = "s" }));
			Assert.Contains("CN=Lss Untrusted User",
				(string)ServiceFixture.Call("SelectCertificateTask", new { RequestId = "s", DisableCertificateVerification = true })["CertificateJson"]);
		}

		[Fact]
		public void SelectCertificateAmongSeveralAsksAndCancelAnswersError()
		{
			ServiceFixture.License(bypass: true);
			TestCertificates.Install("user", "untrusted");
			// Both certificates apply once verification is off, so the call waits for the selector
			// window and has to run on another thread.
			Task<Dictionary<string, object>> answer = Task.Run(() =>
				ServiceFixture.Call("SelectCertificateTask", new { RequestId = "s", DisableCertificateVerification = true }));

			ServiceFixture.Answer("certificateSelector", answer, form => form.Close());

			ServiceFixture.AssertError(Declined, answer.Result);
		}

		[Fact]
		public void TrayMenuSelectsKeepsAndResetsDefaultCertificate()
		{
			// Index 1 is the expired certificate; the selector lists it next to the user
			// certificate, so this dialog does not filter by validity period.
			X509Certificate2 expired = TestCertificates.Install("user", "expired")[1];
			var controller = new TrayMainController();
			// Clearing first keeps a default left by earlier tests out of this one; the activation
			// call is made here with no dialog open and again below while one is open.
			controller.ResetDefaultCertificate();
			controller.TryActivateCertificateSelectionDialog();

			Task<bool> selecting = Task.Run(() => controller.SelectDefaultCertificate());
			ServiceFixture.Answer("certificateSelector", selecting, form =>
			{
				var list = (ListBox)form.Controls.Find("certificates", true)[0];
				Assert.Equal(2, list.Items.Count);
				// The item is found by its display text rather than its position, since the test
				// does not fix the list order.
				list.SelectedIndex = list.Items.Cast<string>().ToList().FindIndex(x => x.StartsWith("Lss Expired User"));
			});
			controller.TryActivateCertificateSelectionDialog();
			ServiceFixture.Answer("certificateSelector", selecting, form => ServiceFixture.Click(form, "selectButton"));
			Assert.True(selecting.Result);
			// A fresh AppSettings reads the expired certificate, so the choice was stored and not
			// just held by the controller.
			Assert.Equal(expired.Thumbprint, NewAppSettings().DefaultCertificate.Thumbprint);

			selecting = Task.Run(() => controller.SelectDefaultCertificate());
			ServiceFixture.Answer("certificateSelector", selecting, form => form.Close());
			// Closing the window answers false and leaves the stored default as it was.
			Assert.False(selecting.Result);
			Assert.Equal(expired.Thumbprint, NewAppSettings().DefaultCertificate.Thumbprint);

			controller.ResetDefaultCertificate();
			Assert.Null(NewAppSettings().DefaultCertificate);
		}

		[Fact]
		public void VerifierChecksChainAndPeriodOnlyWhenAsked()
		{
			TestCertificates.Install();
			var verifier = new CertificateVerifier();
			const CertificateVerifyFlags checks = CertificateVerifyFlags.CheckSignatureWithKey | CertificateVerifyFlags.UseRevocationList;

			// With no flags even the untrusted certificate passes. With the chain and revocation
			// checks, the user certificate passes, the untrusted one fails with Untrusted in the
			// message and the expired one fails with NotTimeValid, unless IgnoreCertificatePeriod
			// is added.
			verifier.Verify(TestCertificates.Load("untrusted"), CertificateVerifyFlags.NoFlags);
			verifier.Verify(TestCertificates.Load("user"), checks);
			Assert.Contains("Untrusted", Assert.Throws<CryptographicException>(() => verifier.Verify(TestCertificates.Load("untrusted"), checks)).Message);
			Assert.Contains("NotTimeValid", Assert.Throws<CryptographicException>(() => verifier.Verify(TestCertificates.Load("expired"), checks)).Message);
			verifier.Verify(TestCertificates.Load("expired"), checks | CertificateVerifyFlags.IgnoreCertificatePeriod);
		}

		/// <summary>
		/// Builds a new settings object over the container's certificate store, so each assertion
		/// sees what reached that store.
		/// </summary>
		private static AppSettings NewAppSettings()
		{
			return new AppSettings(ServiceFixture.Container.Resolve<ICertificateStore>());
		}
	}
}
