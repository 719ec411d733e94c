/*
 * Creates one window controller per type from registered factories, and reuses it while its window
 * is open. When the window closes, the controller is disposed and forgotten, so the next Show
 * builds a new one.
 */
using System.Collections.Generic;
using System.Linq;
using System;
using System.Diagnostics.CodeAnalysis;
using AppKit;
using Foundation;

namespace ManicTime.Mac;

public class WindowManager
{
    private readonly Dictionary<Type, NSWindowController> _controllers = new();
    private readonly Dictionary<Type, Func<NSWindowController>> _controllerFactories;

    public WindowManager(
        IEnumerable<Func<NSWindowController>> controllerFactories)
    {
        // Each factory is keyed by the runtime generic argument of its delegate type. A delegate
        // created as Func<FooController> is keyed by FooController. Two factories with the same
        // argument make ToDictionary throw.
        _controllerFactories = controllerFactories.ToDictionary(
            a => a.GetType().GenericTypeArguments.First(),
            a => a);
    }

    /// <summary>
    /// T must equal a factory's key exactly; otherwise Show throws InvalidOperationException.
    /// </summary>
    public void Show<T>(NSObject sender)
    {
        var type = typeof(T);
        if (_controllers.TryGetValue(type, out var controller) == false)
        {
            if (_controllerFactories.TryGetValue(type, out var controllerFactory) == false)
            {
                throw new InvalidOperationException($"Controller factory for type {type} not found");
            }

            controller = controllerFactory();
            _controllers.Add(type, controller);

            // The close handler drops the cached entry, so a closed window's disposed controller
            // is never reused.
            controller.Window.WillClose += (s,e) =>
            {
                controller.Dispose();
                _controllers.Remove(type);
            };
        }

        // Activating the application brings the shown window to the front.
        NSApplication.SharedApplication.ActivateIgnoringOtherApps(true);
        controller.ShowWindow(sender);
    }
}
