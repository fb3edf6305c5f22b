/*
 * Keeps one shared card controller and one card file controller in a static dictionary, and
 * creates the default implementation the first time each is read. A setter replaces the stored
 * entry, so another IController implementation can be installed in its place. Clear empties the
 * dictionary, so the next read builds fresh defaults.
 */
using System.Collections.Generic;
using Evrovo.Xamarin.Shared.Controllers.Implementations.Cards;
using Evrovo.Xamarin.Shared.Controllers.Interfaces;
using Evrovo.Xamarin.Shared.Controllers.Interfaces.Cards;

namespace Evrovo.Xamarin.Shared.Controllers.Cards
{
    public static class Instances
    {
        public static ICardController CardController
        {
            get
            {
                // The string key links getter and setter, so a value set before the first read is
                // returned as it is and no default is built.
                if (!_controllers.ContainsKey("CardController"))
                    _controllers["CardController"] = new CardController();
                return (ICardController)_controllers["CardController"];
            }
            set
            {
                _controllers["CardController"] = value;
            }
        }

        public static ICardFileController CardFileController
        {
            get
            {
                if (!_controllers.ContainsKey("CardFileController"))
                    _controllers["CardFileController"] = new CardFileController();
                return (ICardFileController)_controllers["CardFileController"];
            }
            set
            {
                _controllers["CardFileController"] = value;
            }
        }

        public static void Clear()
        {
            _controllers.Clear();
        }

        private static Dictionary<string, IController> _controllers = new Dictionary<string, IController>();
    }
}
