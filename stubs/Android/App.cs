// Stand-in for Android (Xamarin's Mono.Android), which can't be had here: the activity, its
// context, files and layout, with only the members that the app calls. Not Android itself.
using System;
using System.IO;
using System.Xml.Linq;

using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;

// Namespaces that the app names in using lines but takes nothing from.
namespace Android.Runtime { }
namespace Android.Speech.Tts { }
namespace Android.Text { }

namespace Android.OS
{
    public class Bundle
    {
    }
}

namespace Android.Content.PM
{
    [Flags]
    public enum ConfigChanges
    {
        Orientation = 0x80,
        ScreenSize = 0x400,
    }
}

namespace Android.Content
{
    public enum FileCreationMode
    {
        Private = 0,
    }

    public class Intent
    {
    }

    public class Context
    {
        // The app's private files, kept in files/ under the current folder.
        private const string FilesDir = "files";

        public Stream OpenFileOutput(string name, FileCreationMode mode)
        {
            Directory.CreateDirectory(FilesDir);
            return new FileStream(Path.Combine(FilesDir, name), FileMode.Create, FileAccess.Write);
        }

        public Stream OpenFileInput(string name)
        {
            return new FileStream(Path.Combine(FilesDir, name), FileMode.Open, FileAccess.Read);
        }
    }
}

namespace Android.App
{
    public enum Result
    {
        Canceled = 0,
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public bool MainLauncher { get; set; }
        public string Icon { get; set; }
        public Android.Content.PM.ConfigChanges ConfigurationChanges { get; set; }
    }

    public class Activity : Context
    {
        private static readonly XNamespace android = "http://schemas.android.com/apk/res/android";

        internal View Content { get; private set; }

        /// <summary>
        /// Empty here; Android's Activity.OnCreate does setup work and throws
        /// SuperNotCalledException if a subclass does not call it.
        /// </summary>
        protected virtual void OnCreate(Bundle savedInstanceState)
        {
        }

        protected virtual void OnDestroy()
        {
        }

        protected virtual void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
        }

        internal void PerformCreate(Bundle savedInstanceState) => OnCreate(savedInstanceState);

        internal void PerformDestroy() => OnDestroy();

        internal void DeliverActivityResult(int requestCode, Result resultCode, Intent data) => OnActivityResult(requestCode, resultCode, data);

        // Builds the views of Resources/layout/NAME.axml, where NAME is the field of the app's
        // Resource.Layout that holds the id; view ids come from the app's Resource.Id.
        public void SetContentView(int layoutResID)
        {
            Type resource = GetType().Assembly.GetType(GetType().Namespace + ".Resource", true);
            string name = null;
            foreach (var field in resource.GetNestedType("Layout").GetFields())
            {
                if ((int)field.GetValue(null) == layoutResID)
                {
                    name = field.Name;
                }
            }
            var layout = XElement.Load(Path.Combine(AppContext.BaseDirectory, "Resources", "layout", name + ".axml"));
            Content = Inflate(layout, resource.GetNestedType("Id"));
        }

        /// <summary>
        /// Reads only id, text and max from each element; other attributes such as
        /// android:visibility or android:enabled are ignored here, whereas Android applies them
        /// when inflating.
        /// </summary>
        private View Inflate(XElement element, Type ids)
        {
            var view = (View)Activator.CreateInstance(Type.GetType("Android.Widget." + element.Name.LocalName, true), this);
            string id = (string)element.Attribute(android + "id");
            if (id != null)
            {
                view.IdName = id.Substring(id.IndexOf('/') + 1);
                view.Id = (int)ids.GetField(view.IdName).GetValue(null);
            }
            if (view is TextView textView && element.Attribute(android + "text") != null)
            {
                textView.Text = (string)element.Attribute(android + "text");
            }
            if (view is ProgressBar bar && element.Attribute(android + "max") != null)
            {
                bar.Max = (int)element.Attribute(android + "max");
            }
            if (view is ViewGroup group)
            {
                foreach (var child in element.Elements())
                {
                    group.Children.Add(Inflate(child, ids));
                }
            }
            return view;
        }

        public T FindViewById<T>(int id) where T : View
        {
            foreach (var view in Content.Tree(false))
            {
                if (view.Id == id)
                {
                    return (T)view;
                }
            }
            return null;
        }
    }
}
