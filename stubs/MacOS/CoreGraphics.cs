// Part of the macOS stand-in: CoreGraphics, CoreFoundation and ObjCRuntime types (plain values; nothing is drawn).
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Runtime.Loader;
using System.Text.RegularExpressions;

namespace CoreGraphics
{
    public struct CGPoint
    {
        public NFloat X, Y;
        public CGPoint(NFloat x, NFloat y) { X = x; Y = y; }
        public override string ToString() => $"{{{X}, {Y}}}";
    }

    public struct CGSize
    {
        public NFloat Width, Height;
        public CGSize(NFloat width, NFloat height) { Width = width; Height = height; }
        public override string ToString() => $"{{{Width}, {Height}}}";
    }

    public struct CGRect
    {
        public CGPoint Location;
        public CGSize Size;
        public CGRect(NFloat x, NFloat y, NFloat width, NFloat height) { Location = new CGPoint(x, y); Size = new CGSize(width, height); }
        public CGRect(CGPoint location, CGSize size) { Location = location; Size = size; }
        public NFloat X => Location.X;
        public NFloat Y => Location.Y;
        public NFloat Width => Size.Width;
        public NFloat Height => Size.Height;
        public static readonly CGRect Empty = default;
        public override string ToString() => $"{{{Location}, {Size}}}";
    }
}

namespace CoreFoundation
{
    public static class CFString
    {
        /// <summary>The stand-in's handles are those of its own NSObjects, so only an NSString's handle gives text.</summary>
        public static string FromHandle(ObjCRuntime.NativeHandle handle) => ObjCRuntime.Runtime.GetNSObject(handle)?.ToString();
        /// <summary>The stand-in's handles are not reference-counted, so releasing one changes nothing.</summary>
        public static string FromHandle(ObjCRuntime.NativeHandle handle, bool releaseHandle) => FromHandle(handle);
    }
}

namespace ObjCRuntime
{
    public readonly struct NativeHandle : IEquatable<NativeHandle>
    {
        readonly IntPtr _handle;
        public NativeHandle(IntPtr handle) { _handle = handle; }
        public IntPtr Handle => _handle;
        public static readonly NativeHandle Zero = default;
        public static implicit operator IntPtr(NativeHandle h) => h._handle;
        public static implicit operator NativeHandle(IntPtr h) => new(h);
        public bool Equals(NativeHandle other) => _handle == other._handle;
        public override bool Equals(object o) => o is NativeHandle h && Equals(h);
        public override int GetHashCode() => _handle.GetHashCode();
        public static bool operator ==(NativeHandle a, NativeHandle b) => a._handle == b._handle;
        public static bool operator !=(NativeHandle a, NativeHandle b) => a._handle != b._handle;
        public override string ToString() => "0x" + _handle.ToString("x");
    }

    public class Selector
    {
        /// <summary>
        /// Only the name is kept. The platform's Selector registers the name with the Objective-C
        /// runtime and exposes a Handle, which this stub lacks.
        /// </summary>
        public Selector(string name) { Name = name; }
        public string Name { get; }
        public override string ToString() => Name;
        public override bool Equals(object o) => o is Selector s && s.Name == Name;
        public override int GetHashCode() => Name.GetHashCode();
    }

    public static class Runtime
    {
        /// <summary>The object behind a handle that the stand-in gave out (NSObject.Handle), or null.</summary>
        public static Foundation.NSObject GetNSObject(NativeHandle handle)
            => Handles.TryGetValue(handle, out var w) && w.TryGetTarget(out var o) ? o : null;

        static readonly System.Collections.Concurrent.ConcurrentDictionary<IntPtr, WeakReference<Foundation.NSObject>> Handles = new();
        static long _lastHandle = 0x1000;

        internal static NativeHandle NewHandle(Foundation.NSObject o)
        {
            var h = (IntPtr)Interlocked.Add(ref _lastHandle, 16);
            Handles[h] = new(o);
            return h;
        }

        static int _installed;

        /// <summary>Maps "/System/Library/Frameworks/X.framework/X" to the C stand-in X.so next to MacOS.dll.</summary>
#pragma warning disable CA2255 // installed before any P/Invoke of the app
        [ModuleInitializer]
        internal static void InstallNativeResolver()
        {
            if (Interlocked.Exchange(ref _installed, 1) == 1) return;
            var dir = Path.GetDirectoryName(typeof(Runtime).Assembly.Location) ?? AppContext.BaseDirectory;
            AssemblyLoadContext.Default.ResolvingUnmanagedDll += (_, name) =>
            {
                var m = Regex.Match(name, @"^/System/Library/Frameworks/(\w+)\.framework/(\w+)$");
                var lib = Path.Combine(dir, m.Groups[1].Value + ".so");
                return m.Success && File.Exists(lib) ? NativeLibrary.Load(lib) : IntPtr.Zero;
            };
        }
    }
}
