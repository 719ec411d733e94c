/*
 * Runs the macOS menu-bar tracker. At launch it merges default settings, a provider source and a
 * read-only JSON deployment file. It then takes an exclusive lock file in the data directory, so a
 * second instance exits, and starts a web host on a Unix domain socket with an Autofac container.
 * The application controller's result decides whether the status-bar icon, a console output window
 * or an error window appears. Every shutdown request goes through ShutdownApplication, which asks
 * the controller to exit; its Exited event calls Terminate, which stops the host and ends the app
 * on the main thread.
 */
using System.Reactive.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using AppKit;
using Autofac;
using Oblatix.ManicTime.Shared;
using Oblatix.ManicTime.Shared.AppSettings;
using Oblatix.ManicTime.Shared.ConsoleWriting;
using Oblatix.ManicTime.Shared.Ipc;
using Oblatix.ManicTime.Shared.Logging;
using Oblatix.ManicTime.Shared.StartupServices;
using Oblatix.ManicTime.Shared.SystemInformation;
using Foundation;
using ManicTime.Client.ApplicationControlling;
using ManicTime.Client.Tracker.Desktop;
using ManicTime.Client.Tracker.ScheduledTracking;
using ManicTime.Client.Web;
using ManicTime.Client.Web.Startup;
using ManicTime.Client.Web.Tray;
using ManicTime.Mac;
using ManicTime.Mac.AppSettings;
using ManicTime.Mac.StartupServices;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
namespace ManicTime.Client.Tracker.Mac;

/// <summary>
/// Registering under this name exposes the class to the Objective-C runtime, so the interface file
/// can bind it and its outlets.
/// </summary>
[Register("AppDelegate")]
public class AppDelegate : NSApplicationDelegate
{
    /// <summary>
    /// Stays null until Initialize builds the host, which is why ShowErrorWindowOrShutdown reads it
    /// with a null-conditional.
    /// </summary>
    public static IServiceProvider Services => _services;
    private WebApplication _app;
    
    /// <summary>
    /// AppKit's variable-length value, so the status item sizes itself to its content.
    /// </summary>
    private const int NSVariableStatusItemLength = -1;
    /// <summary>
    /// Captured at launch so that continuations and observers running on other threads can post
    /// AppKit work back to the main thread; Terminate checks it for null.
    /// </summary>
    private SynchronizationContext _mainSynchronizationContext;
    private NSStatusItem _statusBar;
    private IApplicationController _applicationController;
    private static IServiceProvider _services;
    /// <summary>
    /// Static so the exclusive lock stream stays referenced and open for the whole process; it is
    /// not closed here, so the lock lasts until the process ends.
    /// </summary>
    private static FileStream _dataDirLock;
    private IDisposable _trayIconSubscription;
    private IDisposable _offTheRecordChangedSubscription;

    public AppDelegate()
    {
        AppDomain.CurrentDomain.UnhandledException += AppDomain_CurrentDomain_UnhandledException;
        // Unobserved task exceptions are only logged, not rethrown.
        TaskScheduler.UnobservedTaskException += (_, e) => ApplicationLog.WriteError(e.Exception);
    }

    public override void DidFinishLaunching(Foundation.NSNotification notification)
    {
        Initialize();
    }

    public override NSApplicationTerminateReply ApplicationShouldTerminate(AppKit.NSApplication sender)
    {
        ApplicationLog.WriteInfo("OsX Shutting down. Start terminate...");
        
        ShutdownApplication();

        ApplicationLog.WriteInfo("OsX Shutting down. End terminate...");

        // AppKit terminates as soon as this returns, after ShutdownApplication has started the
        // exit.
        return NSApplicationTerminateReply.Now;
    }

