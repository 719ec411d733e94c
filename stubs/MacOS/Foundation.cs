// Part of the macOS stand-in: Foundation's objects, attributes, strings, numbers, URLs, dates, bundles and attributed strings.
using System.Globalization;
using System.Reflection;
using System.Text;
using ObjCRuntime;

namespace Foundation
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Interface | AttributeTargets.Struct)]
    public class RegisterAttribute : Attribute
    {
        public RegisterAttribute() { }
        public RegisterAttribute(string name) { Name = name; }
        public RegisterAttribute(string name, bool isWrapper) { Name = name; IsWrapper = isWrapper; }
        public string Name { get; set; }
        public bool IsWrapper { get; set; }
    }

    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Constructor | AttributeTargets.Property)]
    public class ExportAttribute : Attribute
    {
        public ExportAttribute() { }
        public ExportAttribute(string selector) { Selector = selector; }
        public string Selector { get; set; }
    }

    [AttributeUsage(AttributeTargets.Method)]
    public sealed class ActionAttribute : ExportAttribute
    {
        public ActionAttribute() { }
        public ActionAttribute(string selector) : base(selector) { }
    }

    [AttributeUsage(AttributeTargets.Property)]
    public sealed class OutletAttribute : ExportAttribute
    {
        public OutletAttribute() { }
        public OutletAttribute(string name) : base(name) { }
    }

    public class NSObject : IDisposable
    {
        NativeHandle _handle;
        /// <summary>The [Outlet] name the nib loader bound this object to (for StandInUser).</summary>
        internal string OutletName;

        public NSObject() { }
        /// <summary>
        /// The handle argument is ignored here, unlike the real constructor, which wraps the native
        /// object it names; Handle is made on first use instead.
        /// </summary>
        public NSObject(NativeHandle handle) { }
        [Export("initWithCoder:")]
        public NSObject(NSCoder coder) { }

        /// <summary>A handle that ObjCRuntime.Runtime.GetNSObject maps back to this object.</summary>
        public NativeHandle Handle => _handle == NativeHandle.Zero ? _handle = Runtime.NewHandle(this) : _handle;

        public virtual void AwakeFromNib() { }

        /// <summary>Runs the action on the main thread and waits for it (inline when already there).</summary>
        public void InvokeOnMainThread(Action action) => AppKit.NSApplication.RunOnMain(action);

        public void BeginInvokeOnMainThread(Action action) => AppKit.NSApplication.Post(action);

        public static NSObject FromObject(object obj) => obj switch
        {
            null => NSNull.Null,
            NSObject o => o,
            string s => new NSString(s),
            bool b => NSNumber.FromBoolean(b),
            double or float or decimal => NSNumber.FromDouble(Convert.ToDouble(obj, CultureInfo.InvariantCulture)),
            sbyte or byte or short or ushort or int or uint or long or ulong or nint => NSNumber.FromInt64(Convert.ToInt64(obj, CultureInfo.InvariantCulture)),
            _ => throw new ArgumentException($"{obj.GetType()} has no NSObject form", nameof(obj)),
        };

        /// <summary>Key-value coding: sets the property exported (or named) as the key.</summary>
        public virtual void SetValueForKey(NSObject value, NSString key)
        {
            var p = GetType().GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                .FirstOrDefault(p => p.GetCustomAttribute<ExportAttribute>()?.Selector == key || p.Name == key)
                ?? throw new InvalidOperationException($"[<{GetType().Name}> setValue:forKey:]: this class is not key value coding-compliant for the key {key}.");
            p.SetValue(this, value);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Nothing is released in this stub, while the real Dispose releases the native object the
        /// instance wraps.
        /// </summary>
        protected virtual void Dispose(bool disposing) { }
    }

    public class NSNull : NSObject
    {
        public static readonly NSNull Null = new();
        public override string ToString() => "<null>";
    }

    public class NSCoder : NSObject { }

    public class NSAutoreleasePool : NSObject { }

    public class NSNotification : NSObject
    {
        public NSNotification(string name, NSObject obj = null) { Name = name; Object = obj; }
        public string Name { get; }
        public NSObject Object { get; }
    }

    public class NSError : NSObject
    {
        public NSError(NSString domain, nint code) : this(domain, code, null) { }
        internal NSError(string domain, nint code, string description) { Domain = domain; Code = code; LocalizedDescription = description ?? $"The operation couldn't be completed. ({domain} error {code}.)"; }
        public string Domain { get; }
        public nint Code { get; }
        public string LocalizedDescription { get; }
        public override string ToString() => $"Error Domain={Domain} Code={Code} \"{LocalizedDescription}\"";
    }

    public class NSString : NSObject, IEquatable<NSString>
    {
        readonly string _value;
        public NSString(string str) { _value = str ?? throw new ArgumentNullException(nameof(str)); }
        public nint Length => _value.Length;
        public override string ToString() => _value;
        public static explicit operator NSString(string str) => str == null ? null : new NSString(str);
        public static implicit operator string(NSString str) => str?._value;
        public bool Equals(NSString other) => other != null && other._value == _value;
        public override bool Equals(object obj) => obj is NSString s && Equals(s);
        public override int GetHashCode() => _value.GetHashCode();
    }

    public class NSNumber : NSObject, IEquatable<NSNumber>
    {
        internal readonly object Value; // bool, long or double
        NSNumber(object value) { Value = value; }
        public static NSNumber FromBoolean(bool value) => new(value);
        public static NSNumber FromInt32(int value) => new((long)value);
        public static NSNumber FromInt64(long value) => new(value);
        public static NSNumber FromDouble(double value) => new(value);
        public bool BoolValue => Convert.ToDouble(Value) != 0;
        public int Int32Value => Convert.ToInt32(Value);
        public long Int64Value => Convert.ToInt64(Value);
        public double DoubleValue => Convert.ToDouble(Value);
        public string StringValue => Value switch { bool b => b ? "1" : "0", double d => d.ToString(CultureInfo.InvariantCulture), _ => Value.ToString() };
        public override string ToString() => StringValue;
        public bool Equals(NSNumber other) => other != null && other.DoubleValue == DoubleValue;
        public override bool Equals(object obj) => obj is NSNumber n && Equals(n);
        public override int GetHashCode() => DoubleValue.GetHashCode();
    }

    public struct NSRange
    {
        public nint Location, Length;
        public NSRange(nint start, nint len) { Location = start; Length = len; }
        public override string ToString() => $"[Location={Location} Length={Length}]";
    }

    public class NSUrl : NSObject
    {
        public NSUrl(string urlString) { AbsoluteString = urlString ?? throw new ArgumentNullException(nameof(urlString)); }
        public static NSUrl FromString(string url) => Uri.TryCreate(url, UriKind.Absolute, out _) ? new NSUrl(url) : null;
        public static NSUrl CreateFileUrl(string path, bool isDir, NSUrl relativeToUrl)
        {
            var full = System.IO.Path.GetFullPath(path, relativeToUrl?.Path ?? Directory.GetCurrentDirectory());
            return new NSUrl(new Uri(isDir ? full.TrimEnd('/') + "/" : full).AbsoluteUri);
        }
        public string AbsoluteString { get; }
        public NSUrl AbsoluteUrl => this;
        public string Scheme => Uri.TryCreate(AbsoluteString, UriKind.Absolute, out var u) ? u.Scheme : null;
        public bool IsFileUrl => Scheme == "file";
        /// <summary>The unescaped path (the local path of a file URL), without a trailing slash.</summary>
        public string Path
        {
            get
            {
                if (!Uri.TryCreate(AbsoluteString, UriKind.Absolute, out var u)) return null;
                var p = u.IsFile ? u.LocalPath : Uri.UnescapeDataString(u.AbsolutePath);
                return p.Length > 1 ? p.TrimEnd('/') : p;
            }
        }
        public override string ToString() => AbsoluteString;
    }

    public class NSUrlRequest : NSObject
    {
        public NSUrlRequest(NSUrl url) { Url = url; }
        public NSUrl Url { get; }
    }

    public class NSDate : NSObject
    {
        static readonly DateTime Reference = new(2001, 1, 1, 0, 0, 0, DateTimeKind.Utc);
        NSDate(double seconds) { SecondsSinceReferenceDate = seconds; }
        public double SecondsSinceReferenceDate { get; }
        public static NSDate FromTimeIntervalSinceReferenceDate(double secs) => new(secs);
        public static NSDate Now => new((DateTime.UtcNow - Reference).TotalSeconds);
        public override string ToString() => Reference.AddSeconds(SecondsSinceReferenceDate).ToString("yyyy-MM-dd HH:mm:ss +0000", CultureInfo.InvariantCulture);
    }

    public class NSTimeZone : NSObject
    {
        NSTimeZone(string name) { Name = name; }
        public string Name { get; }
        public static NSTimeZone FromName(string tzName) => TimeZoneInfo.TryFindSystemTimeZoneById(tzName, out _) ? new NSTimeZone(tzName) : null;
        public override string ToString() => Name;
    }

    public class NSBundle : NSObject
    {
        public static NSBundle MainBundle { get; } = new();
        /// <summary>
        /// This is the folder of the app's assemblies, while the real main bundle's path is the
        /// .app folder.
        /// </summary>
        public string BundlePath => AppContext.BaseDirectory;
        /// <summary>The app's resources: the Resources folder next to the app's assemblies.</summary>
        public string ResourcePath => System.IO.Path.Combine(AppContext.BaseDirectory, "Resources");
        public string ExecutablePath => Environment.ProcessPath;
        public string PathForResource(string name, string ofType)
        {
            var path = System.IO.Path.Combine(ResourcePath, string.IsNullOrEmpty(ofType) ? name : name + "." + ofType);
            return File.Exists(path) ? path : null;
        }
    }

    public class NSAttributedString : NSObject
    {
        internal readonly StringBuilder Text = new();
        internal readonly List<(NSString Key, NSObject Value, NSRange Range)> Attributes = new();
        public NSAttributedString() { }
        public NSAttributedString(string str) { Text.Append(str); }
        public string Value => Text.ToString();
        public nint Length => Text.Length;
        public override string ToString() => Value;
    }

    public class NSMutableAttributedString : NSAttributedString
    {
        public NSMutableAttributedString() { }
        public NSMutableAttributedString(string str) : base(str) { }
        /// <summary>
        /// The range is not checked against the text in this stub, unlike AppKit, which raises a
        /// range exception when it runs past the end.
        /// </summary>
        public void AddAttribute(NSString attributeName, NSObject value, NSRange range) => Attributes.Add((attributeName, value, range));
        public void Append(NSAttributedString attrString)
        {
            var offset = Length;
            Text.Append(attrString.Value);
            foreach (var (k, v, r) in attrString.Attributes)
                Attributes.Add((k, v, new NSRange(r.Location + offset, r.Length)));
        }
    }
}
