/*
 * Paging info: limit, offset, count returned and total available.
 */
namespace Evrovo.Xamarin.Shared.DTO.Response
{
	public class Pagination
	{
		public int limit { get; set; }
		public int offset { get; set; }
		public int returned { get; set; }
		public int total { get; set; }
	}
}
