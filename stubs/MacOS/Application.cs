// Part of the macOS stand-in: NSApplication and its main-thread loop.
// The stand-in replaces Apple's AppKit, Foundation, ObjCRuntime, CoreGraphics, CoreFoundation and WebKit so that the app runs
// on Linux: only the members the app calls, holding plain values; nothing is drawn. Its log is Console.Error.
using System.Collections.Concurrent;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using Foundation;
using ObjCRuntime;

namespace AppKit
{
    public enum NSApplicationTerminateReply : ulong { Cancel = 0, Now = 1, Later = 2 }

    public class NSApplicationDelegate : NSObject
    {
        public virtual void DidFinishLaunching(NSNotification notification) { }
        public virtual NSApplicationTerminateReply ApplicationShouldTerminate(NSApplication sender) => NSApplicationTerminateReply.Now;
    }

    public class NSApplication : NSResponder
    {
        sealed class MainThreadContext : SynchronizationContext
        {
            public override void Post(SendOrPostCallback d, object state) => NSApplication.Post(() => d(state));
            public override void Send(SendOrPostCallback d, object state) => RunOnMain(() => d(state));
            public override SynchronizationContext CreateCopy() => this;
        }

        static readonly BlockingCollection<Action> Queue = new();
        static readonly MainThreadContext Context = new();
        static Thread _mainThread;
        static volatile bool _running, _stopping;
        static PosixSignalRegistration[] _signals;

        NSApplication() { }

        public static NSApplication SharedApplication { get; } = new();
        public NSApplicationDelegate Delegate { get; set; }
        public bool Active { get; private set; }
        /// <summary>The windows on screen, front to back.</summary>
        public NSWindow[] Windows => NSWindow.OnScreen.ToArray();
        public NSWindow KeyWindow { get; internal set; }

        /// <summary>Makes the calling thread the main thread (with its SynchronizationContext) and hooks SIGINT/SIGTERM.</summary>
        public static void Init()
        {
            if (_mainThread != null) return;
            Runtime.InstallNativeResolver();
            _mainThread = Thread.CurrentThread;
            SynchronizationContext.SetSynchronizationContext(Context);
            _signals = [PosixSignalRegistration.Create(PosixSignal.SIGINT, OnSignal), PosixSignalRegistration.Create(PosixSignal.SIGTERM, OnSignal)];
        }

        /// <summary>As a logout does: the delegate is asked on the main thread, and the loop ends if it agrees.</summary>
        static void OnSignal(PosixSignalContext context)
        {
            if (!_running) return;
            context.Cancel = true;
            Log($"{context.Signal}: asking the application to terminate");
            Post(() => SharedApplication.Terminate(SharedApplication));
        }

        /// <summary>Creates the entry assembly's [Register("AppDelegate")] class as the delegate, runs the main loop until Terminate, then exits the process.</summary>
        public static void Main(string[] args)
        {
            Init();
            _mainThread = Thread.CurrentThread;
            SynchronizationContext.SetSynchronizationContext(Context);
            Type[] types;
            try { types = Assembly.GetEntryAssembly()?.GetTypes() ?? []; }
            catch (ReflectionTypeLoadException e) { types = e.Types.Where(t => t != null).ToArray()!; }
            var type = types.FirstOrDefault(t => t.GetCustomAttribute<RegisterAttribute>(false)?.Name == "AppDelegate");
            _running = true;
            if (type != null) SharedApplication.Delegate = (NSApplicationDelegate)Activator.CreateInstance(type, true);
            Post(() => SharedApplication.Delegate?.DidFinishLaunching(new NSNotification("NSApplicationDidFinishLaunchingNotification", SharedApplication)));
            StandInUser.ReadCommands();
            while (!_stopping)
            {
                var action = Queue.Take();
                try { action(); }
                catch (Exception e) { Log("exception on the main thread: " + e); }
            }
            _running = false;
            Log("terminated");
            Environment.Exit(0);
        }

        public void Terminate(NSObject sender)
        {
            if ((Delegate?.ApplicationShouldTerminate(this) ?? NSApplicationTerminateReply.Now) != NSApplicationTerminateReply.Now) return;
            _stopping = true;
            Queue.Add(() => { });
        }

        public void ActivateIgnoringOtherApps(bool flag) => Active = true;

        /// <summary>Calls the target's [Export]/[Action] method for the selector (a target without one throws, as an unrecognized
        /// selector does); without a target, the key window's controller, the key window, the delegate and the application are tried.</summary>
        public bool SendAction(Selector theAction, NSObject theTarget, NSObject sender)
        {
            if (theTarget != null)
                return Dispatch(theTarget, theAction.Name, sender) ? true
                    : throw new InvalidOperationException($"-[{theTarget.GetType().Name} {theAction.Name}]: unrecognized selector sent to instance");
            NSObject[] chain = [KeyWindow?.WindowController, KeyWindow, Delegate, this];
            return chain.Any(t => t != null && Dispatch(t, theAction.Name, sender));
        }

        internal static bool Dispatch(object target, string selector, NSObject sender)
        {
            for (var t = target.GetType(); t != null; t = t.BaseType)
                foreach (var m in t.GetMethods(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
                {
                    if (m.GetCustomAttribute<ExportAttribute>()?.Selector != selector) continue;
                    try { m.Invoke(m.IsStatic ? null : target, m.GetParameters().Length == 0 ? null : [sender]); }
                    catch (TargetInvocationException e) { ExceptionDispatchInfo.Capture(e.InnerException!).Throw(); }
                    return true;
                }
            return false;
        }

        internal static bool IsMainThread => Thread.CurrentThread == _mainThread;

        internal static void Post(Action action) => Queue.Add(action);

        /// <summary>Later on the main thread when the loop runs (as a sheet's answer comes), else now.</summary>
        internal static void Later(Action action)
        {
            if (_running) Post(action);
            else action();
        }

        /// <summary>Runs inline on the main thread or when no loop runs; otherwise waits for the loop to run it.</summary>
        internal static void RunOnMain(Action action)
        {
            if (!_running || IsMainThread)
            {
                action();
                return;
            }
            using var done = new ManualResetEventSlim();
            ExceptionDispatchInfo error = null;
            Queue.Add(() =>
            {
                try { action(); }
                catch (Exception e) { error = ExceptionDispatchInfo.Capture(e); }
                finally { done.Set(); }
            });
            done.Wait();
            error?.Throw();
        }

        /// <summary>The stand-in's log.</summary>
        internal static void Log(string message) => Console.Error.WriteLine("[macOS stand-in] " + message);
    }
}
