/*
 * Checks what the licence and request checks let through: the website whitelist and bypass book
 * set through the shared container, the lock per request id, the choice between bypass and dialog
 * authorization, and the authorization window itself. Some tests talk to the running service.
 * Others build Locker, WebsitesBypassBook and AuthorizerFactory directly, with an in-memory
 * website and settings.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using Lantevan.Lss.Contracts.Tasks;
using Lantevan.Lss.Logic;
using Lantevan.Lss.Logic.Authorization;
using Lantevan.Lss.Logic.Configuration;
using Lantevan.Lss.Logic.Implementation.Authorization;
using Lantevan.Lss.Logic.Implementation.Authorization.ByPass;
using Lantevan.Lss.Logic.Implementation.Documents;
using Lantevan.Lss.Logic.Implementation.DocumentView;
using Lantevan.Lss.Logic.Implementation.Locking;
using Lss.Logic.Implementation.Documents;
using Xunit;

namespace Lantevan.LocalSignTray.Tests
{
	[Collection("Service")]
	public class LicenceTests
	{
		private const string Refused = "Обработка запроса запрещена. Необходимо обновить лицензию.";
		private static readonly object hashTask = new { RequestId = "h", DataToHash = "AQID" };

		[Fact]
		public void WithoutLicenceTasksAreRefusedButSystemStateAnswers()
		{
			// An empty whitelist means no licence; SystemStateTask still answers, so it lies
			// outside the licence check.
			ServiceFixture.Container.Resolve<Lss.Logic.Authorization.ByPass.IWebsiteFilter>().InitializeWhiteListDomains(new List<LicensedWebsite>());

			ServiceFixture.AssertError(Refused, ServiceFixture.Call("HashTask", hashTask));
			Assert.Equal("ok", ServiceFixture.Call("SystemStateTask", new { })["State"]);
		}

		[Fact]
		public void LicensedWebsiteAndItsSubdomainsAreServedOverAllowedProtocolOnly()
		{
			ServiceFixture.License(bypass: true);

			// The licensed domain and its subdomains pass over https. Another domain, plain http,
			// and a name that only ends with the same letters are refused, so matching follows
			// domain labels rather than a string suffix.
			Assert.True((bool)ServiceFixture.Call("HashTask", hashTask, "https://shop.example")["IsSuccessful"]);
			Assert.True((bool)ServiceFixture.Call("HashTask", hashTask, "https://a.shop.example")["IsSuccessful"]);
			ServiceFixture.AssertError(Refused, ServiceFixture.Call("HashTask", hashTask, "https://other.example"));
			ServiceFixture.AssertError(Refused, ServiceFixture.Call("HashTask", hashTask, "http://shop.example"));
			ServiceFixture.AssertError(Refused, ServiceFixture.Call("HashTask", hashTask, "https://notshop.example"));
		}

		[Fact]
		public void RequestWithIdInProgressIsRefusedUntilTheFirstFinishes()
		{
			var locker = new Locker(new ManyWindowLockPolicy());
			// A second Locker with its own policy still sees the first lock, so held ids are
			// shared across instances. A different task type with the same id is refused too.
			// Another id is free, and the same id is free again once the first lock is disposed.
			IDisposable first = locker.TryGetLock(new HashTask { RequestId = "same" });

			Assert.Throws<InvalidOperationException>(() => new Locker(new ManyWindowLockPolicy()).TryGetLock(new SignTask { RequestId = "same" }));
			locker.TryGetLock(new HashTask { RequestId = "other" }).Dispose();
			first.Dispose();
			locker.TryGetLock(new HashTask { RequestId = "same" }).Dispose();
		}

		[Fact]
		public void AuthorizerFactoryAsksUnlessBypassedWebsiteHasWhatTheDocumentNeeds()
		{
			// Verifying on the bypassed site gives BypassAuthorizer. Signing there gives
			// DialogAuthorizer until a default certificate is set. Verifying on another site gives
			// DialogAuthorizer again.
			var book = new WebsitesBypassBook(new UriFilter());
			book.InitializeBypassDomains(new List<LicensedWebsite> { new LicensedWebsite { Domain = "shop.example", Protocols = new[] { "https" } } });
			var website = new FixedWebsite { Website = new Uri("https://shop.example") };
			var settings = new Settings();
			var factory = new AuthorizerFactory(website, book, settings, new DocumentViewerFactory(), null);
			var verifying = new DocumentToVerifySign(new VerifyTask());
			var signing = new SpecialSign01Document(new SpecialSign01Task());

			Assert.Equal("BypassAuthorizer", factory.CreateAuthorizer(verifying).GetType().Name);
			Assert.Equal("DialogAuthorizer", factory.CreateAuthorizer(signing).GetType().Name);
			settings.DefaultCertificate = TestCertificates.Load("user");
			Assert.Equal("BypassAuthorizer", factory.CreateAuthorizer(signing).GetType().Name);
			// The factory reads the website provider at each CreateAuthorizer call, so changing it
			// here changes the next decision.
			website.Website = new Uri("https://other.example");
			Assert.Equal("DialogAuthorizer", factory.CreateAuthorizer(verifying).GetType().Name);
		}

		[Theory]
		[InlineData("DecryptTask", "EncryptedData")]
		[InlineData("DecryptAndVerifyTask", "EnctyptedDataAndSign")]
		public void DialogShowsWebsiteAndOperationAndDecliningAnswersError(string type, string field)
		{
			// Without bypass these tasks open the authorization window. The data are not a valid
			// envelope, so getting the decline error rather than a data error shows the window
			// comes before decryption.
			ServiceFixture.License(bypass: false);
			Task<Dictionary<string, object>> answer = Task.Run(() => ServiceFixture.Call(type, new Dictionary<string, object> { ["RequestId"] = "d", [field] = "AQID" }));

			ServiceFixture.Answer("authorizationForm", answer, form =>
			{
				// Both decrypt tasks show the same operation title along with the calling site.
				string info = form.Controls.Find("info", true)[0].Text;
				Assert.Contains(ServiceFixture.Site, info);
				Assert.Contains("Расшифрование данных", info);
				ServiceFixture.Click(form, "declineButton");
			});
			ServiceFixture.AssertError("Пользователь отклонил операцию.", answer.Result);
		}

		/// <summary>
		/// A settable provider, so one factory can be asked about two websites.
		/// </summary>
		private sealed class FixedWebsite : IWebsiteProvider
		{
			public Uri Website { get; set; }

			public Uri GetWebsite() => Website;
		}

		/// <summary>
		/// Settings kept in memory, so setting the default certificate here touches no store.
		/// </summary>
		private sealed class Settings : IAppSettings
		{
			public X509Certificate2 DefaultCertificate { get; set; }
		}
	}
}