    private void Initialize()
    {
        GlobalAppSettings appSettings;
        try
        {
            // Console output is kept in memory so OnShowOutputWindow can later hand the same
            // object, cast back to this type, to the console window.
            ConsoleWriter.Output = new MemoryConsoleWriterOutput();
            
            appSettings = new GlobalAppSettings();
            appSettings.SetMacClientDefaults();
            // The provider is passed as a delegate, so it is invoked only when the settings ask
            // for it.
            appSettings.AddWebClientSources(() => new Rd().G());
            

            try
            {
                // The file is looked up three directories above Paths.ApplicationDir and added as
                // a read-only source after the defaults.
                var configFile = new FileSettingsSource(Path.Combine(Paths.ApplicationDir + "/../../../", "ManicTimeTrackerSettings.json"), false, true);
                appSettings.AddReadOnlySource(configFile);
            }
            catch (Exception)
            {
                // The modal alert blocks until dismissed; the rethrow then reaches the outer
                // catch, which logs and terminates.
                NSAlert alert = new NSAlert();
                alert.MessageText = "Failed to load deployment file!";
                alert.RunModal();
                
                throw;
            }
        }
        catch (Exception ex)
        {
            ApplicationLog.WriteError(ex);
            NSApplication.SharedApplication.Terminate(NSApplication.SharedApplication);
            // Rethrowing after Terminate keeps the rest of Initialize from running with incomplete
            // settings.
            throw;
        }

        try
        {
            _mainSynchronizationContext = SynchronizationContext.Current!;

            // The startup provider is disposed when this try block ends; only the file logger
            // taken from it is passed on to container registration.
            using var startupServiceProvider = WebClientStartupHandler.OnAppSettingsInitialized(appSettings);
            
            var fileLogger = startupServiceProvider.GetRequiredService<FileLoggerWriter>();
        
            // Data dir can be created now - other directories should be done in configure services
            var dataDir = appSettings.GetSnapshot().DataDir();
            Directory.CreateDirectory(dataDir);

            // Try acquire lock
            try
            {
                // FileShare.None makes this open fail with IOException while another process holds
                // the file, which is how a running instance is detected.
                _dataDirLock = new FileStream(Path.Combine(dataDir, "ManicTimeTracker.lock"), FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None);
            }
            catch (IOException)
            {
                ApplicationLog.WriteInfo("ManicTime Tracker instance already exists.");
                // The second instance leaves with exit code 0, so a duplicate launch is not
                // treated as an error.
                Environment.Exit(0);
            }

            var socketPath = IpcDomainSocketsPath.GetDefault();
            var builder = DesktopClientApplication.CreateBuilderWithUnixSocket(socketPath);

            builder.Host.ConfigureContainer<ContainerBuilder>((_, containerBuilder) =>
            {
                containerBuilder.RegisterMacClient(appSettings, fileLogger);

                containerBuilder.RegisterAssemblyModules(System.Reflection.Assembly.GetExecutingAssembly());
                
                // Only an explicit true picks the fake plugins; false, null or a missing key
                // registers the real ones.
                if (appSettings.GetSnapshot().Get<bool?>("fakePlugin.enabled") == true)
                {
                    containerBuilder.RegisterModule<Plugins.Mac.FakeMacPluginsModule>();
                }
                else
                {
                    containerBuilder.RegisterModule<Plugins.Mac.MacPluginsModule>();
                }
            });
            
            // The container callback above runs during Build.
            _app = builder.Build();
            
            _app.UseDesktopClient();
            
            _services = _app.Services;
            var logger = _services.GetRequiredService<ILoggerFactory>().CreateLogger("AppDelegate");

            _services.OnServicesConfigured();
            
            _applicationController = Services.GetRequiredService<IApplicationController>();
            _services.GetRequiredService<IStartupServiceRegistry>().AddMacClientServices();
            
            // This is the second half of the shutdown path: ShutdownApplication calls ExitAsync,
            // and the controller raises Exited when it finishes.
            _applicationController.Exited += (_, _) => Terminate();
            
            // Resolved here so the continuation below can ask it whether the tray icon is shown.
            TrayIconService trayIconService = Services.GetRequiredService<TrayIconService>();

            // Blocks the launch thread until the host is listening on the socket.
            _app.StartAsync().Wait();
            
            logger.LogInformation("Listening on unix socket '{socketPath}'", socketPath);
            
            // If the host stops on its own, the regular shutdown path runs on the thread pool.
            _app.Lifetime.ApplicationStopping.Register(() => Task.Run(ShutdownApplication));
            
            // Outcomes: an exception leads to the error window or shutdown; false opens the output
            // window; true builds the tray UI. Result is read only after Exception was checked, so
            // it does not rethrow. The continuation runs on the main thread's context.
            _applicationController.RunAsync(SystemInfo.Current.CommandLineArguments)
                .ContinueWith(task =>
                {
                    bool showTrayIcon = trayIconService.ShouldShowTrayIcon();
                    if (task.Exception != null)
                        ShowErrorWindowOrShutdown(showTrayIcon, task.Exception);
                    else if (!task.Result)
                        OnShowOutputWindow(showTrayIcon);
                    else
                    {
                        try
                        {
                            InitUI();
                        }
                        catch (Exception ex)
                        {
                            // A failed UI setup is only logged; the host and controller keep
                            // running without a status item.
                            ApplicationLog.WriteError(ex);
                        }
                    }
                }, TaskScheduler.FromCurrentSynchronizationContext());
                
            // Quit events raised anywhere in the app join the same shutdown path.
            Services.GetRequiredService<IObservable<QuitRequestedEvent>>().Subscribe(OnQuitRequested);
        }
        catch (Exception ex)
        {
            ApplicationLog.WriteError(ex);
            // Uses the snapshot-based static check because the service container may not exist
            // when startup fails.
            ShowErrorWindowOrShutdown(TrayIconService.ShouldShowTrayIcon(appSettings.GetSnapshot()),  ex);
        }
    }

