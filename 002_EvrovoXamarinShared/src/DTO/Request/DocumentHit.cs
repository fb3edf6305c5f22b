/*
 * Request body logging a document hit: referrer, hyperlink id, and a DeviceType whose default is
 * Unknown = 0.
 */
using System;

namespace Evrovo.Xamarin.Shared.DTO.Request
{
	public class DocumentHit
	{
		public string url_referrer { get; set; }

		public Guid hyperlink_id { get; set; }

		public DeviceType device_type { get; set; }

		public enum DeviceType
		{
			Unknown = 0,
			Desktop = 1,
			Mobile = 2,
			SearchApp = 3
		}
	}
}
