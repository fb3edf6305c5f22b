using Evrovo.Api.DTO.Fields;
using Evrovo.Xamarin.Shared.ML;
using Evrovo.Xamarin.Shared.Models;
using Evrovo.Xamarin.Shared.Services;
using Evrovo.Xamarin.Shared.ViewModels.Cases.FieldTypes;
using PropertyChanged;
using Xamarin.Forms.Xaml;

namespace Evrovo.Xamarin.Shared.Views.Cases.FieldTypes
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FieldType_HierarchicalList : FieldTypeBase
    {
    }
}
