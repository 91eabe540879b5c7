using System;
using System.Configuration;
using System.Net.Http;
using System.ServiceModel.Configuration;
using System.Text;
using Lantevan.LocalSignTray;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Lantevan.LocalSignTray.Tests
{
	/// <summary>
	/// The program's server, started once through TrayMainController for the tests of the "Service" collection.
	/// </summary>
	public sealed class ServiceFixture : IDisposable
	{
		public static readonly Uri Address = ((ServicesSection)ConfigurationManager.GetSection("system.serviceModel/services")).Services[0].Endpoints[0].Address;
		private static readonly HttpClient client = new HttpClient();

		public ServiceFixture()
		{
			Controller = new TrayMainController();
			Controller.StartServices();
		}

		public TrayMainController Controller { get; }

		public static HttpResponseMessage Send(string type, string json, string origin = null)
		{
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

		public void Dispose()
		{
			Controller.StopServices();
		}
	}

	[CollectionDefinition("Service")]
	public sealed class ServiceCollection : ICollectionFixture<ServiceFixture>
	{
	}
}
