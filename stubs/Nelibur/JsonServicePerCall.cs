// Stand-in for Nelibur.ServiceModel (not served): the WCF service that takes
// POST {endpoint}/Post?type=NAME with the request as JSON and answers the processor's result as JSON.
using System;
using System.Linq;
using System.Net;
using System.Runtime.Serialization.Json;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Web;

namespace Nelibur.ServiceModel.Services.Default
{
	[ServiceContract]
	public interface IJsonService
	{
		[OperationContract]
		[WebInvoke(Method = "POST", UriTemplate = "Post")]
		Message Post(Message message);
	}

	[ServiceBehavior(InstanceContextMode = InstanceContextMode.PerCall)]
	public sealed class JsonServicePerCall : IJsonService
	{
		public Message Post(Message message)
		{
			string typeName = OperationContext.Current.IncomingMessageHeaders.To.Query.TrimStart('?').Split('&')
				.Select(x => x.Split('=')).Where(x => x[0] == "type").Select(x => Uri.UnescapeDataString(x.Last())).FirstOrDefault();
			NeliburRestService.Binding binding = NeliburRestService.GetBinding(typeName);
			if (binding == null)
			{
				Message error = CreateJsonResponse("Unknown request type: " + typeName);
				error.Properties[HttpResponseMessageProperty.Name] = new HttpResponseMessageProperty { StatusCode = HttpStatusCode.BadRequest };
				return error;
			}
			object request = new DataContractJsonSerializer(binding.RequestType).ReadObject(message.GetReaderAtBodyContents());
			return CreateJsonResponse(binding.Process(request));
		}

		private static Message CreateJsonResponse(object value)
		{
			Message response = Message.CreateMessage(MessageVersion.None, null, value, new DataContractJsonSerializer(value.GetType()));
			response.Properties.Add(WebBodyFormatMessageProperty.Name, new WebBodyFormatMessageProperty(WebContentFormat.Json));
			WebOperationContext.Current.OutgoingResponse.ContentType = "application/json; charset=utf-8";
			return response;
		}
	}
}
