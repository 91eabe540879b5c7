/*
 * Checks the raw HTTP side of the service, and that TrayMainController can stop and restart it.
 */
using System;
using System.Net;
using System.Net.Http;
using Xunit;

namespace Lantevan.LocalSignTray.Tests
{
	[Collection("Service")]
	public class ServerTests
	{
		private readonly ServiceFixture fixture;

		public ServerTests(ServiceFixture fixture)
		{
			this.fixture = fixture;
		}

		[Fact]
		public void SystemStateAnswersOkAndUnboundTypeAnswersError()
		{
			Assert.Equal("{\"State\":\"ok\"}", ServiceFixture.Post("SystemStateTask", "{}"));

			// An unbound type answers 400, and the service keeps answering afterwards.
			HttpResponseMessage unbound = ServiceFixture.Send("NoSuchTask", "{}");
			Assert.Equal(HttpStatusCode.BadRequest, unbound.StatusCode);
			Assert.Equal("{\"State\":\"ok\"}", ServiceFixture.Post("SystemStateTask", "{}"));
		}

		[Fact]
		public void StopServicesClosesTheService()
		{
			// Stopping a controller that never started must not throw. The restart in finally
			// keeps the service up for later tests in the collection.
			new TrayMainController().StopServices();
			fixture.Controller.StopServices();
			try
			{
				Assert.ThrowsAny<Exception>(() => ServiceFixture.Post("SystemStateTask", "{}"));
			}
			finally
			{
				fixture.Controller.StartServices();
			}
			string answer = ServiceFixture.Post("SystemStateTask", "{}");
			Assert.True(answer == "{\"State\":\"ok\"}", answer);
		}
	}
}
