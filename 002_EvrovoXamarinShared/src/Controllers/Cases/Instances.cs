/*
 * Holds the case controller and the mobile form controller in a static dictionary of its own,
 * separate from the card registry, and builds each default on its first read. Setting a property
 * swaps the stored instance, and Clear drops both so that later reads recreate the defaults.
 */
using System.Collections.Generic;
using Evrovo.Xamarin.Shared.Controllers.Implementations.Cases;
using Evrovo.Xamarin.Shared.Controllers.Interfaces;
using Evrovo.Xamarin.Shared.Controllers.Interfaces.Cases;

namespace Evrovo.Xamarin.Shared.Controllers.Cases
{
    public static class Instances
    {
        public static ICaseController CaseController
        {
            get
            {
                if (!_controllers.ContainsKey("CaseController"))
                    _controllers["CaseController"] = new CaseController();
                return (ICaseController)_controllers["CaseController"];
            }
            set
            {
                _controllers["CaseController"] = value;
            }
        }
        public static IMobileFormController MobileFormController
        {
            get
            {
                // Setting null stores null under the key, so the getter then returns null instead
                // of building a default.
                if (!_controllers.ContainsKey("MobileFormController"))
                    _controllers["MobileFormController"] = new MobileFormController();
                return (IMobileFormController)_controllers["MobileFormController"];
            }
            set
            {
                _controllers["MobileFormController"] = value;
            }
        }

        public static void Clear()
        {
            _controllers.Clear();
        }

        private static Dictionary<string, IController> _controllers = new Dictionary<string, IController>();
    }
}
