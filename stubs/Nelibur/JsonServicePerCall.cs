// Stand-in for Nelibur.ServiceModel (not served): the WCF service that takes
// POST {endpoint}/Post?type=NAME with the request as JSON and answers the processor's result as JSON.
using System.Net;
using System.Runtime.Serialization.Json;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Web;
using System.Web;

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
			string typeName = HttpUtility.ParseQueryString(OperationContext.Current.IncomingMessageHeaders.To.Query)["type"];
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
