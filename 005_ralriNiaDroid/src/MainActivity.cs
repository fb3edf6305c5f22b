/*
 * Android entry activity that sets up the app's Xamarin.Forms libraries, loads the shared App, and
 * links NFC tag reads and beacon ranging to shared controllers. Beacon ranging starts from one
 * place, StartBeaconScan, reached when the beacon service connects, when a caller passes a result
 * callback, or when the shared iBeacon UUID setting is synced. Ranging starts only once all three
 * are present, so they may come in any order. Tag reads wait for login and a reachable server
 * before looking up the card and opening its info page.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;

using Android.Util;

using Android.OS;
using Android.Runtime;

using InTheHand.Forms;

using EstimoteSdk.Observation.Region.Beacon;

using Evrovo.Xamarin.Shared.Dependencies.Interfaces;

using Xamarin.Forms.Platform.Android;

using Plugin.CurrentActivity;

using InTheHand.Forms.Platform.Android;

using LabelHtml.Forms.Plugin.Droid;

using Xamarin.Estimote.Android;
using Xamarin.Forms.Maps;

using Xamarin.Essentials;

using Plugin.Permissions;

using ZXing.Net.Mobile.Android;

using ZXing.Net.Mobile.Forms.Android;

using Ndef = Android.Nfc.Tech.Ndef;

using Android.Views;

using CarouselView.FormsPlugin.Android;

namespace ralriNia.Droid
{
    [Activity(Label = "raldeLio Assist"
		, Icon = "@drawable/icon"
		, MainLauncher = true
		, Theme = "@style/splashscreen"
		, LaunchMode = LaunchMode.SingleTask
		, ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize)]
	[IntentFilter(new[] { "android.nfc.action.NDEF_DISCOVERED" }, Categories = new[] { "android.intent.category.DEFAULT" }, DataMimeType = "application/nl.evrovo.ralrinia")]
	public class MainActivity : Evrovo.Xamarin.Shared.Droid.Dependencies.Nfc.NFCActivity, EstimoteSdk.Service.BeaconManager.IServiceReadyCallback, Evrovo.Xamarin.Shared.Droid.Dependencies.IBluetoothActivity
    {
		// Created in OnCreate and connected there; disconnected in OnDestroy.
		EstimoteSdk.Service.BeaconManager _beaconManager;
		// Set by OnServiceReady; StartRanging is not called before it is true.
		bool _beaconserviceReady = false;
		Func<FoundBeacon[], Task> _beaconFoundCallback;

		// The region being ranged, or null when idle; StopScanning and StartBeaconScan both rely
		// on null meaning "not ranging".
		BeaconRegion _rangingRegion;

		protected override void OnCreate(Bundle bundle)
        {
			TabLayoutResource = Resource.Layout.Tabbar;
			ToolbarResource = Resource.Layout.Toolbar;
			
			// Replaces the splash theme from the Activity attribute before base.OnCreate builds
			// the window.
			SetTheme(Resource.Style.MainTheme);
			base.OnCreate(bundle);

			Xamarin.FormsMaps.Init(this, bundle);
			CarouselViewRenderer.Init();
			ZXing.Net.Mobile.Forms.Android.Platform.Init();
			HtmlLabelRenderer.Initialize();
			Xamarin.Forms.Forms.Init(this, bundle);
			InTheHandForms.Init();

            MR.Gestures.Android.Settings.LicenseKey = "YOUR-MR-GESTURES-LICENSE-KEY";

            Xamarin.Forms.Forms.SetTitleBarVisibility(this, Xamarin.Forms.AndroidTitleBarVisibility.Never);

			_beaconManager = new EstimoteSdk.Service.BeaconManager(this);
			_beaconManager.BeaconRanging += async (sender, e) =>
			{
				// Maps each beacon to its Major as identifier and its negated measured power as
				// Distance, e.g. MeasuredPower -59 gives Distance 59.
				await _beaconFoundCallback.Invoke(e.Beacons.Select(stone => new FoundBeacon { Distance = stone.MeasuredPower * -1, Identifier = stone.Major.ToString() }).ToArray());
			};
			// Connecting is asynchronous; readiness arrives later through OnServiceReady.
			_beaconManager.Connect(this);

			Evrovo.Xamarin.Shared.Controllers.Instances.AppSettingController.iBeaconUUIDSynced += AppSettingController_iBeaconUUIDSynced;

			CrossCurrentActivity.Current.Init(this, bundle);

			LoadApplication(new App());

			// The callback receives whether the tag was valid and the raw NDEF payload as JSON.
			TagReadCallback = async (bool valid, string input) =>
			{
				// Waits in 750 ms steps while a login is still needed or the server cannot be
				// reached (yet: at a start the connectivity check runs meanwhile), so the card
				// lookup runs only after login and once the server is reachable.
				while (Evrovo.Xamarin.Shared.Security.NeedsToLogin || !Evrovo.Xamarin.Shared.General.raldeLioReachable)
				{
					await Task.Delay(750);
				}

				if (valid)
				{
					var nfcMessage = Evrovo.Xamarin.Shared.JSON.Deserialize<DTO.NFC.NFCMessage>(input);

					var result = await Evrovo.Xamarin.Shared.Controllers.Cards.Instances.CardController.GetCardAsync(nfcMessage.cardID, true, false, false);

					// Navigation happens only for cards the controller reports as found; an
					// invalid tag or an unknown card does nothing.
					if (result != null && result.CardFound)
					{
						var parameters = new Dictionary<string, object>()
						{
							{ "CardID", nfcMessage.cardID },
							{ "Translations", new Translations.AllTranslations() }
						};

						await Evrovo.Xamarin.Shared.General.NavigationService.PushAsync(typeof(Evrovo.Xamarin.Shared.Views.Cards.CardInfo), parameters);
					}
				}
			};
			ClearTagReadCallback = true;

			Xamarin.Essentials.Platform.Init(this, bundle);
		}

		public override void ApplyOverrideConfiguration(Configuration overrideConfiguration)
		{
			// On API levels 21 to 25, the night bits of the UI mode are cleared, so these versions
			// always use the non-night configuration.
			if ((int)Build.VERSION.SdkInt >= 21 && ((int)Build.VERSION.SdkInt <= 25))
			{
				overrideConfiguration.UiMode = (overrideConfiguration.UiMode & ~UiMode.NightMask);
			}
			base.ApplyOverrideConfiguration(overrideConfiguration);
		}

		void AppSettingController_iBeaconUUIDSynced(object sender, EventArgs e)
		{
			StartBeaconScan();
		}

		public override async void OnBackPressed()
		{
			await Evrovo.Xamarin.Shared.General.GoBackAsync();
		}

		public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] global::Android.Content.PM.Permission[] grantResults)
		{
			base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
			PermissionsHandler.OnRequestPermissionsResult(requestCode, permissions, grantResults);
			Plugin.Permissions.PermissionsImplementation.Current.OnRequestPermissionsResult(requestCode, permissions, grantResults);
		}

		// Called by the beacon service after Connect; it may come before or after StartScanning.
		public void OnServiceReady()
		{
			_beaconserviceReady = true;
			StartBeaconScan();
		}

		// Replaces any earlier callback; the running region, if any, keeps going and reports to
		// the new one.
		public void StartScanning(Func<FoundBeacon[], Task> callback)
		{
			_beaconFoundCallback = callback;
			StartBeaconScan();
		}

		void StartBeaconScan()
		{
			var uuid = Evrovo.Xamarin.Shared.Settings.iBeaconUUID;

			// A running region whose UUID differs, case-insensitively, from the current setting is
			// stopped so it can be recreated. A blank setting leaves the current region running.
			if (_rangingRegion != null && !string.IsNullOrWhiteSpace(uuid) && string.Compare(_rangingRegion.ProximityUUID.ToString(), uuid, true) != 0)
			{
				StopScanning();
				_rangingRegion = null;
			}

			if (_beaconFoundCallback != null && _beaconserviceReady && !string.IsNullOrWhiteSpace(uuid) && _rangingRegion == null)
			{
				try
				{
					// An invalid UUID string makes the constructor throw; the error is swallowed,
					// so no ranging starts.
					_rangingRegion = new BeaconRegion("myRegion", uuid);
				}
				catch
				{ }

				// Check for null as in some situations this can have a value of null.
				if (_rangingRegion != null)
				{
					_beaconManager.StartRanging(_rangingRegion);
				}
			}
		}

		// Safe to call repeatedly; it does nothing when no region is active.
		public void StopScanning()
		{
			if (_rangingRegion != null)
			{
				_beaconManager.StopRanging(_rangingRegion);
				_rangingRegion = null;
			}
		}

		// Ranging stops whenever the activity is paused or stopped; a later StartScanning,
		// OnServiceReady or UUID sync starts it again.
		protected override void OnStop()
		{
			base.OnStop();
			StopScanning();
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();
			// Unsubscribing prevents the static controller from keeping this destroyed activity
			// alive and calling into it.
			Evrovo.Xamarin.Shared.Controllers.Instances.AppSettingController.iBeaconUUIDSynced -= AppSettingController_iBeaconUUIDSynced;
			_beaconManager.Disconnect();
		}

		protected override void OnPause()
		{
			base.OnPause();
			StopScanning();
		}
	}
}
