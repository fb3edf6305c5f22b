/*
 * SQLite row for a locally stored case, holding the form id, fields as one string, a draft flag,
 * the current field index and save time.
 */
using SQLite;
using DTO = Evrovo.Xamarin.Shared.DTO;

namespace Evrovo.Xamarin.Shared.DBClasses.Cases
{
	public class Case
	{
		[PrimaryKey, AutoIncrement]
		public int id { get; set; }

		public int formID { get; set; }

		public string fields { get; set; }

		public bool draft { get; set; }

		public int currentFieldIndex { get; set; }

		public string savedDateTime { get; set; }
	}

	public class CaseFieldValue
	{
		public int FieldID { get; set; }

		public string Values { get; set; }
	}

}
