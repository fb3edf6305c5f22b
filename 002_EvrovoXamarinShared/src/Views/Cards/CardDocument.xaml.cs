/*
 * A Xamarin.Forms page that shows a document in an embedded viewer with a top bar that slides out
 * of view as the user scrolls. Assigning the navigation parameters stores them and calls InitPage,
 * which builds the view model and gives the viewer its services and three callbacks.
 * OnWebViewScroll moves the bar and the container's top padding together, one unit of padding per
 * unit of bar movement, within a 60-unit range. OnWebViewScrollEnd then snaps a half-shown bar
 * fully open or fully closed, and HideTopbar closes it on request.
 */
using Evrovo.Xamarin.Shared.DTO.Response.Documents;
using Evrovo.Xamarin.Shared.Navigation;
using Evrovo.Xamarin.Shared.ViewModels.Cards;
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;


namespace Evrovo.Xamarin.Shared.Views.Cards
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CardDocument : ContentPage, INavigationParameters
    {
        Guid _documentID; 
        string _bookmarkID;
        int _paragraphID;
        int _cardID;
        ICardDocumentTranslations _translations;

        public Dictionary<string, object> NavigationParameters { 
            set
            {
                // DocumentID and Translations are read without a key check, so a dictionary
                // lacking either throws KeyNotFoundException; the other keys are optional and
                // otherwise keep their defaults, null or 0.
                _documentID = (Guid)value["DocumentID"];
                if (value.ContainsKey("BookmarkID")) _bookmarkID = (string)value["BookmarkID"];
                if (value.ContainsKey("ParagraphID")) _paragraphID = (int)value["ParagraphID"];
                _translations = (ICardDocumentTranslations)value["Translations"];
                if (value.ContainsKey("CardID")) _cardID = (int)value["CardID"];
                // The page is built inside the setter, so every parameter has to arrive in this
                // single assignment.
                this.InitPage();
            }
        }

        private void InitPage()
        {
            this.BindingContext = new CardDocumentViewModel(_documentID,_translations ,_bookmarkID, _paragraphID, _cardID);
            Viewer.Translations = _translations;
            Viewer.NavigationService = General.NavigationService;
            Viewer.AlertService = General.AlertService;
            Viewer.OnWebViewScroll = this.OnWebViewScroll;
            Viewer.OnWebViewScrollEnd = this.OnWebViewScrollEnd;
            Viewer.HideBars = this.HideTopbar;            
            Viewer.SupportedTypes = new string[] { "Global.WebPage", "iDocument.Document", "iData.Object" };
            Viewer.AllowOpenUnsupportedTypesViaWeb = true;
        }

        public CardDocument()
        {
            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);
        }

        void HideTopbar()
        {
            // Padding animates from the bar's visible height down to 0: with TranslationY at -20
            // it runs from 40 to 0 over 250 ms.
            topBar.TranslateTo(0, -60, 250);
            topBar.ShowNextPreviousButtons = false;
            new Animation(i => mainContainer.Padding = new Thickness { Left = mainContainer.Padding.Left, Top = i, Right = mainContainer.Padding.Right, Bottom = mainContainer.Padding.Bottom },
                                                         60 + topBar.TranslationY, 0).Commit(this, "ScrollDocumentContent", 16, 250);
        }

        void OnWebViewScrollEnd()
        {
            // Only a bar stopped partway is snapped, with -30, the midpoint, as the threshold: -40
            // closes it, -10 opens it.
            if (topBar.TranslationY != 0 && topBar.TranslationY != -60)
            {
                if (topBar.TranslationY < -30)
                {
                    topBar.TranslateTo(0, -60, 250);
                    topBar.ShowNextPreviousButtons = false;
                    new Animation(i => mainContainer.Padding = new Thickness { Left = mainContainer.Padding.Left, Top = i, Right = mainContainer.Padding.Right, Bottom = mainContainer.Padding.Bottom },
                                    mainContainer.Padding.Top, 0).Commit(this, "ScrollDocumentContent", 16, 250);
                }
                else
                {
                    topBar.TranslateTo(0, 0, 250);
                    topBar.ShowNextPreviousButtons = true;
                    new Animation(i => mainContainer.Padding = new Thickness { Left = mainContainer.Padding.Left, Top = i, Right = mainContainer.Padding.Right, Bottom = mainContainer.Padding.Bottom },
                                        mainContainer.Padding.Top, 60).Commit(this, "ScrollDocumentContent", 16, 250);
                }
            }
            else
            {
                // Here the bar is fully open or fully closed, and only the open state brings the
                // buttons back.
                if (topBar.TranslationY == 0) topBar.ShowNextPreviousButtons = true;
            }
        }

        /// <summary>
        /// Returns how much of deltaY the bar absorbed, signed like deltaY. Example: bar at -50,
        /// deltaY -25 gives y = -60, padding 0 and a return of 10.
        /// </summary>
        float OnWebViewScroll(float deltaX, float deltaY)
        {
            //Solo si hay texto de busqueda y la barra ha quedado expandida
            if (!string.IsNullOrWhiteSpace(topBar.SearchText) && topBar.TranslationY == 0)
                return 0;

            // A negative deltaY pushes the bar up toward -60, clamped there.
            if (deltaY < 0) //scroll down
            {
                if (topBar.TranslationY <= -60) return 0; //Si la barra está totalmente oculta, no se consume la visualización del documento
                var y = Math.Max(topBar.TranslationY + deltaY, -60);
                var dy = (float)Math.Abs(topBar.TranslationY - y);
                topBar.TranslationY = y;
                mainContainer.Padding = new Thickness { Left = mainContainer.Padding.Left, Top = 60 + y, Right = mainContainer.Padding.Right, Bottom = mainContainer.Padding.Bottom };
                return dy;
            }
            else //scroll up
            {
                // Example: bar at -60, deltaY 15 gives y = -45, padding 15, return -15; y is
                // clamped at 0.
                if (topBar.TranslationY == 0) return 0; //Si la barra está totalmente visible, no se consume la visualización del documento
                var y = topBar.TranslationY + deltaY;
                y = Math.Min(y, 0);
                var dy = (float)Math.Abs(topBar.TranslationY - y);
                topBar.TranslationY = y;
                mainContainer.Padding = new Thickness { Left = mainContainer.Padding.Left, Top = 60 + y, Right = mainContainer.Padding.Right, Bottom = mainContainer.Padding.Bottom };
                return dy * -1;
            }

        }
    }
}
