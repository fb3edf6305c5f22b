namespace Evrovo.Xamarin.Shared.ViewModels.Cases.FieldTypes
{
    /// <summary>
    /// An entry of a list field: a group or a list item, so both can sit in one collection.
    /// </summary>
    public interface IItemBase
    {
    }
}
