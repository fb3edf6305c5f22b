/*
 * Keeps one process-wide static map from string keys to controllers, and Clear empties it for
 * every caller at once.
 */
using System.Collections.Generic;
using Evrovo.Xamarin.Shared.Controllers.Interfaces;

namespace ralriNia.Controllers
{
    public static class Instances
    {
        private static Dictionary<string, IController> _controllers = new Dictionary<string, IController>();

        public static void Clear()
        {
            _controllers.Clear();
        }
    }
}
