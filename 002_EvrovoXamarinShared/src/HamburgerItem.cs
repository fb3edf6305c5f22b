using System;
using System.Threading.Tasks;

namespace Evrovo.Xamarin.Shared
{
    public class HamburgerItem
    {
        // ID refers to the API parameter name if it's a default menu item.
        // Custom items need to set its ID to "custom"
        public string ID { get; set; } 
        /// <summary>
        /// Text shown in the menu.
        /// </summary>
        public string Title { get; set; }
        public string IconSource { get; set; }
        /// <summary>
        /// The handler receives the item's ID; the result of the Task is a bool.
        /// </summary>
        public Func<string, Task<bool>> Action { get; set; }
    }
}
