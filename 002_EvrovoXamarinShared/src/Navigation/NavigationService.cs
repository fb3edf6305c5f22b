/*
 * Wraps the navigation of the application's current main page so view models can push, pop and
 * insert pages by type or by instance. Pages given by type are built through NavigationHelper,
 * which passes the parameters along. Pushes pause for a fixed WAITAMOUNT after the platform call
 * completes, and the overloads that take an animate flag pause only when animating. Each member
 * reads Application.Current.MainPage at call time, so it always acts on whatever page is the main
 * page at that moment.
 */
using Evrovo.Xamarin.Shared.Interfaces;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Evrovo.Xamarin.Shared.Navigation
{
    public class NavigationService : INavigationService
    {
        #region Public Properties
        public IReadOnlyList<Page> NavigationStack => Application.Current.MainPage.Navigation.NavigationStack;

        public IReadOnlyList<Page> ModalStack => Application.Current.MainPage.Navigation.ModalStack;
        #endregion Public Properties

        /// <summary>
        /// Pause in milliseconds added after navigation calls; 500 means callers resume half a
        /// second after the platform reports completion.
        /// </summary>
        const int WAITAMOUNT = 500;

        #region Methods
        public async Task GoBackAsync()
        {
            await General.GoBackAsync();
        }

        public async Task PushAsync(System.Type targetPage, System.Collections.Generic.Dictionary<string, object> parameters)
        {
            Page page = NavigationHelper.CreatePageInstance(targetPage, parameters);
            await Application.Current.MainPage.Navigation.PushAsync(page);

            await Task.Delay(WAITAMOUNT);
        }

        public async Task PushAsync(Page targetPage)
        {
            await Application.Current.MainPage.Navigation.PushAsync(targetPage);
            await Task.Delay(WAITAMOUNT);
        }

        public async Task PushModalAsync(System.Type targetPage, System.Collections.Generic.Dictionary<string, object> parameters, System.Action callback = null)
        {
            await PushModalAsync(targetPage, parameters, callback, true);
        }

        public async Task PushModalAsync(System.Type targetPage, System.Collections.Generic.Dictionary<string, object> parameters, System.Action callback, bool animate)
        {
            Page instance = NavigationHelper.CreatePageInstance(targetPage, parameters);

            // The handler runs the callback only when the disappearance is a removal from the
            // modal stack. A page covered by another modal also raises Disappearing, but it stays
            // in the stack, so no callback runs then.
            if (callback != null)
            {
                instance.Disappearing += (sender, e) =>
                {
                    // is the page no longer in the modal stack?
                    if (!Application.Current.MainPage.Navigation.ModalStack.Contains(instance))
                    {
                        callback();
                    }
                };
            }

            await Application.Current.MainPage.Navigation.PushModalAsync(instance, animate);

            await Task.Delay(WAITAMOUNT);
        }

        public async Task PushModalAsync(Page targetPage)
        {
            await Application.Current.MainPage.Navigation.PushModalAsync(targetPage);
            await Task.Delay(WAITAMOUNT);
        }

        public async Task PushModalAsync(System.Type targetPage)
        {
            await Application.Current.MainPage.Navigation.PushModalAsync(NavigationHelper.CreatePageInstance(targetPage, null));
            await Task.Delay(WAITAMOUNT);
        }

        public async Task PushModalAsync(System.Type targetPage, bool animate)
        {
            await Application.Current.MainPage.Navigation.PushModalAsync(NavigationHelper.CreatePageInstance(targetPage, null), animate);
            // Without animation the call returns without the pause.
            if (animate)
                await Task.Delay(WAITAMOUNT);
        }

        public async Task PushModalAsync(Page targetPage, bool animate)
        {
            await Application.Current.MainPage.Navigation.PushModalAsync(targetPage, animate);
            if (animate)
                await Task.Delay(WAITAMOUNT);
        }

        public async Task<Page[]> PopToRootAsync(bool animate)
        {
            List<Page> returnValue = new List<Page>();
            // Index 0 is the root, which stays. Each page above it gets Cleanup on an ICleanup
            // binding context before the pop, and the result lists those pages from bottom to top.
            for (int i = 1; i < Application.Current.MainPage.Navigation.NavigationStack.Count; i++)
            {
                (Application.Current.MainPage.Navigation.NavigationStack[i].BindingContext as ICleanup)?.Cleanup();
                returnValue.Add(Application.Current.MainPage.Navigation.NavigationStack[i]);
            }
            await Application.Current.MainPage.Navigation.PopToRootAsync(animate);

            if (animate)
                await Task.Delay(WAITAMOUNT);

            return returnValue.ToArray();
        }

        public void OpenUri(System.Uri uri)
        {
            global::Xamarin.Essentials.Launcher.OpenAsync(uri);
        }

        public async Task<Page> PopAsync(bool animate)
        {
            return await Application.Current.MainPage.Navigation.PopAsync(animate);
        }

        public async Task<Page[]> PopMultipleAsync(int popamount)
        {
            // Example: with a stack of 5 and popamount 3, lastIndex is 1. The loop removes indices
            // 3 and then 2 without animation, and the animated pop then takes the top page, so the
            // result is pages 3, 2 and 4.
            int lastIndex = NavigationStack.Count - popamount - 1;
            List<Page> removedPages = new List<Page>();
            // Starts below the top page so the visible page stays until the final animated pop.
            // Removing index i leaves the indices below it unchanged, so reading
            // NavigationStack[i] again inside the step stays correct.
            for (int i = NavigationStack.Count - 2; i > lastIndex; i--)
            {
                removedPages.Add(NavigationStack[i]);
                Application.Current.MainPage.Navigation.RemovePage(NavigationStack[i]);
            }
            removedPages.Add(await PopAsync(true));
            return removedPages.ToArray();
        }

        public void InsertPageBefore(System.Type targetPage, System.Collections.Generic.Dictionary<string, object> parameters, Page before)
        {
            Application.Current.MainPage.Navigation.InsertPageBefore(NavigationHelper.CreatePageInstance(targetPage, parameters), before);
        }

        public void InsertPageBeforeCurrentPage(System.Type targetPage, System.Collections.Generic.Dictionary<string, object> parameters)
        {
            // Last() is the top of the stack, so the new page lands directly beneath the current
            // one.
            InsertPageBefore(targetPage, parameters, Application.Current.MainPage.Navigation.NavigationStack.Last());
        }
        #endregion
    }
}
