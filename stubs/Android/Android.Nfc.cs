// Stand-in for the Android platform: Android.Nfc and Android.Nfc.Tech (the NFC adapter, NDEF messages and records,
// tags). A tag the phone holds to the device is delivered to the app as Android delivers it (NfcAdapter.DispatchTag).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;

namespace Android.Nfc
{
    /// <summary>One NDEF record: TNF, type, id and payload.</summary>
    public sealed class NdefRecord : Java.Lang.Object, IParcelable
    {
        public const short TnfEmpty = 0;
        public const short TnfWellKnown = 1;
        public const short TnfMimeMedia = 2;
        public const short TnfAbsoluteUri = 3;
        public const short TnfExternalType = 4;
        public const short TnfUnknown = 5;
        public const short TnfUnchanged = 6;

        readonly byte[] _type;
        readonly byte[] _id;
        readonly byte[] _payload;

        public NdefRecord(short tnf, byte[] type, byte[] id, byte[] payload)
        {
            if (tnf < 0 || tnf > 7)
                throw new Java.Lang.IllegalArgumentException("TNF out of range " + tnf);
            Tnf = tnf;
            _type = type ?? new byte[0];
            _id = id ?? new byte[0];
            _payload = payload ?? new byte[0];
        }

        /// <summary>A MIME record, such as the one the app writes ("application/nl.evrovo.ralrinia").</summary>
        public static NdefRecord CreateMime(string mimeType, byte[] mimeData)
        {
            return new NdefRecord(TnfMimeMedia, System.Text.Encoding.ASCII.GetBytes(mimeType.ToLowerInvariant()), new byte[0], mimeData);
        }

        public short Tnf { get; }

        public byte[] GetTypeInfo() => (byte[])_type.Clone();

        public byte[] GetId() => (byte[])_id.Clone();

        public byte[] GetPayload() => (byte[])_payload.Clone();

        /// <summary>Writes the record in NDEF form, with the message-begin and message-end flags given.</summary>
        internal void WriteTo(Stream stream, bool messageBegin, bool messageEnd)
        {
            bool shortRecord = _payload.Length < 256;
            bool idLength = _id.Length > 0;
            int header = (messageBegin ? 0x80 : 0) | (messageEnd ? 0x40 : 0) | (shortRecord ? 0x10 : 0) | (idLength ? 0x08 : 0) | Tnf;
            stream.WriteByte((byte)header);
            stream.WriteByte((byte)_type.Length);
            if (shortRecord)
            {
                stream.WriteByte((byte)_payload.Length);
            }
            else
            {
                stream.WriteByte((byte)(_payload.Length >> 24));
                stream.WriteByte((byte)(_payload.Length >> 16));
                stream.WriteByte((byte)(_payload.Length >> 8));
                stream.WriteByte((byte)_payload.Length);
            }
            if (idLength)
                stream.WriteByte((byte)_id.Length);
            stream.Write(_type, 0, _type.Length);
            stream.Write(_id, 0, _id.Length);
            stream.Write(_payload, 0, _payload.Length);
        }
    }

    /// <summary>An NDEF message: the records it was built from, and its bytes.</summary>
    public sealed class NdefMessage : Java.Lang.Object, IParcelable
    {
        readonly NdefRecord[] _records;

        public NdefMessage(NdefRecord[] records)
        {
            if (records == null || records.Length == 0)
                throw new Java.Lang.IllegalArgumentException("must have at least one record");
            _records = (NdefRecord[])records.Clone();
        }

        public NdefRecord[] GetRecords() => (NdefRecord[])_records.Clone();

        public byte[] ToByteArray()
        {
            using (var stream = new MemoryStream())
            {
                for (int i = 0; i < _records.Length; i++)
                    _records[i].WriteTo(stream, i == 0, i == _records.Length - 1);
                return stream.ToArray();
            }
        }
    }

    /// <summary>
    /// A tag the phone holds to the device: NDEF formatted (with its message, capacity and whether it is writable) or
    /// blank (NdefFormatable). Writing changes what it holds.
    /// </summary>
    public sealed class Tag : Java.Lang.Object, IParcelable
    {
        public Tag(byte[] id, NdefMessage ndefMessage, int maxSize = 888, bool writable = true, bool formatted = true)
        {
            Id = id ?? new byte[] { 4, 0, 0, 0, 0, 0, 1 };
            NdefMessage = ndefMessage;
            MaxSize = maxSize;
            IsWritable = writable;
            IsFormatted = formatted || ndefMessage != null;
        }

        public byte[] Id { get; }

        /// <summary>The message the tag holds, or null.</summary>
        public NdefMessage NdefMessage { get; internal set; }

        public int MaxSize { get; }

        public bool IsWritable { get; }

        public bool IsFormatted { get; internal set; }

        /// <summary>Tags that go out of reach can no longer be reached (connect and I/O throw).</summary>
        public bool InRange { get; set; } = true;
    }

    /// <summary>
    /// The device's NFC adapter; none when the phone has no NFC. An activity in the foreground can have every tag
    /// delivered to itself (foreground dispatch).
    /// </summary>
    public sealed class NfcAdapter : Java.Lang.Object
    {
        public const string ActionNdefDiscovered = "android.nfc.action.NDEF_DISCOVERED";
        public const string ActionTechDiscovered = "android.nfc.action.TECH_DISCOVERED";
        public const string ActionTagDiscovered = "android.nfc.action.TAG_DISCOVERED";
        public const string ExtraNdefMessages = "android.nfc.extra.NDEF_MESSAGES";
        public const string ExtraTag = "android.nfc.extra.TAG";
        public const string ExtraId = "android.nfc.extra.ID";

