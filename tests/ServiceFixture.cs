/*
 * Starts the service once for every test class of the Service collection and gives those tests one
 * way to reach it. Send and Post write a task as JSON to the Post endpoint, with the type in the
 * query string. Call turns an anonymous object or dictionary into that JSON, and the answer into a
 * dictionary. Answer waits for a program window and acts on it. License sets the shared
 * container's whitelist and bypass book, which later calls read. Parallel runs are switched off
 * for the whole assembly because the tests share this service, the container and the user's
 * certificate store.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Net.Http;
using System.ServiceModel.Configuration;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Script.Serialization;
using System.Windows.Forms;
using Lantevan.LocalSignTray.Configurations;
using Lantevan.Lss.Logic;
using Lantevan.Lss.Logic.Authorization.ByPass;
using Lantevan.Lss.Logic.Configuration;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Lantevan.LocalSignTray.Tests
{
	/// <summary>
	/// The program's server, started once through TrayMainController for the tests of the "Service" collection.
	/// </summary>
	public sealed class ServiceFixture : IDisposable
	{
		/// <summary>
		/// The address of the first endpoint of the first service in the configuration file.
		/// </summary>
		public static readonly Uri Address = ((ServicesSection)ConfigurationManager.GetSection("system.serviceModel/services")).Services[0].Endpoints[0].Address;
		public const string Site = "https://shop.example";
		public static readonly DIContainer Container = ContainerConfigurator.GetConfiguredContainer();
		private static readonly HttpClient client = new HttpClient();
		/// <summary>
		/// The largest length, so that long Base64 answers still deserialize.
		/// </summary>
		private static readonly JavaScriptSerializer json = new JavaScriptSerializer { MaxJsonLength = int.MaxValue };

		public ServiceFixture()
		{
			Controller = new TrayMainController();
			Controller.StartServices();
		}

		public TrayMainController Controller { get; }

		public static HttpResponseMessage Send(string type, string json, string origin = null)
		{
			// Blocks until the answer arrives. The Origin header is what the licence checks see,
			// and it is sent only when given.
			var request = new HttpRequestMessage(HttpMethod.Post, Address + "/Post?type=" + type)
			{
				Content = new StringContent(json, Encoding.UTF8, "application/json")
			};
			if (origin != null)
			{
				request.Headers.Add("Origin", origin);
			}
			return client.SendAsync(request).Result;
		}

		public static string Post(string type, string json, string origin = null)
		{
			return Send(type, json, origin).Content.ReadAsStringAsync().Result;
		}

		/// <summary>
		/// What a verified licence for shop.example (https only) gives; the bypass book gets it only when asked.
		/// </summary>
		public static void License(bool bypass)
		{
			// The whitelist always gets the site, so tasks are not refused. With bypass off, the
			// bypass book is emptied and tasks such as decryption open the authorization window.
			var sites = new List<LicensedWebsite> { new LicensedWebsite { Domain = "shop.example", Protocols = new[] { "https" } } };
			Container.Resolve<IWebsiteFilter>().InitializeWhiteListDomains(sites);
			Container.Resolve<IWebsitesBypassBook>().InitializeBypassDomains(bypass ? sites : new List<LicensedWebsite>());
		}

		/// <summary>
		/// The origin defaults to the licensed site, so callers pass one only to test another.
		/// </summary>
		public static Dictionary<string, object> Call(string type, object task, string origin = Site)
		{
			return json.Deserialize<Dictionary<string, object>>(Post(type, json.Serialize(task), origin));
		}

		public static void AssertError(string message, Dictionary<string, object> report)
		{
			Assert.False((bool)report["IsSuccessful"]);
			Assert.Equal(message, report["ErrorMessage"]);
		}

		/// <summary>
		/// Waits for the program's window with this name, then does the action on its thread; when none opens, tells how the pending call ended.
		/// </summary>
		public static void Answer(string formName, Task pending, Action<Form> action)
		{
			// Only a visible window with the given Name counts, and the wait lasts up to WaitFor's
			// limit.
			Form form = ProgramTests.WaitFor(() => Application.OpenForms.Cast<Form>().FirstOrDefault(x => x.Name == formName && x.Visible));
			// If no window opens, the message tells whether the pending call failed, finished with
			// a result, or is still waiting. The result is read through reflection because the
			// Task here is not generic.
			Assert.True(form != null, formName + " did not open: " + (pending.IsFaulted ? pending.Exception.ToString()
				: pending.IsCompleted ? json.Serialize(pending.GetType().GetProperty("Result").GetValue(pending)) : "no answer yet"));
			// Invoke runs the action on the window's own thread, where Windows Forms controls have
			// to be used.
			form.Invoke(new Action(() => action(form)));
		}

		public static void Click(Form form, string buttonName)
		{
			((Button)form.Controls.Find(buttonName, true)[0]).PerformClick();
		}

		/// <summary>
		/// Runs once, after the last test of the collection.
		/// </summary>
		public void Dispose()
		{
			Controller.StopServices();
		}
	}

	/// <summary>
	/// Ties the collection name to one shared ServiceFixture instance.
	/// </summary>
	[CollectionDefinition("Service")]
	public sealed class ServiceCollection : ICollectionFixture<ServiceFixture>
	{
	}
}
