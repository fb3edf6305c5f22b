/*
 * SQLite row storing one mobile form as a string with an order number; the primary key id is set
 * by the caller, not auto-incremented.
 */
using SQLite;
using Newtonsoft.Json;
using DTO = Evrovo.Xamarin.Shared.DTO;
using Evrovo.Xamarin.Shared.DTO.Request.Cases;
using Xamarin.Forms;
using Evrovo.Xamarin.Shared.DTO.Response.Cards;
using Evrovo.Xamarin.Shared.DTO.Response.Cases;

namespace Evrovo.Xamarin.Shared.DBClasses.Cases
{
	public class MobileForm
	{
		[PrimaryKey]
		public int id { get; set; }

		public int order { get; set; }

		public string form { get; set; }
	}
}
