// Stand-in for the Android platform: Xamarin.Forms.Platform.Android's Forms.Init, which does the platform's part:
// the main looper, Device.PlatformServices and Device.Info, the system resources, and the registration of the
// [ExportRenderer], [ExportEffect] and [Dependency] attributes of the app's assemblies.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Android.App;
using Android.Content;
using Android.OS;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;

namespace Xamarin.Forms
{
    public enum AndroidTitleBarVisibility
    {
        Default = 0,
        Never = 1,
    }

    /// <summary>Says which renderer the platform makes for an element type: [assembly: ExportRenderer(typeof(Element), typeof(Renderer))].</summary>
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class ExportRendererAttribute : HandlerAttribute
    {
        public ExportRendererAttribute(Type handler, Type target) : base(handler, target)
        {
        }
    }

    public static class Forms
    {
        public static bool IsInitialized { get; private set; }

        /// <summary>The activity Forms was started with.</summary>
        public static Context Context { get; private set; }

        public static AndroidTitleBarVisibility TitleBarVisibility { get; private set; }

        /// <summary>
        /// Starts Xamarin.Forms on the platform: the calling thread becomes the main thread unless the phone prepared
        /// the main looper already; the app's assemblies are loaded and their attributes registered.
        /// </summary>
        public static void Init(Context activity, Bundle bundle)
        {
            Context = activity;
            if (IsInitialized)
                return;

            if (Looper.MainLooper.Thread == null)
                Looper.PrepareMainLooper();

            // An app's assemblies are all in its package; those the activity's assembly refers to are loaded here so
            // that their attributes are found.
            LoadReferences(activity.GetType().Assembly, new HashSet<string>());

            Device.PlatformServices = new AndroidPlatformServices();
            Device.Info = new AndroidDeviceInfo();
            Device.SetIdiom(TargetIdiom.Phone);
            DependencyService.Register<ResourcesProvider>();
            Registrar.RegisterAll(new[] { typeof(ExportRendererAttribute) });

            IsInitialized = true;
        }

        static void LoadReferences(Assembly assembly, HashSet<string> seen)
        {
            foreach (var name in assembly.GetReferencedAssemblies())
            {
                if (!seen.Add(name.Name) || IsFrameworkAssembly(name.Name))
                    continue;
                Assembly referenced;
                try
                {
                    referenced = Assembly.Load(name);
                }
                catch (System.IO.FileNotFoundException)
                {
                    continue;
                }
                LoadReferences(referenced, seen);
            }
        }

        static bool IsFrameworkAssembly(string name)
        {
            return name == "mscorlib" || name == "netstandard" || name.StartsWith("System", StringComparison.Ordinal) || name.StartsWith("Microsoft.", StringComparison.Ordinal);
        }

        public static void SetTitleBarVisibility(Activity activity, AndroidTitleBarVisibility visibility)
        {
            TitleBarVisibility = visibility;
        }
    }
}
