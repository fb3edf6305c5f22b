/*
 * Connects the shared NFC calls to an abstract activity base, NFCActivity. The INfc methods act on
 * the current activity only when it derives from that base, and they use its properties as shared
 * state. On resume the activity turns on foreground dispatch so that tag intents come back to it,
 * and OnNewIntent stores each one. OnResume then either reads the first NDEF record and passes its
 * text to TagReadCallback, or writes a queued message to the tag and reports the result. When a
 * read callback is set, it takes precedence over a pending write.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Android.App;
using Android.Content;
using Android.Nfc;
using Android.Nfc.Tech;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Evrovo.Xamarin.Shared.Dependencies.Interfaces;
using Plugin.CurrentActivity;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;


[assembly: Dependency(typeof(Evrovo.Xamarin.Shared.Droid.Dependencies.Nfc))]

namespace Evrovo.Xamarin.Shared.Droid.Dependencies
{
    public class Nfc : INfc
    {

        public abstract class NFCActivity : FormsAppCompatActivity
        {
            /// <summary>
            /// Set in OnCreate; Vibrate checks for null and for a missing vibrator before using it.
            /// </summary>
            private Android.OS.Vibrator _vibrateService = null;

            /// <summary>
            /// Null when the device has no NFC adapter, which GetNFCStatus reports as Unsupported.
            /// </summary>
            public NfcAdapter NfcAdapter { get; private set; }
            public string NfcData { get; set; }
            public Func<bool, string, System.Threading.Tasks.Task> TagReadCallback { get; set; }
            /// <summary>
            /// When true, the read callback is cleared after the first successful read, so it fires
            /// only once.
            /// </summary>
            public bool ClearTagReadCallback { get; set; }

            public NfcMessage NfcMessageToWrite { get; set; }
            public Action<TagWriteResult> NfcWriteCallback { get; set; }

            private void EnableTagReading()
            {
                if (NfcAdapter != null)
                {
                    // With foreground dispatch and SingleTop, tag intents go to this running
                    // activity through OnNewIntent and no new instance is started. The null
                    // filters and tech lists send every tag here while the activity is in the
                    // foreground.
                    var intent = new Intent(this, GetType()).AddFlags(ActivityFlags.SingleTop);
                    var pendingIntent = PendingIntent.GetActivity(this, 0, intent, 0);

                    NfcAdapter.EnableForegroundDispatch(this, pendingIntent, null, null);
                }
            }

            protected override void OnCreate(Bundle savedInstanceState)
            {
                base.OnCreate(savedInstanceState);

                _vibrateService = (Android.OS.Vibrator)GetSystemService(Context.VibratorService);
                NfcAdapter = NfcAdapter.GetDefaultAdapter(this);
            }

            protected override void OnResume()
            {
                base.OnResume();

                EnableTagReading();

                // Intent is either the launch intent or the last one stored by OnNewIntent; only
                // NDEF and tag discovery actions are handled.
                if (Intent.Action == NfcAdapter.ActionNdefDiscovered || Intent.Action == NfcAdapter.ActionTagDiscovered)
                {
                    if (TagReadCallback != null)
                    {
                        // Changing the action means a later resume with the same intent does not
                        // read this tag a second time.
                        Intent.SetAction(Intent.ActionView);

                        var ndefMessages = Intent.GetParcelableArrayExtra(NfcAdapter.ExtraNdefMessages);

                        if (ndefMessages != null)
                        {
                            // Only the first record of the first message is used, and its whole
                            // payload is decoded as UTF-8 as it is.
                            var ndefRecord = ((NdefMessage)ndefMessages[0]).GetRecords()[0];

                            if (ndefRecord != null && (ndefRecord.Tnf == NdefRecord.TnfWellKnown || ndefRecord.Tnf == NdefRecord.TnfMimeMedia))
                            {
                                string nfcText = Encoding.UTF8.GetString(ndefRecord.GetPayload());

                                Vibrate();

                                // The Task the callback returns is not awaited, so OnResume goes
                                // on without waiting for the callback to finish.
                                TagReadCallback?.Invoke(true, nfcText);

                                if (ClearTagReadCallback)
                                    TagReadCallback = null;

                                return;
                            }
                        }

                        // Reached when there is no NDEF data or the first record is neither well-known nor MIME
                        // type; the callback is kept in either case.
                        TagReadCallback?.Invoke(false, null);
                    }
                    else if (NfcMessageToWrite != null)
                    {
                        List<NdefRecord> records = new List<NdefRecord>();

                        foreach (var item in NfcMessageToWrite.Records)
                        {
                            // Each record gets its type and body as ASCII bytes and an empty id,
                            // with Format cast to the TNF value. Characters outside ASCII turn
                            // into '?'.
                            records.Add(new NdefRecord((short)item.Format, Encoding.ASCII.GetBytes(item.Type), new byte[] { }, Encoding.ASCII.GetBytes(item.Message)));
                        }

                        NdefMessage ndefMessage = new NdefMessage(records.ToArray());

                        // The tag written to is the one carried by this same discovery intent.
                        Tag tag = (Tag)Intent.GetParcelableExtra(NfcAdapter.ExtraTag);
                        TagWriteResult result = WriteTag(ndefMessage, tag);

                        if (result == TagWriteResult.Success)
                        {
                            Vibrate();
                        }

                        // Called with the result whether the write succeeded or not. The queued
                        // message is then cleared, so each EnableTagWriting call leads to one
                        // write attempt.
                        NfcWriteCallback.Invoke(result);

                        NfcMessageToWrite = null;
                    }
                }
            }

            /// <summary>
            /// First tries a tag that is already NDEF-formatted, which must be writable and have a
            /// MaxSize of at least the message's byte length. Otherwise a formattable tag is
            /// formatted with the message as its content. Any exception, or a tag that is neither
            /// kind, gives Failed.
            /// </summary>
            private TagWriteResult WriteTag(NdefMessage message, Tag tag)
            {
                try
                {
                    Ndef ndef = Ndef.Get(tag);

                    if (ndef != null)
                    {
                        ndef.Connect();

                        if (!ndef.IsWritable)
                        {
                            return TagWriteResult.TagNotWritable;
                        }

                        // Example: a 150-byte message on a tag whose MaxSize is 137 returns
                        // NotEnoughSpaceOnTag, and nothing is written.
                        if (ndef.MaxSize < message.ToByteArray().Length)
                        {
                            return TagWriteResult.NotEnoughSpaceOnTag;
                        }

                        ndef.WriteNdefMessage(message);
                        ndef.Close();

                        return TagWriteResult.Success;
                    }

                    NdefFormatable format = NdefFormatable.Get(tag);

                    if (format != null)
                    {
                        format.Connect();
                        format.Format(message);
                        format.Close();

                        return TagWriteResult.Success;
                    }
                }
                catch
                {
                }

                return TagWriteResult.Failed;
            }

            private void Vibrate()
            {
                if (_vibrateService != null && _vibrateService.HasVibrator)
                {
                    // VibrationEffect is used from API 26 and the millisecond overload before
                    // that; both vibrate for 200 ms.
                    if(Build.VERSION.SdkInt >= BuildVersionCodes.O)
                    {
                        _vibrateService.Vibrate(Android.OS.VibrationEffect.CreateOneShot(200, Android.OS.VibrationEffect.DefaultAmplitude));
                    }
                    else
                    {
                        _vibrateService.Vibrate(200);
                    }                    
                }
            }

            protected override void OnDestroy()
            {
                base.OnDestroy();

                NfcAdapter?.Dispose();
            }

            protected override void OnPause()
            {
                base.OnPause();

                try
                {
                    // Foreground dispatch is turned off whenever the activity leaves the
                    // foreground, pairing with EnableTagReading in OnResume. An adapter that is
                    // already disposed is ignored.
                    NfcAdapter?.DisableForegroundDispatch(this);
                }
                catch(ObjectDisposedException)
                { }
            }

            protected override void OnNewIntent(Intent intent)
            {
                base.OnNewIntent(intent);
                // Replacing Intent lets the OnResume that follows see the new tag intent.
                Intent = intent;
            }

        }



        /// <summary>
        /// Null whenever the current activity does not derive from NFCActivity.
        /// </summary>
        private Nfc.NFCActivity Activity
        {
            get
            {
                return CrossCurrentActivity.Current.Activity as Nfc.NFCActivity;
            }
        }

        /// <summary>
        /// The object that last set the beam data. ClearBeamData compares against it by reference,
        /// so only that object can clear the data.
        /// </summary>
        private object _dataOwner;

        public NfcStatus GetNFCStatus()
        {
            if (Activity?.NfcAdapter == null)
            {
                return NfcStatus.Unsupported;
            }

            if (!Activity.NfcAdapter.IsEnabled)
            {
                return NfcStatus.Disabled;
            }

            // Example: an adapter that is on with Beam off returns Enabled combined with
            // BeamDisabled, so callers should test the flags rather than compare with Enabled.
            if (!Activity.NfcAdapter.IsNdefPushEnabled)
            {
                return NfcStatus.Enabled | NfcStatus.BeamDisabled;
            }

            return NfcStatus.Enabled;
        }

        public void OpenNFCSettings()
        {
            var intent = new Intent(Android.Provider.Settings.ActionNfcSettings);

            Activity.StartActivity(intent);
        }

        public void StartBeam(string data)
        {
            if (Activity != null)
            {
                Activity.NfcData = data;
                Activity.NfcAdapter.InvokeBeam(Activity);                
            }
        }

        public void SetBeamData(object owner, string data)
        {
            if (Activity != null)
            {
                Activity.NfcData = data;
                _dataOwner = owner;
            }
        }

        public void ClearBeamData(object owner)
        {
            if (Activity != null && _dataOwner == owner)
            {
                Activity.NfcData = null;
            }
        }

        public void SetTagReadCallback(Func<bool, string, System.Threading.Tasks.Task> callback, bool once)
        {
            // A new callback replaces any earlier one. While a read callback is set, OnResume
            // reads tags instead of writing a queued message.
            Activity.TagReadCallback = callback;
            Activity.ClearTagReadCallback = once;
        }

        public void EnableTagWriting(NfcMessage message, Action<TagWriteResult> callback)
        {
            // The message waits on the activity until the next tag discovery intent is handled in
            // OnResume, and only while no read callback is set.
            Activity.NfcMessageToWrite = message;
            Activity.NfcWriteCallback = callback;
        }

    }
}
