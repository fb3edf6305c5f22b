/*
 * Keeps one shared controller object per controller kind in a single static dictionary, keyed by a
 * fixed name string per property. Each getter creates the default implementation on first use and
 * returns that same object on every later call. Each setter replaces the stored object outright,
 * so another implementation of the interface can be put in place. Clear empties the dictionary, so
 * the next get of any property builds a fresh default instance. Nothing here locks the dictionary,
 * and no order of calls is required beyond that.
 */
using Evrovo.Xamarin.Shared.Controllers.Implementations;
using Evrovo.Xamarin.Shared.Controllers.Interfaces;
using System.Collections.Generic;
using Xamarin.Forms;

namespace Evrovo.Xamarin.Shared.Controllers
{
    public static class Instances
    {
        /// <summary>
        /// Shared by every property below. Each property reads and writes only its own literal key,
        /// so the getter and setter of a property must use the same string, and no two properties
        /// may share one.
        /// </summary>
        private static Dictionary<string, IController> _controllers = new Dictionary<string, IController>();

        /// <summary>
        /// The getter pattern here is repeated by every property: check the key, create the default
        /// implementation if it is absent, then cast the stored value to the property's interface.
        /// Because the setter takes the same interface type, the cast cannot fail. Assigning null
        /// stores null under the key, so the getter then returns null instead of creating a new
        /// instance, until Clear runs.
        /// </summary>
        public static IConnectionController ConnectionController
        {
            get
            {
                if (!_controllers.ContainsKey("ConnectionController"))
                    _controllers["ConnectionController"] = new ConnectionController();
                return (IConnectionController) _controllers["ConnectionController"];
            }
            // Overwrites whatever is stored, including an instance the getter created lazily. Code
            // that held on to the old object keeps using it.
            set { _controllers["ConnectionController"] = value; }
        }

        public static IDocumentCommentController DocumentCommentController
        {
            get
            {
                if (!_controllers.ContainsKey("DocumentCommentController"))
                    _controllers["DocumentCommentController"] = new DocumentCommentController();
                return (IDocumentCommentController)_controllers["DocumentCommentController"];
            }
            set { _controllers["DocumentCommentController"] = value; }
        }

        public static ITokenController TokenController
        {
            get
            {
                if (!_controllers.ContainsKey("TokenController"))
                    _controllers["TokenController"] = new TokenController();
                return (ITokenController) _controllers["TokenController"];
            }
            set { _controllers["TokenController"] = value; }
        }

        public static IAppSettingController AppSettingController
        {
            get
            {
                if (!_controllers.ContainsKey("AppSettingController"))
                    _controllers["AppSettingController"] = new AppSettingController();

                return (IAppSettingController)_controllers["AppSettingController"];

            }
            set
            {
                _controllers["AppSettingController"] = value;
            }
        }

        public static ISettingController SettingController
        {
            get
            {
                if (!_controllers.ContainsKey("SettingController"))
                    _controllers["SettingController"] = new SettingController();

                return (ISettingController)_controllers["SettingController"];

            }
            set
            {
                _controllers["SettingController"] = value;
            }
        }

        public static IFeedbackController FeedbackController
        {
            get
            {
                if (!_controllers.ContainsKey("FeedbackController"))
                    _controllers["FeedbackController"] = new FeedbackController();

                return (IFeedbackController)_controllers["FeedbackController"];

            }
            set
            {
                _controllers["FeedbackController"] = value;
            }
        }

        public static IDocumentController DocumentController
        {
            get
            {
                if (!_controllers.ContainsKey("DocumentController"))
                    _controllers["DocumentController"] = new DocumentController();

                return (IDocumentController)_controllers["DocumentController"];
            }
            set
            {
                _controllers["DocumentController"] = value;
            }
        }

        public static IQuestionListController QuestionListController
        {
            get
            {
                if (!_controllers.ContainsKey("QuestionListController"))
                    _controllers["QuestionListController"] = new QuestionListController();

                return (IQuestionListController)_controllers["QuestionListController"];
            }
            set
            {
                _controllers["QuestionListController"] = value;
            }
        }

        public static IHyperlinkController HyperlinkController
        {
            get
            {
                if (!_controllers.ContainsKey("HyperlinkController"))
                    _controllers["HyperlinkController"] = new HyperlinkController();

                return (IHyperlinkController)_controllers["HyperlinkController"];
            }
            set
            {
                _controllers["HyperlinkController"] = value;
            }
        }

        /// <summary>
        /// Drops every stored controller, including ones assigned through setters. Objects already
        /// handed out stay alive in their callers but are no longer returned here.
        /// </summary>
        public static void Clear()
        {
            _controllers.Clear();
        }
    }
}
