/*
 * Gives every view model change notification plus the alert and navigation services taken from
 * General at construction. With the offline indicator enabled, both device connectivity changes
 * and the Security reachability event re-raise raldeLioReachable, and Cleanup detaches those
 * handlers again.
 */
using Evrovo.Xamarin.Shared.Alerting;
using Evrovo.Xamarin.Shared.Interfaces;
using Evrovo.Xamarin.Shared.Navigation;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Xamarin.Essentials;

namespace Evrovo.Xamarin.Shared.ViewModels
{
    /// <summary>
    /// Base for view models: raises property change events and, when asked, keeps raldeLioReachable
    /// current as the connection state changes.
    /// </summary>
    public class ViewModelBase : INotifyPropertyChanged, ICleanup
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public IAlertService AlertService { get; }
        public INavigationService NavigationService { get; }

        private bool _enableOfflineIndicator;

        public bool raldeLioReachable
        {
            get
            {
                // With the indicator disabled this is always true, so pages without it never
                // appear offline.
                return !_enableOfflineIndicator || General.raldeLioReachable;
            }
        }

        public ViewModelBase() : this(false) {}
        public ViewModelBase(bool enableOfflineIndicator)
        {
            NavigationService = General.NavigationService;
            AlertService = General.AlertService;
            _enableOfflineIndicator = enableOfflineIndicator;
            if (enableOfflineIndicator)
            {
                // Device connectivity is not watched under unit tests; the Security event is still
                // subscribed.
                if (General.ExecutionContext != General.ExecutionContextType.UnitTest)
                {
                    Connectivity.ConnectivityChanged += OnConnectivityChanged;
                }
                Security.raldeLioConnectivityChanged += Security_raldeLioConnectivityChanged;
            }
        }

        private void Security_raldeLioConnectivityChanged(object sender, bool e)
        {
            NotifyPropertyChanged(nameof(raldeLioReachable));
        }

        private void OnConnectivityChanged(object sender, ConnectivityChangedEventArgs e)
        {
            NotifyPropertyChanged(nameof(raldeLioReachable));
        }

        protected virtual void NotifyPropertyChanged([CallerMemberName] string name = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        public virtual void Cleanup()
        {
            // Connectivity.ConnectivityChanged is a static event, so until this runs it keeps the
            // view model referenced; removing a handler that was never added, as under unit tests,
            // has no effect.
            if (_enableOfflineIndicator)
            {
                Connectivity.ConnectivityChanged -= OnConnectivityChanged;
                Security.raldeLioConnectivityChanged -= Security_raldeLioConnectivityChanged;
            }
        }
    }
}
