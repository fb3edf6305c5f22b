/*
 * Plays one media item on a page, streaming it from the server with request headers when the
 * server is reachable and otherwise from a local path. On iOS a black bar with a close button sits
 * above the player. On resize the player fills the page height left below that bar. Playback
 * starts automatically and stops when the page disappears.
 */
using System;
using Xamarin.Forms;

namespace Evrovo.Xamarin.Shared.Controls
{
    public class AudioVideo : ContentPage
    {
        InTheHand.Forms.MediaElement _mediaElement;
        TopBar _topbar;

        public AudioVideo(string document_media_item_id, string offlinePath)
        {
            StackLayout stackLayout = new StackLayout() { Orientation = StackOrientation.Vertical, Spacing = 0 };
            Content = stackLayout;

            if (Device.RuntimePlatform.Equals("iOS"))
            {
                _topbar = new TopBar();
                _topbar.BackgroundColor = Color.Black;
                _topbar.VisibleElements = TopBar.Elements.CloseButton;
                _topbar.BackCommand = new Command(async () =>
                {
                    await General.GoBackAsync();
                });
                stackLayout.Children.Add(_topbar);
            }

            _mediaElement = new InTheHand.Forms.MediaElement();
            _mediaElement.HorizontalOptions = LayoutOptions.Fill;
            _mediaElement.VerticalOptions = LayoutOptions.Center;
            _mediaElement.BackgroundColor = Color.Black;
            _mediaElement.HeightRequest = 400;
            _mediaElement.AutoPlay = true;

            // The download address is built by plain concatenation, so Settings.raldeLioURL needs
            // its trailing slash or the path runs into the host part.
            if (General.raldeLioReachable)
            {
                _mediaElement.HttpHeaders.Add("x-ipapp-id", "YOUR-APP-ID");
                // With the feature on, the stored bearer token is sent; otherwise the username and
                // password go in the same header.
                if (General.IsFeatureEnabled(General.Features.BearerTokens))
                {
                    _mediaElement.HttpHeaders.Add("Authorization", "bearer " + Security.BearerToken); 
                }
                else
                {
                    _mediaElement.HttpHeaders.Add("Authorization", $"credentials u:" + Security.UserName + " pwd:" + Security.Password);
                }
                _mediaElement.Source = new Uri(Settings.raldeLioURL + "api/documents/document_media/" + document_media_item_id + "/download");
            }
            else
            {
                // new Uri throws on a null offlinePath, so callers must pass one when the server
                // may be unreachable.
                _mediaElement.Source = new Uri(offlinePath);
            }

            _mediaElement.AreTransportControlsEnabled = true;

            stackLayout.Children.Add(_mediaElement);
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            if (_mediaElement != null)
                _mediaElement.HeightRequest = height - (_topbar == null ? 0 : _topbar.Height);
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
        }

        protected override void OnDisappearing()
        {
            // Any exception from Stop is swallowed so leaving the page cannot fail on playback
            // state.
            try
            {
                _mediaElement.Stop();
            }
            catch
            {
            }
        }
    }
}
