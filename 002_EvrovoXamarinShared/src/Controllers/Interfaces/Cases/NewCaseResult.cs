/*
 * Reports the outcome of creating a case, including whether it was saved offline.
 * CaseNumberToDisplay can be set only from within this assembly.
 */
namespace Evrovo.Xamarin.Shared.Controllers.Interfaces.Cases
{
    public class NewCaseResult
    {
        public bool Success { get; set; }
        public int CaseNumber { get; set; }
        public string CaseNumberToDisplay { get; internal set; }
        public bool SavedOffline { get; set; }

        public NewCaseResult()
        {
        }
    }
}
