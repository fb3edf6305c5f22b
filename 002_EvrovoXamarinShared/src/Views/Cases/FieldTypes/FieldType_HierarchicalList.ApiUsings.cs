using Evrovo.Xamarin.Helpers;
using Evrovo.Standard.Api;
using Evrovo.Standard.Api.PublicEntities;
using Evrovo.Xamarin.Shared.Models.Cases;
using Evrovo.Xamarin.Shared.Services;
using Evrovo.Xamarin.Shared.ViewModels.Cases.FieldTypes;
using Plugin.Media.Abstractions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;
using ZXing;
using ZXing.Common;

namespace Evrovo.Xamarin.Shared.Views.Cases.FieldTypes
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class FieldType_HierarchicalList : FieldTypeBase
	{
	}
}
