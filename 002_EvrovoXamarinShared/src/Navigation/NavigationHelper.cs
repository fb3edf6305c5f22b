/*
 * Builds a page from its type by reflection and, when the page itself implements
 * INavigationParameters, hands it the parameter dictionary.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace Evrovo.Xamarin.Shared.Navigation
{
    public static class NavigationHelper
    {
        public static Page CreatePageInstance(Type targetPage, Dictionary<string, object> parameters)
        {
            // Needs a public parameterless constructor and a Page subtype, or this throws.
            Page instance = (Page)Activator.CreateInstance(targetPage);

            if(parameters != null)
            {
                var vm = instance as Navigation.INavigationParameters;
                if(vm != null)
                {
                    vm.NavigationParameters = parameters;
                }
            }

            return instance;
        }
    }
}