        static readonly NfcAdapter _instance = new NfcAdapter();
        static Activity _dispatchActivity;
        static PendingIntent _dispatchIntent;

        NfcAdapter() { }

        public static NfcAdapter GetDefaultAdapter(Context context) => DeviceHost.NfcPresent ? _instance : null;

        public bool IsEnabled => DeviceHost.NfcEnabled;

        public bool IsNdefPushEnabled => DeviceHost.NdefPushEnabled;

        /// <summary>How often the app asked to beam.</summary>
        public static int BeamCount { get; private set; }

        internal static void ClearDispatch()
        {
            _dispatchActivity = null;
            _dispatchIntent = null;
            BeamCount = 0;
        }

        public void EnableForegroundDispatch(Activity activity, PendingIntent intent, IntentFilter[] filters, string[][] techLists)
        {
            if (DeviceHost.ResumedActivity != activity)
                throw new Java.Lang.IllegalStateException("Foreground dispatch can only be enabled when your activity is resumed");
            _dispatchActivity = activity;
            _dispatchIntent = intent;
        }

        public void DisableForegroundDispatch(Activity activity)
        {
            if (_dispatchActivity == activity)
            {
                _dispatchActivity = null;
                _dispatchIntent = null;
            }
        }

        public bool InvokeBeam(Activity activity)
        {
            BeamCount++;
            return DeviceHost.NdefPushEnabled;
        }

        /// <summary>
        /// A tag comes within reach. As Android does: nothing when NFC is off; else the activity that enabled foreground
        /// dispatch gets its pending intent filled with the tag (OnNewIntent, paused around it); else the resumed
        /// activity gets it when one of its IntentFilter attributes matches the first record's MIME type. Returns whether
        /// an activity got it.
        /// </summary>
        public static bool DispatchTag(Tag tag)
        {
            if (!DeviceHost.NfcPresent || !DeviceHost.NfcEnabled)
                return false;

            var message = tag.NdefMessage;
            var first = message?.GetRecords()[0];
            string mime = first != null && first.Tnf == NdefRecord.TnfMimeMedia ? System.Text.Encoding.ASCII.GetString(first.GetTypeInfo()) : null;

            Activity target;
            Intent intent;
            if (_dispatchActivity != null)
            {
                target = _dispatchActivity;
                intent = _dispatchIntent.Intent.Clone();
                intent.Action = message != null ? ActionNdefDiscovered : ActionTagDiscovered;
            }
            else
            {
                target = DeviceHost.ResumedActivity;
                if (target == null || mime == null)
                    return false;
                bool matches = target.GetType().GetCustomAttributes(typeof(IntentFilterAttribute), true).Cast<IntentFilterAttribute>()
                    .Any(filter => filter.Actions.Contains(ActionNdefDiscovered) && string.Equals(filter.DataMimeType, mime, StringComparison.OrdinalIgnoreCase));
                if (!matches)
                    return false;
                intent = new Intent(ActionNdefDiscovered);
            }

            intent.PutExtra(ExtraTag, tag);
            if (message != null)
                intent.PutExtra(ExtraNdefMessages, new IParcelable[] { message });
            target.PerformNewIntent(intent);
            return true;
        }
    }

    public class FormatException : Java.Lang.Exception
    {
        public FormatException(string message) : base(message) { }
    }

    public class TagLostException : Java.IO.IOException
    {
        public TagLostException() : base("Tag was lost.") { }
    }
}

namespace Android.Nfc.Tech
{
    /// <summary>An NDEF-formatted tag: read and write its message.</summary>
    public sealed class Ndef : Java.Lang.Object
    {
        readonly Tag _tag;

        Ndef(Tag tag) { _tag = tag; }

        /// <summary>Null when the tag is not NDEF formatted.</summary>
        public static Ndef Get(Tag tag) => tag != null && tag.IsFormatted ? new Ndef(tag) : null;

        public bool IsConnected { get; private set; }

        public bool IsWritable => _tag.IsWritable;

        public int MaxSize => _tag.MaxSize;

        public NdefMessage CachedNdefMessage => _tag.NdefMessage;

        public void Connect()
        {
            if (!_tag.InRange)
                throw new TagLostException();
            IsConnected = true;
        }

        public void WriteNdefMessage(NdefMessage msg)
        {
            if (!IsConnected || !_tag.InRange)
                throw new TagLostException();
            if (!_tag.IsWritable)
                throw new Java.IO.IOException("Tag is read-only");
            if (msg.ToByteArray().Length > _tag.MaxSize)
                throw new Java.IO.IOException("Message too large for the tag");
            _tag.NdefMessage = msg;
        }

        public void Close()
        {
            IsConnected = false;
        }
    }

    /// <summary>A blank tag that can be formatted with a first message.</summary>
    public sealed class NdefFormatable : Java.Lang.Object
    {
        readonly Tag _tag;

        NdefFormatable(Tag tag) { _tag = tag; }

        /// <summary>Null when the tag is already formatted.</summary>
        public static NdefFormatable Get(Tag tag) => tag != null && !tag.IsFormatted ? new NdefFormatable(tag) : null;

        public void Connect()
        {
            if (!_tag.InRange)
                throw new TagLostException();
        }

        public void Format(NdefMessage firstMessage)
        {
            if (!_tag.InRange)
                throw new TagLostException();
            if (firstMessage != null && firstMessage.ToByteArray().Length > _tag.MaxSize)
                throw new Java.IO.IOException("Message too large for the tag");
            _tag.IsFormatted = true;
            _tag.NdefMessage = firstMessage;
        }

        public void Close()
        {
        }
    }
}
