/*
 * Returns null outside a WCF operation, when the message has no HTTP request property, or when
 * neither header holds an absolute URI.
 */
using System;
using System.Net;
using System.ServiceModel;
using System.ServiceModel.Channels;
using Lantevan.Lss.Logic.Authorization;

namespace Lantevan.Lss.Logic.Implementation.Authorization
{
	/// <summary>
	/// Сайт текущего запроса WCF: заголовок Origin, иначе Referer.
	/// </summary>
	public sealed class WcfWebsiteProvider : IWebsiteProvider
	{
		public Uri GetWebsite()
		{
			object property = null;
			OperationContext.Current?.IncomingMessageProperties.TryGetValue(HttpRequestMessageProperty.Name, out property);
			var request = property as HttpRequestMessageProperty;
			// Origin takes priority over Referer. Origin holds only scheme, host and port, while
			// Referer carries a full page address including its path.
			string website = request?.Headers["Origin"] ?? request?.Headers[HttpRequestHeader.Referer];
			return Uri.TryCreate(website, UriKind.Absolute, out Uri uri) ? uri : null;
		}
	}
}
