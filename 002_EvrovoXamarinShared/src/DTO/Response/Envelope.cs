/*
 * Generic wrapper pairing a payload of type T with pagination data.
 */
namespace Evrovo.Xamarin.Shared.DTO.Response
{
	public class Envelope<T>
	{
		public T data { get; set; }
		public Pagination pagination { get; set; } 
	}
}
