/*
 * Arms the device's NFC service to write a card reference onto a tag and reports the outcome. On
 * appearing, InitViewModelAsync checks the NFC status through ScanMethods and, if writing is
 * possible, hands the service a two-record message and a result callback. The callback shows an
 * alert on the main thread and then either navigates back after success or calls
 * InitViewModelAsync again to wait for another tag.
 */
using Evrovo.Xamarin.Shared.DTO.NFC;
using Evrovo.Xamarin.Shared.DTO.Response.Cards;
using Evrovo.Xamarin.Shared.Dependencies;
using Evrovo.Xamarin.Shared.Dependencies.Interfaces;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Evrovo.Xamarin.Shared.ViewModels.Cards
{
    public class WriteNfcTagViewModel : ViewModelBase
    {
        #region Private Properties
        Card _card;
        IWriteNfcTagTranslations _translations;
        #endregion Private Properties

        #region Public Properties
        public Command AppearingCommand { get; }
        public Command CloseCommand { get; }

        public IWriteNfcTagTranslations Translations
        {
            get => _translations;
            set
            {
                _translations = value;
                NotifyPropertyChanged();
            }
        }
        #endregion Public Properties

        #region Constructor
        public WriteNfcTagViewModel(Card card, IWriteNfcTagTranslations translations)
        {
            _card = card;
            _translations = translations;
            AppearingCommand = new Command(async () => await InitViewModelAsync());
            CloseCommand = new Command(async () => await GoBackAsync());
        }
        #endregion Constructor

        #region Commands
        public async Task GoBackAsync()
        {
            await NavigationService.GoBackAsync();
        }
        #endregion Commands

        #region Methods
        public async Task InitViewModelAsync()
        {
            // The INfc implementation is resolved on each call, so each re-run gets it from
            // DependencyFactory again.
            var nfcService = DependencyFactory.GetDependency<INfc>();
            // The status is a flags value; only the Enabled and WriteUnsupported flags are tested
            // here.
            var status = await ScanMethods.GetNfcStatusAsync(nfcService, Translations, true);

            // When NFC is off or cannot write, nothing is armed and the page stays open until it
            // is closed.
            if (status.HasFlag(NfcStatus.Enabled) && !status.HasFlag(NfcStatus.WriteUnsupported))
            {
                // The message holds two records: the card id as JSON under a media type, then an
                // Android application record naming the app package.
                var nfcMessage = new NfcMessage()
                {
                    Records = new[]{
                        new NfcMessage.NfcRecord()
                        {
                            Format = NfcMessage.NfcRecord.NfcRecordFormat.Media,
                            Type = "application/nl.evrovo.ralrinia",
                            Message = JSON.Serialize(new NFCMessage()
                            {
                                cardID = _card.card_id
                            })
                        },
                        new NfcMessage.NfcRecord()
                        {
                            Format = NfcMessage.NfcRecord.NfcRecordFormat.External,
                            Type = "android.com:pkg",
                            Message = "nl.evrovo.ralrinia"
                        }
                    }
                };
                // The callback's work is run through General.InvokeOnMainThreadAsync so the alerts
                // and navigation happen on the main thread.
                nfcService.EnableTagWriting(nfcMessage, async (result) =>
                {
                    await General.InvokeOnMainThreadAsync(async () =>
                    {
                        string message;
                        // Each known failure gets its own message, and any other result falls to
                        // the generic NfcWritingFailed text.
                        switch (result)
                        {
                            case TagWriteResult.Success:
                                message = Translations.NfcSuccessfullyWritten;
                                break;
                            case TagWriteResult.TagNotWritable:
                                message = Translations.NfcWritingFailed_NotWritable;
                                break;
                            case TagWriteResult.NotEnoughSpaceOnTag:
                                message = Translations.NfcWritingFailed_NotEnoughSpaceOnTag;
                                break;
                            default:
                                message = Translations.NfcWritingFailed;
                                break;
                        }
                        await AlertService.DisplayAlert("", message, Translations.Ok);

                        if (result == TagWriteResult.Success)
                        {
                            await NavigationService.GoBackAsync();
                        }
                        else
                        {
                            // Any failure re-runs the status check and re-arms writing, so the
                            // user can retry with the same or another tag without reopening the
                            // page.
                            await InitViewModelAsync();
                        }
                    });
                });
            }
        }
        #endregion Methods

        #region Interfaces
        /// <summary>
        /// Extends the scan texts so this object can be passed to ScanMethods.GetNfcStatusAsync.
        /// </summary>
        public interface IWriteNfcTagTranslations : IScanMethodsTranslations
        {
            string WriteNfcTag { get; }
            string NfcSuccessfullyWritten { get; }
            string NfcWritingFailed { get; }
            string NfcWritingFailed_NotWritable { get; }
            string NfcWritingFailed_NotEnoughSpaceOnTag { get; }
            string WriteNfcTag_Explanation { get; }
            string Ok { get; }
        }
        #endregion Interfaces
    }
}
