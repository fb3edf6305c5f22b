/*
 * Marks list items near the device's current position as GPS suggestions. SetupGPSSuggestionsAsync
 * gets the position and walks the item tree with FindSuggestions, which shares one result object
 * across the recursion. It then sorts the matches nearest first and pre-selects the closest.
 * Without a position it returns an empty suggestion list and no pre-selection. Matching items are
 * changed in place: their IsGPSSuggestion and GPSDistance are set.
 */
using Evrovo.Xamarin.Shared.DTO.Response.Cases;
using System;
using System.Collections.Generic;
using System.Device.Location;
using System.Threading.Tasks;

namespace Evrovo.Xamarin.Shared.ViewModels.Cases.FieldTypes.SupportClasses
{
	public static class GPS
	{
		public static async Task<GPSSuggestionResult<T>> SetupGPSSuggestionsAsync<T>(T[] listItems, bool leavesOnly) where T : ListItem<T>
		{
			Plugin.Geolocator.Abstractions.Position position = await Location.GetCurrentLocationAsync();
			if (position != null)
			{
				FindSuggestionsResult<T> result = FindSuggestions(new GeoCoordinate(position.Latitude, position.Longitude), listItems, leavesOnly);
				// Every collected item already has IsGPSSuggestion set, so this comparer orders
				// the list by GPSDistance, smallest first.
				result.SuggestionItems.Sort(
					(a, b) =>
					{
						if (b.IsGPSSuggestion)
						{
							return a.GPSDistance.CompareTo(b.GPSDistance);
						}
						else
						{
							return -1;
						}
					}
				);

				var returnResult = new GPSSuggestionResult<T>();
				returnResult.GPSSuggestions = result.SuggestionItems.ToArray();
				if (result.ClosestItem != null)
				{
					returnResult.PreSelectedItem = result.ClosestItem;
				}
				return returnResult;
			}
			return new GPSSuggestionResult<T>() { GPSSuggestions = new T[] { } };
		}

		private class FindSuggestionsResult<T> where T : ListItem<T>
		{
			public T ClosestItem { get; set; }
			public List<T> SuggestionItems { get; } = new List<T>();
		}

		private static FindSuggestionsResult<T> FindSuggestions<T>(GeoCoordinate currentLocation, T[] listItems, bool leavesOnly) where T : ListItem<T>
		{
			return FindSuggestions(currentLocation, listItems, leavesOnly, new FindSuggestionsResult<T>());
		}

		private static FindSuggestionsResult<T> FindSuggestions<T>(GeoCoordinate currentLocation, T[] listItems, bool leavesOnly, FindSuggestionsResult<T> intermediateResult) where T : ListItem<T>
		{
			foreach (var item in listItems)
			{
				// Children are searched before the item itself, and their matches go into the same
				// result.
				if (item.TypedChildren != null && item.TypedChildren.Length > 0)
				{
					FindSuggestions(currentLocation, item.TypedChildren, leavesOnly, intermediateResult);
				}
				if (item.gps_location != null)
				{
					// With leavesOnly, items that have children are skipped even when located,
					// though their children were already searched above.
					if (leavesOnly && (item.TypedChildren ?? new T[] { }).Length > 0)
					{
						continue;
					}

					var itemLocation = new GeoCoordinate(item.gps_location.latitude, item.gps_location.longitude);
					var distance = currentLocation.GetDistanceTo(itemLocation);

					// GetDistanceTo returns metres, and only items strictly closer than the
					// configured maximum are suggested. The strict comparison below keeps the
					// first-found of equally close items as the closest.
					if (distance < Settings.GPSSuggestionsMaxDistance)
					{
						item.IsGPSSuggestion = true;
						item.GPSDistance = distance;
						intermediateResult.SuggestionItems.Add(item);
						if (intermediateResult.ClosestItem == null || item.GPSDistance < intermediateResult.ClosestItem.GPSDistance)
						{
							intermediateResult.ClosestItem = item;
						}
					}
				}
			}

			return intermediateResult;
		}

		public class GPSSuggestionResult<T> where T : ListItem<T>
		{
			public T PreSelectedItem { get; set; }
			public T[] GPSSuggestions { get; set; }
		}
	}
}
