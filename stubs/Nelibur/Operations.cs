// Stand-in for Nelibur.ServiceModel (not served): the members this program calls.
namespace Nelibur.ServiceModel.Services.Operations
{
	public interface IRequestOperation
	{
	}

	public interface IPost<in TRequest> : IRequestOperation
	{
		object Post(TRequest request);
	}
}
