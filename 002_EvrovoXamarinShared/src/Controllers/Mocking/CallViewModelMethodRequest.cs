/*
 * Names a view model method to call and the arguments to pass to it.
 */
namespace Evrovo.Xamarin.Shared.Controllers.Mocking
{
    public class CallViewModelMethodRequest
    {
        public string Method { get; set; }
        public object[] Parameters { get; set; }
        
        public CallViewModelMethodRequest()
        {

        }
    }
}
