/*
 * Works out which scan methods (QR code, GPS, Bluetooth beacon, NFC) can be used right now. It
 * starts from what a card file, or the general lookup, has enabled, then keeps each one only if
 * the device and its permissions allow it. GetScanMethodsAsync reads the enabled flags and clears
 * those whose camera or location permission is not granted or whose hardware status is off or
 * unsupported. The status helpers may show an alert offering to open the matching device settings.
 * Two static flags stop the location and NFC alerts from stacking while one is still waiting for
 * an answer. Also opens the card search page modally.
 */
using static Evrovo.Xamarin.Shared.Controllers.Cards.Instances;
using Evrovo.Xamarin.Shared.DTO.Response.Cards;
using static Evrovo.Xamarin.Shared.Controls.Cases.FormElement;
using Evrovo.Xamarin.Shared.Dependencies;
using Evrovo.Xamarin.Shared.Dependencies.Interfaces;
using Evrovo.Xamarin.Shared.Views.Cards;
using Plugin.Permissions.Abstractions;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;
using Plugin.Media.Abstractions;
using Evrovo.Xamarin.Shared.Controls;
using System;
using static Evrovo.Xamarin.Shared.General;
using Evrovo.Xamarin.Shared.Controls.Cases;
using Evrovo.Xamarin.Shared.DTO.Request.Cards;
using ZXing.Mobile;

namespace Evrovo.Xamarin.Shared
{
	public class ScanMethods
	{
		#region Instance Variables

		/// <summary>
		/// Shared across all calls: each is set before its alert is awaited and cleared afterwards.
		/// A call that arrives meanwhile skips the alert but still returns its status.
		/// </summary>
		static bool _showingNfcOffAlert, _askingLocationPermission;

		#endregion

		#region Public Methods

