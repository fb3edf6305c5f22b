/*
 * Provides XAML localization. The Translate markup extension builds a one-way binding to the
 * shared Translator's indexer, using the key as the index. The indexer looks that key up in the
 * AppResources resource set under AppResources.Culture. Calling Invalidate reports that every
 * property changed, so each such binding re-reads its string, which lets a culture change reach
 * pages already shown.
 */
using System;
using System.Reflection;
using System.Resources;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ralriNia.Languages
{
    // You exclude the 'Extension' suffix when using in Xaml markup
    [ContentProperty("Text")]
    public class TranslateExtension : IMarkupExtension<BindingBase>
    {
        public string Text { get; set; }

        public BindingBase ProvideValue(IServiceProvider serviceProvider)
        {
            var binding = new Xamarin.Forms.Binding
            {
                Mode = BindingMode.OneWay,
                Path = $"[{this.Text}]",
                Source = Translator.Instance
            };

            return binding;
        }

        object IMarkupExtension.ProvideValue(IServiceProvider serviceProvider)
        {
            return ProvideValue(serviceProvider);
        }
    }

    internal class Translator : System.ComponentModel.INotifyPropertyChanged
    {
        private const string ResourceId = "ralriNia.Languages.AppResources";

        /// <summary>
        /// Lazy defers creating the resource manager until the first lookup.
        /// </summary>
        private static readonly System.Lazy<ResourceManager> ResMgr = new System.Lazy<ResourceManager>(() => new ResourceManager(ResourceId, typeof(TranslateExtension).GetTypeInfo().Assembly));

        public static Translator Instance { get; } = new Translator();

        public string this[string text]
        {
            get
            {
                if (text == null)
                    return "";

                // A null AppResources.Culture makes the ResourceManager use the current UI
                // culture.
                var translation = ResMgr.Value.GetString(text, AppResources.Culture);

                // A missing key shows the key itself, not blank text.
                return translation ?? text;
            }
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        public void Invalidate()
        {
            // A null property name tells listeners that all properties, including the indexer,
            // changed.
            PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(null));
        }
    }
}
