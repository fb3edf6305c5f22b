/*
 * A form list item extended with display state for GPS suggestions and its position in the list. T
 * is the concrete subclass, so TypedChildren holds children of that same type. The constructor
 * copies selected fields from the source item and leaves them unset when the source is null.
 */
using Evrovo.Xamarin.Shared.DTO.Response.Cases;
using System;

namespace Evrovo.Xamarin.Shared.ViewModels.Cases.FieldTypes.SupportClasses
{
	public class ListItem<T> : MobileFormListItem, System.ComponentModel.INotifyPropertyChanged where T : ListItem<T>
	{
		public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

		public double GPSDistance { get; set; }

		public int Index { get; set; }

		bool _isGPSSuggestion = false;
		public bool IsGPSSuggestion
		{
			get
			{
				return _isGPSSuggestion;
			}
			set
			{
				_isGPSSuggestion = value;
				// Only this property raises PropertyChanged; changes to GPSDistance and Index are
				// not announced.
				NotifyPropertyChanged(nameof(IsGPSSuggestion));
			}
		}

		public ListItem(MobileFormListItem source, int index)
		{
			if (source != null)
			{
				gps_location = source.gps_location;
				list_item_id = source.list_item_id;
				name = source.name;
				has_permissions = source.has_permissions;
				parent_id = source.parent_id;
				unique_export_identifier = source.unique_export_identifier;
			}
			Index = index;
		}

		protected void NotifyPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] String name = "")
		{
			PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(name));
		}

		public T[] TypedChildren { get; set; }
	}
}