    private NSMenuItem _offTheRecord;

    /// <summary>
    /// Connected by the interface file when it loads.
    /// </summary>
    [Outlet]
    NSMenuItem OffTheRecord {
        get { return _offTheRecord; }
        set { _offTheRecord = value; }
    }

    private NSMenuItem _runAtStartup;

    [Outlet]
    NSMenuItem RunAtStartup {
        get { return _runAtStartup; }
        set { _runAtStartup = value; }
    }

    private NSMenu _statusMenu;

    [Outlet]
    NSMenu StatusMenu {
        get { return _statusMenu; }
        set { _statusMenu = value; }
    }

    /// <summary>
    /// Each outlet is disposed and cleared, and the null checks let this run more than once.
    /// </summary>
    private void ReleaseDesignerOutlets()
    {
        if (OffTheRecord != null) {
            OffTheRecord.Dispose ();
            OffTheRecord = null;
        }

        if (RunAtStartup != null) {
            RunAtStartup.Dispose ();
            RunAtStartup = null;
        }

        if (StatusMenu != null) {
            StatusMenu.Dispose ();
            StatusMenu = null;
        }
    }

    
    private void InitUI()
    {
        // Runs on the main thread, because it is called from the continuation scheduled on the
        // main context.
        _statusBar = NSStatusBar.SystemStatusBar.CreateStatusItem(NSVariableStatusItemLength);
        
        TrayIconService trayIconService = Services.GetRequiredService<TrayIconService>();
        _trayIconSubscription = trayIconService.Observe().SafeSubscribe(OnShowTrayIconChanged);
            
        OffTheRecordStateUpdater offTheRecordStateUpdater = Services.GetRequiredService<OffTheRecordStateUpdater>();
        // Updates are moved to the task pool, so RefreshStatusBarIcon loads the image there and
        // posts only the assignment to the main thread.
        _offTheRecordChangedSubscription = offTheRecordStateUpdater
            .Observe()
            .ObserveOn(Schedulers.TaskPool)
            .SafeSubscribe(OnOffTheRecordChanged);

        var menuPopupController = Services.GetRequiredService<MainMenuPopupController>();
        // Attaches the main menu popup to the status item's button.
        MainMenuPopupService.Initialize(_statusBar.Button, menuPopupController);
    }

    private void OnShowTrayIconChanged(bool showTrayIcon)
    {
        // The observable may fire on any thread, while AppKit views must be changed on the main
        // thread.
        _mainSynchronizationContext.Post(_ => _statusBar.Visible = showTrayIcon, null);
    }
    
    private void AppDomain_CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
    {
        // The cast assumes the thrown object is an Exception.
        ApplicationLog.WriteError((Exception)e.ExceptionObject);
    }
    
