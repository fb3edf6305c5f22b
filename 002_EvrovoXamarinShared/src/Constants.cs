using Evrovo.Xamarin.Shared.DTO.Response.Cases;

namespace Evrovo.Xamarin.Shared
{
    /// <summary>
    ///     Holds Constants across the app.
    /// </summary>
    public static class Constants
    {
        /// <summary>
        ///     The namespace from where the effects for Xamarin Forms are located.
        /// </summary>
        public const string EffectsNamespace = "SharedEffects";

        /// <summary>
        ///     Height of the more options area in the menu page
        /// </summary>
        public const int MOREOPTIONSHEIGHT = 51;

        /// <summary>
        ///     Max amount of suggestions in the auto complete function
        /// </summary>
        public const int MAXSEARCHSUGGESTIONS = 5;

        /// <summary>
        ///     Suggestion height in the search page
        /// </summary>
        public const int SUGGESTIONHEIGHT = 60;

        /// <summary>
        ///     Width of the expanding search bar
        /// </summary>
        public const int SEARCHBARANIMATIONWIDTH = 500;

        /// <summary>
        ///     API key header in requests
        /// </summary>
        public const string PREVENTAPIKEYHEADER = "YOUR_API_KEY";

        /// <summary>
        ///     The name of the administrator user
        /// </summary>
        public const string ADMINISTRATORUSERNAME = "Administrator";

        /// <summary>
        /// The regex for identifying mediaitems in documents.
        /// </summary>
        public const string MEDIAITEMREGULAREXPRESSION = "<MediaItem([^>]*)>\\s*</MediaItem>";

        /// <summary>
        /// The regex for identifying hyperlinks in documents.
        /// </summary>
        public const string HYPERLINKREGULAREXPRESSION = "<a[^>]*data-hyperlinkid=\"(.{36})\"[^>]*>";

        public static class AppIDs
        {
            /// <summary>
            /// These are placeholder values that must be replaced with the real application ids.
            /// </summary>
            public const string IPROVASEARCH = "YOUR_SEARCH_APP_ID";
            public const string IPROVACAPTURE = "YOUR_CAPTURE_APP_ID";
            public const string RALRINIA = "YOUR_ASSIST_APP_ID";
        }

        public static class AppSettings
        {
            public const string APPSLOGO = "APPSLOGO";
            public const string IBEACONUUID = "IBEACONUUID";
        }

        /// <summary>
        /// Regular expression for matching QuickCode URL's
        /// </summary>
        public const string QUICKCODEURLREGULAREXPRESSION = @"^(.*)QC\/(.*)";

        /// <summary>
        /// The protocol with which an environment is accessed.
        /// </summary>
        public const string PROTOCOL = "https://";

        /// <summary>
        /// The domain of the production environment.
        /// </summary>
        public const string DOMAIN = ".portal.example";

        /// <summary>
        ///     Cases settings
        /// </summary>
        public static class Settings
        {
            public const string PRIVACYPOLICY = "privacy_policy";
            public const string MAINTENANCEMODE = "maintenance_mode";
            public const string CASE_ID_LENGTH = "case_id_length";
        }

        /// <summary>
        ///     Check Connectivity timer tick periodicity -- in miliseconds
        /// </summary>
        public const double CHECKCONNECTIVITYTIMERINTERVAL = 60000;

        /// <summary>
        ///     The amount of miliseconds to wait before resetting the invalid
        ///     quickcode indicator during the input of a 5-digit quickcode.
        /// </summary>
        public const int INVALIDCODETIMERLENGTH = 2000;

        /// <summary>
        ///     Max amount of linked documents that can be attached or detached.
        /// </summary>
        public const int MAXNUMBEROFLINKEDDOCUMENTS = 50;

        /// <summary>
        ///     Max amount of linked question lists that can be attached or
        ///     detached.
        /// </summary>
        public const int MAXNUMBEROFLINKEDQUESTIONLISTS = 50;

        /// <summary>
        /// The string with which the selected value of a results page should be extended.
        /// </summary>
        public const string INTERACTIVEDOCUMENT = "interactive";

        /// <summary>
        /// Field types the mobile form can render, including idata, which FormFiller pre-fills from
        /// a card.
        /// </summary>
        public static readonly field_type[] SupportedMobileFormFieldTypes = new field_type[] {
            field_type.attachments,
            field_type.date,
            field_type.email_address,
            field_type.formatted_text,
            field_type.hierarchical_list,
            field_type.list,
            field_type.numeric,
            field_type.numeric_list,
            field_type.text,
            field_type.time,
            field_type.webpage,
            field_type.idata
        };
    }
}