		/// <summary>
		/// Returns null when cardFileID is non-zero and no card file is passed in or loaded;
		/// otherwise returns the enabled flags narrowed to what is usable.
		/// </summary>
		public static async Task<LocationAndScanFieldInfo> GetScanMethodsAsync(int cardFileID, CardFile cardFile, IScanMethodsTranslations translations, bool requestPermissions = true)
		{
			CardFile cardFileAux = cardFile;
			LocationAndScanFieldInfo scanfieldInfo = null;

			// An ID of 0 uses the general lookup and ignores any cardFile argument.
			if (cardFileID == 0) scanfieldInfo = await CardFileController.GetLocationAndScanFieldInfoAsync(false);
			else
			{
				if (cardFile == null) cardFileAux = await CardFileController.GetCardFileAsync(cardFileID, false);
				else cardFileAux = cardFile;

				if (cardFileAux != null)
				{
					scanfieldInfo = new LocationAndScanFieldInfo
					{
						bluetooth_low_energy_beacon_codes_in_use = cardFileAux.bluetooth_low_energy_beacon_code_enabled,
						gps_locations_in_use = cardFileAux.gps_location_enabled,
						nfc_codes_in_use = cardFileAux.nfc_code_enabled,
						qr_codes_in_use = cardFileAux.qr_code_enabled
					};
				}
			}

			if (scanfieldInfo != null)
			{
				// A snapshot is needed because scanfieldInfo is overwritten flag by flag below,
				// while the decisions must rest on the enabled values.
				LocationAndScanFieldInfo OriginalScanFieldInfo = new LocationAndScanFieldInfo
				{
					bluetooth_low_energy_beacon_codes_in_use = scanfieldInfo.bluetooth_low_energy_beacon_codes_in_use,
					gps_locations_in_use = scanfieldInfo.gps_locations_in_use,
					nfc_codes_in_use = scanfieldInfo.nfc_codes_in_use,
					qr_codes_in_use = scanfieldInfo.qr_codes_in_use
				};

				if (OriginalScanFieldInfo.qr_codes_in_use)
				{
					if (await Security.CheckPermissions(Permission.Camera, requestPermissions) == PermissionStatus.Granted) scanfieldInfo.qr_codes_in_use = true;
					else scanfieldInfo.qr_codes_in_use = false;
				}
				else scanfieldInfo.qr_codes_in_use = false;

				if (OriginalScanFieldInfo.gps_locations_in_use || OriginalScanFieldInfo.bluetooth_low_energy_beacon_codes_in_use)
				{
					// One location permission covers both GPS and beacons. Without it, both are
					// cleared together.
					if (await Security.CheckPermissions(Permission.LocationWhenInUse, requestPermissions) == PermissionStatus.Granted)
					{
						scanfieldInfo.gps_locations_in_use = true;

						// Thanks to &&, Bluetooth status and its alert are checked only when
						// beacons were enabled. For example, GPS on and beacons off gives no
						// Bluetooth prompt.
						scanfieldInfo.bluetooth_low_energy_beacon_codes_in_use = OriginalScanFieldInfo.bluetooth_low_energy_beacon_codes_in_use && await GetBluetoothStatusAsync(DependencyFactory.GetDependency<IBluetoothBeacon>(), translations);

						scanfieldInfo.gps_locations_in_use = OriginalScanFieldInfo.gps_locations_in_use && await GetLocationStatusAsync(DependencyFactory.GetDependency<IGps>(), translations);
					}
					else
					{
						scanfieldInfo.gps_locations_in_use = false;
						scanfieldInfo.bluetooth_low_energy_beacon_codes_in_use = false;
					}
				}
				else scanfieldInfo.gps_locations_in_use = false;

				if (OriginalScanFieldInfo.nfc_codes_in_use)
				{
					// Only Unsupported clears NFC; Disabled keeps it after the prompt. The default
					// requestPermissions is used here, so the NFC alert can show even if this
					// method got false.
					if (await GetNfcStatusAsync(DependencyFactory.GetDependency<INfc>(), translations) == NfcStatus.Unsupported)
					{
						scanfieldInfo.nfc_codes_in_use = false;
					}
				}
			}

			return scanfieldInfo;
		}
        /// <summary>
        /// Packs the arguments into a dictionary under fixed string keys and passes it, with the
        /// page type and callback, to NavigationService.PushModalAsync.
        /// </summary>
        public static async Task NavigateToSearchCardInCardFileAsync(CardFile cardFile, bool multiSelect, IFormElementTranslations translations, CardScannerViewModel.CardsSelectedDelegate cardsSelected, int[] excludedCardIDs, bool CanGoToCardInfo, Action callback)
        {
			Dictionary<string, object> data = new Dictionary<string, object>();
			data.Add("CardFile", cardFile);
			data.Add("MultiSelect", multiSelect);
			data.Add("Translations", translations);
			data.Add("CardsSelected", cardsSelected);
			data.Add("ExcludeCardIDs", excludedCardIDs);
			data.Add("CanGoToCardInfo", CanGoToCardInfo);

			await NavigationService.PushModalAsync(typeof(SearchCardInCardFile), data, callback);
        }
        /// <summary>
        /// Always asks for the permission if it is not already granted.
        /// </summary>
        public static async Task<PermissionStatus> GetPermissionStatusAsync(Permission permission)
        {
            return await Security.CheckPermissions(permission, true);
        }
        public static async Task<bool> GetBluetoothStatusAsync(IBluetoothBeacon bluetoothDependency, IScanMethodsTranslations translations)
        {
            BtStatus btStatus = await bluetoothDependency.GetBtStatusAsync();
            bool status;

            // Disabled gives false even if the user then opens the settings. The alert only
            // appears on platforms that report support for that popup.
            if (btStatus == BtStatus.Disabled)
            {
                status = false;
                if (bluetoothDependency.SupportsEnableBluetoothPopup())
                {
                    if (await AlertService.DisplayAlert(translations.BluetoothDisabledTitle, translations.BluetoothDisabledDescription, translations.Settings, translations.Cancel)) bluetoothDependency.OpenBluetoothSettings();
                }
            }
            else if (btStatus == BtStatus.Unsupported) status = false;
            else status = true;

            return status;
        }
        public static async Task<bool> GetLocationStatusAsync(IGps gpsDependency, IScanMethodsTranslations translations)
        {
            GpsStatus gpsStatus = await gpsDependency.GetGpsStatus();
            bool status;

			if (gpsStatus == GpsStatus.Disabled)
			{
				status = false;

				// Keeps a second concurrent call from showing a duplicate location alert.
				if (!_askingLocationPermission)
				{
					_askingLocationPermission = true;

					if (await AlertService.DisplayAlert(translations.LocationDisabledTitle, translations.LocationDisabledDescription, translations.Settings, translations.Cancel)) gpsDependency.OpenGpsSettings();

					_askingLocationPermission = false;
				}
			}
            else if (gpsStatus == GpsStatus.Unsupported || gpsStatus == GpsStatus.Undetermined) status = false;
            else status = true;

            return status;
        }
        public static async Task<NfcStatus> GetNfcStatusAsync(INfc nfc, IScanMethodsTranslations translations, bool requestPermissions = true)
        {
            // The status is read once, without awaiting, and returned unchanged even if the user
            // chooses to open the NFC settings.
            NfcStatus nfcStatus = nfc.GetNFCStatus();

            if (nfcStatus == NfcStatus.Disabled && !_showingNfcOffAlert && requestPermissions)
            {
                _showingNfcOffAlert = true;

                if (await AlertService.DisplayAlert(translations.NFCDisabledWarningTitle, translations.NFCDisabledWarning, translations.Yes, translations.No))
                {
                    nfc.OpenNFCSettings();
                }

                _showingNfcOffAlert = false;
            }
            return nfcStatus;
        }
        #endregion
    }
}
