// Stand-in for Nelibur.ServiceModel (not served): keeps the bindings of request types to processors.
using System;
using System.Collections.Concurrent;
using Nelibur.ServiceModel.Services.Operations;

namespace Nelibur.ServiceModel.Services
{
	public interface IConfiguration
	{
		void Bind<TRequest, TProcessor>(Func<TProcessor> creator)
			where TRequest : class
			where TProcessor : IRequestOperation;
	}

	public static class NeliburRestService
	{
		private static readonly ConcurrentDictionary<string, Binding> bindings = new ConcurrentDictionary<string, Binding>();

		public static void Configure(Action<IConfiguration> action)
		{
			action(new Configuration());
		}

		internal static Binding GetBinding(string requestTypeName)
		{
			bindings.TryGetValue(requestTypeName ?? string.Empty, out Binding binding);
			return binding;
		}

		internal sealed class Binding
		{
			public Type RequestType;
			public Func<object, object> Process;
		}

		private sealed class Configuration : IConfiguration
		{
			public void Bind<TRequest, TProcessor>(Func<TProcessor> creator)
				where TRequest : class
				where TProcessor : IRequestOperation
			{
				bindings[typeof(TRequest).Name] = new Binding
				{
					RequestType = typeof(TRequest),
					Process = request => ((IPost<TRequest>)creator()).Post((TRequest)request)
				};
			}
		}
	}
}