    private void OnShowOutputWindow(bool showTrayIcon)
    {
        _mainSynchronizationContext.Post(_ =>
        {
            bool showed = false;
            try
            {
                // With the tray icon hidden no window is shown, and the app shuts down instead of
                // running with no visible UI.
                if (showTrayIcon)
                {
                    var consoleViewController = Services.GetRequiredService<ConsoleViewController>();
                    // This cast works only because Initialize set the output to a
                    // MemoryConsoleWriterOutput.
                    consoleViewController.ConsoleWriterOutput = (MemoryConsoleWriterOutput)ConsoleWriter.Output;
                    consoleViewController.Window.Level = NSWindowLevel.Floating;
                    consoleViewController.Window.MakeKeyAndOrderFront(NSApplication.SharedApplication);
                    consoleViewController.Window.Center();
                    showed = true;
                }
            }
            catch (Exception ex)
            {
                ApplicationLog.WriteError(ex);
            }

            if (!showed)
                ShutdownApplication();
        }, null);
    }

    static string GetOrCreateDataDir(GlobalAppSettings appSettings)
    {
        // Returns the configured data directory, creating it first if it is missing.
        var dataDir = appSettings.GetSnapshot().DataDir();
        if (!Directory.Exists(dataDir)) Directory.CreateDirectory(dataDir);
        return dataDir;
    }

    private void OnOffTheRecordChanged(ScheduledOffTheRecordStateChanged stateChanged)
    {
        RefreshStatusBarIcon(stateChanged.IsOffTheRecord);
    }
    
    

    private void RefreshStatusBarIcon(bool isOff)
    {
        // isOff true selects the off-the-record logo; otherwise the normal one.
        NSImage statusBarImage = !isOff
            ? new NSImage(NSBundle.MainBundle.PathForResource("mt-logo-16", "svg"))
            : new NSImage(NSBundle.MainBundle.PathForResource("mt-logo-16-off-the-record", "svg"));
        // As a template image, macOS tints the icon to match the menu bar's appearance.
        statusBarImage.Template = true;
        
        _mainSynchronizationContext.Post(_ => _statusBar.Button.Image = statusBarImage, null);
    }
    
    private void OnQuitRequested(QuitRequestedEvent e)
    {
        ApplicationLog.WriteInfo("Quit requested");
        ShutdownApplication();
    }
    
    private void ShowErrorWindowOrShutdown(bool showTrayIcon, Exception exception)
    {
        // Logged before posting, so the error is recorded even if the window cannot be shown.
        ApplicationLog.WriteError(exception);
        
        _mainSynchronizationContext.Post(_ =>
        {
            bool showed = false;
            try
            {
                // Without services (the start failed before they were built) there is no error
                // window, so the app shuts down.
                if (showTrayIcon && Services?.GetService<ErrorService>() is { } errorService)
                {
                    errorService.ShowError(exception, true);
                    
                    showed = true;
                }
            }
            catch (Exception ex)
            {
                ApplicationLog.WriteError(ex);
            }

            if (!showed)
                ShutdownApplication();
        }, null);
    }

    private void ShutdownApplication()
    {
        // Subscriptions are disposed first so no further status-bar updates are posted during
        // teardown.
        _trayIconSubscription?.Dispose();
        _offTheRecordChangedSubscription?.Dispose();
        
        // Without a controller (startup failed before it was resolved) there is no Exited event to
        // wait for, so termination happens directly.
        if (_applicationController != null)
            _applicationController.ExitAsync();
        else
            Terminate();
    }
    
    private void Terminate()
    {
        // Not a good idea to rely on _app.Lifetime.ApplicationStopping on MacOS
        // since it does not allow waiting for cleanup to complete, and the OS can silently kill the process during shutdown.
        try
        {
            _app?.StopAsync().Wait();
            _app?.DisposeAsync().AsTask().Wait();
        }
        catch (Exception ex)
        {
            // Host stop or dispose failures are logged, and the app is still terminated below.
            ApplicationLog.WriteError(ex);
        }
        
        // Terminate can run on a thread-pool thread, so the AppKit terminate call is posted to the
        // main thread, and its exceptions are swallowed.
        if (_mainSynchronizationContext != null)
        {
            _mainSynchronizationContext.Post(_ =>
            {
                try
                {
                    NSApplication.SharedApplication.Terminate(NSApplication.SharedApplication);
                } catch { }
            }, null);
        }
    }
    
}
