// Stand-in for Xamarin.Essentials.Platform (package Xamarin.Essentials, whose netstandard assembly only throws): the
// start-up call of the Android head, and the phone's data folder, where preferences and secure storage are kept.
using System;

namespace Xamarin.Essentials
{
    public static class Platform
    {
        static string _dataFolder;

        /// <summary>
        /// The phone's data folder. The phone sets it before the app starts.
        /// </summary>
        public static string DataFolder
        {
            get => _dataFolder ?? throw new InvalidOperationException("Xamarin.Essentials: the phone has not set Platform.DataFolder.");
            set => _dataFolder = value;
        }

        /// <summary>
        /// Called by MainActivity.OnCreate with the activity and its saved state. Nothing is read from them: the data
        /// folder, the UI loop and the network state come from the phone through their own entry points.
        /// </summary>
        public static void Init(object activity, object bundle)
        {
        }
    }
}
