namespace Evrovo.Xamarin.Shared.Controllers.Interfaces
{
    /// <summary>
    /// Common base of the controller interfaces, so the Instances registries can keep them in one
    /// dictionary.
    /// </summary>
    public interface IController
    {
    }
}
