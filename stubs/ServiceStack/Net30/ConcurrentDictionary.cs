// Stands in for ServiceStack v3 ServiceStack.Net30.Collections.Concurrent (a back-port of the
// framework's ConcurrentDictionary): the framework type under the old name.
namespace ServiceStack.Net30.Collections.Concurrent
{
	public class ConcurrentDictionary<TKey, TValue> : System.Collections.Concurrent.ConcurrentDictionary<TKey, TValue>
	{
	}
}
