/*
 * Declares one read-only bool property, EnableGesture.
 */
namespace Evrovo.Xamarin.Shared.Interfaces
{
    public interface IShouldHaveiOSSwipeBackGesture
    {
        bool EnableGesture { get; }
    }
}
