/*
 * Shows a compiled XAML page whose bindings are backed by an AnnotatePhotoViewModel, built from
 * the translations, photo data and save callback passed to the constructor.
 */
using System;
using System.IO;
using Evrovo.Xamarin.Shared.ViewModels.Cases;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Evrovo.Xamarin.Shared.Views.Cases
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AnnotatePhoto : ContentPage
    {
        public AnnotatePhoto(AnnotatePhotoViewModel.IAnnotatePhotoTranslations translations, string photoPath,
            string photoBase64, string originalPhotoBase64, Action<Stream> saveAnnotatedImageAction)
        {
            InitializeComponent();
            // The page keeps no state of its own and hands every constructor argument to the view
            // model.
            BindingContext = new AnnotatePhotoViewModel(translations, photoPath, photoBase64, originalPhotoBase64, saveAnnotatedImageAction);
        }
    }
}
