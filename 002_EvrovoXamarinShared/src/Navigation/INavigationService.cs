/*
 * Declares page navigation: read-only navigation and modal stacks, pushing pages by Type with
 * optional parameters or as instances, popping to root, one or several pages, inserting pages
 * before others, going back and opening a URI.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Evrovo.Xamarin.Shared.Navigation
{
    public interface INavigationService
    {

        IReadOnlyList<Page> NavigationStack { get; }

        IReadOnlyList<Page> ModalStack { get; }

        Task PushAsync(Type targetPage, Dictionary<string, object> parameters = null);

        Task PushAsync(Page targetPage);

        Task PushModalAsync(Type targetPage);

        /// <summary>
        /// A two-argument call with a Type and a dictionary binds here with callback null; the
        /// four-argument overload adds an explicit animate flag.
        /// </summary>
        Task PushModalAsync(Type targetPage, Dictionary<string, object> parameters, Action callback = null);

        Task PushModalAsync(Type targetPage, Dictionary<string, object> parameters, Action callback, bool animate);

        Task PushModalAsync(Type targetPage, bool animate);

        Task PushModalAsync(Page targetPage);

        Task PushModalAsync(Page targetPage, bool animate);

        Task<Page[]> PopToRootAsync(bool animate);

        Task<Page> PopAsync(bool animate);

        Task<Page[]> PopMultipleAsync(int popamount);

        void InsertPageBefore(Type targetPage, Dictionary<string, object> parameters, Page before);

        void InsertPageBeforeCurrentPage(Type targetPage, Dictionary<string, object> parameters);

        Task GoBackAsync();

        void OpenUri(Uri uri);
    }
}
