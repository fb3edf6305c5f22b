/*
 * Declares a set-only parameter dictionary, so callers can write but not read it.
 */
using System.Collections.Generic;

namespace Evrovo.Xamarin.Shared.Navigation
{
    public interface INavigationParameters
    {
        Dictionary<string, object> NavigationParameters { set; }
    }
}
