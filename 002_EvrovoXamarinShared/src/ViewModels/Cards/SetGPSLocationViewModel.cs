/*
 * Lets the user place a card's GPS location on a map and save it to the server. On appearing,
 * InitViewModelAsync builds one pin from the card's stored coordinates, or from the current device
 * location when those are missing. SaveLocationAsync sends that pin's position and copies it onto
 * the local card on success. Closing and saving both navigate back.
 */
using static Evrovo.Xamarin.Shared.Controllers.Cards.Instances;
using Evrovo.Xamarin.Shared.DTO.Response.Cards;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Maps;
using Position = Xamarin.Forms.Maps.Position;

namespace Evrovo.Xamarin.Shared.ViewModels.Cards
{
    public class SetGPSLocationViewModel : ViewModelBase
    {
        #region Private Properties
        /// <summary>
        /// Holds at most one pin, built by InitViewModelAsync. It is null before that method runs
        /// and empty when no position was available.
        /// </summary>
        private Pin[] _locationPins;

        private Card _card;
        private ISetGPSLocationTranslations _translations;
        private bool _showCurrentLocation;
        #endregion Private Properties

        #region Public Properties
        public Command AppearingCommand { get; }
        public Command SaveLocationCommand { get; }
        public Command CloseCommand { get; }

        public Pin[] LocationPins
        {
            get => _locationPins;
            set
            {
                _locationPins = value;
                NotifyPropertyChanged();
            }
        }

        public ISetGPSLocationTranslations Translations
        {
            get { return _translations; }
            set
            {
                _translations = value;
                NotifyPropertyChanged();
            }
        }

        public bool ShowCurrentLocation
        {
            get { return _showCurrentLocation; }
            set
            {
                _showCurrentLocation = value;
                NotifyPropertyChanged();
            }
        }
        #endregion Public Properties

        #region Constructor
        public SetGPSLocationViewModel(Card card, ISetGPSLocationTranslations translations)
        {
            // Set through the fields, so no change notification fires during construction.
            _card = card;
            _translations = translations;
            AppearingCommand = new Command(async () => await InitViewModelAsync());
            SaveLocationCommand = new Command(async () => await SaveLocationAsync());
            CloseCommand = new Command(async () => await GoBackAsync());
        }
        #endregion Constructor

        #region Commands
        public async Task GoBackAsync()
        {
            await NavigationService.GoBackAsync();
        }
        /// <summary>
        /// Reads the first pin; nothing is saved when LocationPins is null or empty. It is empty when no position was
        /// found. The local card is updated only when the server call reports success. The page
        /// closes either way.
        /// </summary>
        public async Task SaveLocationAsync()
        {
            // Short-circuiting keeps the server call from running when there is no pin.
            if (LocationPins != null && LocationPins.Length > 0
                && await CardController.SetCardGPSCoordinatesAsync(_card.card_id, LocationPins[0].Position.Latitude, LocationPins[0].Position.Longitude))
            {
                // Doubles from the pin are converted to the card's decimal fields, so the
                // passed-in card object holds the saved coordinates afterwards.
                _card.gps_location_latitude = Convert.ToDecimal(LocationPins[0].Position.Latitude);
                _card.gps_location_longitude = Convert.ToDecimal(LocationPins[0].Position.Longitude);
                await AlertService.DisplayAlert(Translations.SetGPSLocation, Translations.GPSLocationSuccessfullySet, Translations.Ok);
            }

            await NavigationService.GoBackAsync();
        }

        #endregion Commands

        #region Methods
        public async Task InitViewModelAsync()
        {
            Plugin.Geolocator.Abstractions.Position position;
            // Both coordinates must be stored; a card with only one of them falls back to the
            // device location.
            if (_card.gps_location_latitude.HasValue && _card.gps_location_longitude.HasValue)
            {
                // Example: stored decimals 52.1 and 5.3 become doubles 52.1 and 5.3 for the pin
                // position.
                position = new Plugin.Geolocator.Abstractions.Position(Convert.ToDouble(_card.gps_location_latitude.Value), Convert.ToDouble(_card.gps_location_longitude.Value));
                // ShowCurrentLocation is set only on this stored-coordinates path and is never
                // reset here.
                ShowCurrentLocation = true;
            }
            else
            {
                // A null result from this lookup leads to an empty pin array below.
                position = await Location.GetCurrentLocationAsync();
            }

            if (position != null)
            {
                var pinPosition = new Position(latitude: position.Latitude, longitude: position.Longitude);
                LocationPins = new[]{
                    new Pin()
                    {
                        Type = PinType.Place,
                        Position = pinPosition,
                        Label = _card.display_name,
                    }
                };
            }
            else
            {
                // An empty array rather than null, so SaveLocationAsync skips saving.
                LocationPins = new Pin[] { };
            }
        }
        #endregion Methods

        #region Interfaces
        /// <summary>
        /// Texts supplied by the caller; SaveLocationAsync uses SetGPSLocation,
        /// GPSLocationSuccessfullySet and Ok for its success alert.
        /// </summary>
        public interface ISetGPSLocationTranslations
        {
            string SetGPSLocation { get; }
            string GPSLocationSuccessfullySet { get; }
            string Ok { get; }
            string ConfirmLocation { get; }
            string SetGPSLocation_Explanation { get; }
        }
        #endregion Interfaces
    }
}
