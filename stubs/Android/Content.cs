// Stands in for Android's context, intents, resources and small value types (Android.Content, .Content.PM,
// .Content.Res, .Net, .OS, .Util, .Graphics, .Runtime). Resources are the app's files beside its assembly.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Android.Content.Res;
using Android.Graphics.Drawables;
using Android.Runtime;
using Android.Util;

namespace Android.Content
{
    public class Context
    {
        public Resources Resources { get; } = new Resources();

        /// <summary>
        /// The device opens the activity the intent asks for, which comes on screen.
        /// </summary>
        public void StartActivity(Intent intent)
        {
            // Android throws ActivityNotFoundException when no activity handles the intent; here
            // every intent is shown, whatever its action.
            Device.Show(intent);
        }
    }

    public class Intent
    {
        public const string ActionSendto = "android.intent.action.SENDTO";
        public const string ActionView = "android.intent.action.VIEW";
        public const string ExtraSubject = "android.intent.extra.SUBJECT";
        public const string ExtraText = "android.intent.extra.TEXT";

        readonly Dictionary<string, string> extras = new Dictionary<string, string>();

        public Intent(string action)
        {
            Action = action;
        }

        public Intent(string action, Net.Uri uri) : this(action)
        {
            Data = uri;
        }

        public string Action { get; }

        public Net.Uri Data { get; }

        public ActivityFlags Flags { get; private set; }

        public Intent AddFlags(ActivityFlags flags)
        {
            Flags |= flags;
            return this;
        }

        public Intent PutExtra(string name, string value)
        {
            extras[name] = value;
            return this;
        }

        public string GetStringExtra(string name)
        {
            return extras.TryGetValue(name, out var value) ? value : null;
        }

        public override string ToString()
        {
            return $"Intent {{ act={Action} dat={Data} flg=0x{(int)Flags:x} extras={{{string.Join(", ", extras.Select(e => e.Key + "=" + e.Value))}}} }}";
        }
    }

    [Flags]
    public enum ActivityFlags
    {
        NewTask = 0x10000000
    }

    public enum DialogButtonType
    {
        Positive = -1,
        Negative = -2,
        Neutral = -3
    }

    public class DialogClickEventArgs : EventArgs
    {
    }
}

namespace Android.Content.PM
{
    public enum ScreenOrientation
    {
        Unspecified = -1,
        Landscape = 0,
        SensorPortrait = 7
    }

    public enum LaunchMode
    {
        SingleInstance = 3
    }
}

namespace Android.Content.Res
{
    public class Resources
    {
        public DisplayMetrics DisplayMetrics => Device.Display;

        /// <summary>
        /// Finds the drawable's file; nothing is drawn, so nothing is decoded.
        /// </summary>
        public Drawable GetDrawable(int id)
        {
            AppResources.File("drawable", id, ".png");
            return new Drawable();
        }

        public class NotFoundException : Exception
        {
            public NotFoundException(string message) : base(message)
            {
            }
        }
    }

    /// <summary>
    /// The app's resources: its Resource class (named by its ResourceDesigner attribute) and the Resources folder
    /// beside its assembly. A missing resource fails loudly, as on a device.
    /// </summary>
    static class AppResources
    {
        static readonly Type Resource;
        static readonly string Folder;

        static AppResources()
        {
            foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                var designer = assembly.GetCustomAttribute<ResourceDesignerAttribute>();
                if (designer != null && designer.IsApplication)
                {
                    Resource = assembly.GetType(designer.FullName, true);
                    Folder = Path.Combine(Path.GetDirectoryName(assembly.Location), "Resources");
                    return;
                }
            }
            throw new InvalidOperationException("No loaded assembly has an application ResourceDesignerAttribute.");
        }

        internal static string File(string kind, int id, string extension)
        {
            var type = Resource.GetNestedType(char.ToUpperInvariant(kind[0]) + kind.Substring(1));
            var field = type?.GetFields().FirstOrDefault(f => f.GetValue(null) is int value && value == id)
                ?? throw new Resources.NotFoundException($"Resource ID #0x{id:x} is no {kind}.");
            var path = Path.Combine(Folder, kind, field.Name + extension);
            if (!System.IO.File.Exists(path))
                throw new Resources.NotFoundException($"{kind}/{field.Name}: {path} is missing.");
            return path;
        }

        internal static int Id(string name)
        {
            var field = Resource.GetNestedType("Id")?.GetField(name)
                ?? throw new Resources.NotFoundException($"No Resource.Id.{name} for @+id/{name}.");
            return (int)field.GetValue(null);
        }
    }
}

namespace Android.Net
{
    public class Uri
    {
        readonly string text;

        Uri(string text)
        {
            this.text = text;
        }

        public static Uri Parse(string uriString)
        {
            return new Uri(uriString);
        }

        public override string ToString()
        {
            return text;
        }
    }
}

namespace Android.OS
{
    public class Bundle
    {
    }
}

namespace Android.Util
{
    public class DisplayMetrics
    {
        public int WidthPixels { get; set; }

        public int HeightPixels { get; set; }

        public float Density { get; set; }
    }
}

namespace Android.Graphics
{
    public class Rect
    {
        public int Bottom { get; set; }
    }
}

namespace Android.Graphics.Drawables
{
    public class Drawable
    {
    }
}

namespace Android.Runtime
{
    /// <summary>
    /// Names the app's Resource class, through which layouts and ids are found.
    /// </summary>
    [AttributeUsage(AttributeTargets.Assembly)]
    public class ResourceDesignerAttribute : Attribute
    {
        public ResourceDesignerAttribute(string fullName)
        {
            FullName = fullName;
        }

        public string FullName { get; }

        public bool IsApplication { get; set; }
    }
}
