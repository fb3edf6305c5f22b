/*
 * A thin static wrapper over Newtonsoft.Json. Deserialize reads dates through an
 * IsoDateTimeConverter, and Serialize uses the default settings. Settings stores booleans through
 * it.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Evrovo.Xamarin.Shared
{
    public class JSON
    {
        public static T Deserialize<T>(string input) 
        {
            return JsonConvert.DeserializeObject<T>(input, new IsoDateTimeConverter());
        }

        public static string Serialize(object input) 
        {
            return JsonConvert.SerializeObject(input);
        }
    }
}
