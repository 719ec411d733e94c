/*
 * Lets the user pick which server timelines, and whether screenshots, get published, as a macOS
 * configuration-wizard page. ConfigureAsync must run first: it fetches preferences from the
 * configuration service, which ViewWillAppear and ConfirmAsync later read. ViewWillAppear builds
 * one switch per available timeline, plus a screenshots switch, and gives the tags timeline a gray
 * merge warning. That warning follows its switch through RefreshTagMergeWarning. ConfirmAsync
 * hands the chosen timelines and the screenshots flag back to the service. The
 * configure-connection button instead clicks the wizard's cancel command with an EditServer
 * response.
 */
using Oblatix.ManicTime.Shared.Helpers;
using ManicTime.Client.ConfigurationWizard.Configuration.ConfigurationState;
using ManicTime.Client.ConfigurationWizard.Configuration.ConfigurationWizard;
using ManicTime.Client.ConfigurationWizard.PublishSettingsView;
using ManicTime.Client.Synchronization;
using ManicTime.Client.Tracker.ConfigurationWizard.Configuration;
using Oblatix.ManicTime.Shared.Timelines.ChangeLogs.Schema;

namespace ManicTime.Mac.ConfigurationWizard.PublishSettingsView;

public partial class PublishSettingsViewController : NSViewController, IPublishSettingsConfigurationView, IConfigurationViewCommandInvoker, IOverrideResponseAction
{
    /// <summary>
    /// Set only by the service-taking constructor; the two framework constructors leave it unset,
    /// and ConfigureAsync depends on it.
    /// </summary>
    private readonly ConfigurationService _configurationService;
    /// <summary>
    /// Assigned in ConfigureAsync and read by ViewWillAppear and ConfirmAsync, so ConfigureAsync
    /// has to complete before either runs.
    /// </summary>
    private PublishSettingsViewPreferences _preferences;
    
    /// <summary>
    /// Pairs each available timeline with its switch, in preference order; GetUiSettings and
    /// RefreshTagMergeWarning read the switch states from here.
    /// </summary>
    private List<(SettingsServerTimeline timeline, NSButton switchControl)> _timelineList;
    private NSButton _publishScreenshotsButton;
    /// <summary>
    /// Stays null until SetInvokeCommands supplies it; while null, the configure-connection button
    /// does nothing because of the null-conditional call.
    /// </summary>
    private Action<Action<NSButton>> _invokeCancelCommand;

    private NSTextField _tagMergeWarning;
    /// <summary>
    /// Copied from preferences on each appearance; when false, the merge warning stays hidden
    /// whatever the tags switch shows.
    /// </summary>
    private bool _showTagMergeWarningIfSendingTags;

    public PublishSettingsViewController(IntPtr handle): base(handle)
    {
        Initialize();
    }

    [Export("initWithCoder:")]
    public PublishSettingsViewController(NSCoder coder) : base(coder)
    {
        Initialize();
    }
    
    public PublishSettingsViewController(ConfigurationService configurationService) : base("PublishSettingsView", NSBundle.MainBundle)
    {
        _configurationService = configurationService;
        Initialize();
    }

    public override void ViewWillAppear()
    {
        base.ViewWillAppear();

        _showTagMergeWarningIfSendingTags = _preferences.ShowTagMergeWarning;

        // Rebuilt on every appearance, in place of the stack before, so GetUiSettings reads only
        // the switches created by the latest layout.
        _timelineList = new List<(SettingsServerTimeline, NSButton)>();
        // Clearing old subviews keeps repeated appearances from stacking duplicate switch columns.
        contentViewTimelines.Subviews.Each(v => v.RemoveFromSuperview());
        
        var stackPanel = new NSStackView(contentViewTimelines.Bounds)
        {
            Orientation = NSUserInterfaceLayoutOrientation.Vertical
        };

        _preferences.AvailableTimelines.Each(timeline =>
        {
            // Falls back to the raw schema name when no display name is known.
            var schemaDisplayName = ChangeLogSchemas.GetDisplayName(timeline.SchemaName) ?? timeline.SchemaName;
            // A switch starts on when its schema name appears in PublishTimelineTypes;
            // "manictime/tags" matches "ManicTime/Tags".
            var checked_ = _preferences.PublishTimelineTypes.Contains(timeline.SchemaName, StringComparer.OrdinalIgnoreCase);
            var enabled = _preferences.CanUpdateTimelines;
            
            // The tags row wraps the switch and warning label in a horizontal stack, but the
            // switch itself is still what gets returned and stored in _timelineList.
            var button = timeline.SchemaName.EqualsIgnoringCase("ManicTime/Tags") 
                ? CreateAndAttachButton(schemaDisplayName, checked_, enabled, true, view =>
                {
                    var subStackPanel = new NSStackView(contentViewTimelines.Bounds)
                    {
                        Orientation = NSUserInterfaceLayoutOrientation.Horizontal
                    };
                    subStackPanel.AddView(view, NSStackViewGravity.Leading);

                    _tagMergeWarning = new NSTextField()
                    {
                        StringValue = "Your tags will be merged with tags from the server",
                        Editable = false, 
                        Selectable = false,
                        Bordered = false,
                        DrawsBackground = false,
                        TextColor = NSColor.Gray
                    };
                    subStackPanel.AddView(_tagMergeWarning, NSStackViewGravity.Leading);
                    
                    return subStackPanel;
                })
                : CreateAndAttachButton(schemaDisplayName, checked_, enabled, true);

            
            _timelineList.Add((timeline, button));
        });
        
        // Kept out of _timelineList, so GetUiSettings reads it separately; ShowPublishScreenshots
        // controls whether the row is visible at all.
        _publishScreenshotsButton = CreateAndAttachButton("Screenshots", _preferences.PublishScreenshots, _preferences.CanUpdatePublishScreenshots, _preferences.ShowPublishScreenshots);
        
        contentViewTimelines.AddSubview(stackPanel);

        // Subscribed on every appearance and removed in ViewWillDisappear, so each click raises
        // the handler only once.
        btnConfigureConnection.Activated += BtnConfigureConnectionOnActivated;
        btnConfigureConnection.Hidden = !_preferences.ShowEditServerCommands;

        // Sets the warning's initial visibility from the switches' starting states.
        RefreshTagMergeWarning();
        return;

        NSButton CreateAndAttachButton(
            string label, bool checked_, bool enabled, bool show, Func<NSView, NSView>? viewDecorator = null)
        {
            var button = new NSButton(new CGRect(0, 0, 75, 35))
            {
                Title = label
            };
            button.SetButtonType(NSButtonType.Switch);
            button.State = checked_ ? NSCellStateValue.On : NSCellStateValue.Off;
            button.Enabled = enabled;
            
            button.Activated += SwitchViewOnActivated;

            // When a decorator is given, the returned container is hidden, added and constrained
            // in place of the bare switch, so hiding hides the whole row.
            NSView? coreView = viewDecorator?.Invoke(button) ?? button;
            coreView.Hidden = !show;
            stackPanel.AddView(coreView, NSStackViewGravity.Leading);

            // Pins every row to the stack's leading edge so the switches line up on the left.
            coreView
                .LeadingAnchor
                .ConstraintEqualTo(stackPanel.LeadingAnchor)
                .Active = true;

            return button;
        }
    }

    public override void ViewWillDisappear()
    {
        btnConfigureConnection.Activated -= BtnConfigureConnectionOnActivated;
        
        base.ViewWillDisappear();
    }
    
    /// <summary>
    /// Callable from any thread: InvokeOnMainThread waits for the delegate, so both locals are
    /// filled before the tuple is returned. With three timeline switches and two on, the array
    /// holds those two timelines.
    /// </summary>
    public (SettingsServerTimeline[] timelines, bool publishScreenshots) GetUiSettings()
    {
        SettingsServerTimeline[] timelines = null;
        var publishScreenshots = false;
        InvokeOnMainThread(() =>
        {
            timelines = _timelineList
                .Where(a => a.switchControl.State == NSCellStateValue.On)
                .Select(a => a.timeline)
                .ToArray();
            publishScreenshots = _publishScreenshotsButton.State == NSCellStateValue.On;
        });
        return (timelines, publishScreenshots);
    }

    /// <summary>
    /// Every switch, screenshots included, triggers a refresh; only the tags switch state matters
    /// to the result.
    /// </summary>
    private void SwitchViewOnActivated(object sender, EventArgs e)
    {
        RefreshTagMergeWarning();
    }
    
    private void RefreshTagMergeWarning()
    {
        InvokeOnMainThread(() =>
        {
            // Single throws when no "ManicTime/Tags" timeline, or more than one, is in the list,
            // so this page expects exactly one tags timeline among the available ones. The match
            // ignores case, as the button decoration above does.
            var showWarning = _showTagMergeWarningIfSendingTags &&
                              _timelineList.Single(a => a.timeline.SchemaName.EqualsIgnoringCase("ManicTime/Tags")).switchControl.State ==
                              NSCellStateValue.On;

            _tagMergeWarning.Hidden = !showWarning;
        });
    }

    private void Initialize()
    {
    }

    public new PublishSettingsView View => (PublishSettingsView)base.View;

    /// <summary>
    /// Stores the page's preferences before deciding anything; when Skip is set, the wizard is told
    /// to skip the page and the view is never built.
    /// </summary>
    public async Task<ViewConfigurationResult> ConfigureAsync(
        ConfigurationState state, CancellationToken cancellationToken)
    {
        var (configurationState, configurationButtons, configurationResponseAction) = await _configurationService
            .ConfigurePublishSettingsViewAsync(state, cancellationToken)
            .ConfigureAwait(false);

        _preferences = configurationState.PublishSettingsViewPreferences;
        if (_preferences.Skip)
        {
            return ViewConfigurationResult.Skip;
        }

        return ViewConfigurationResult
            .LoadWithConfiguration(configurationButtons, configurationResponseAction);
    }


    public Task<ConfigurationState> ConfirmAsync(ConfigurationState state, CancellationToken cancellationToken)
    {
        SettingsServerTimeline[] timeLines;
        bool publishScreenshots;
        
        // A skipped page never created switches, so the selection is rebuilt from preferences. For
        // example, with Apps and Tags available and PublishTimelineTypes holding "manictime/tags",
        // only Tags is returned.
        if (!_preferences.Skip)
        {
            (timeLines, publishScreenshots) = GetUiSettings();
        }
        else
        {
            timeLines = _preferences.AvailableTimelines
                .Where(a => _preferences.PublishTimelineTypes.Contains(a.SchemaName, StringComparer.OrdinalIgnoreCase))
                .ToArray();
            
            publishScreenshots = _preferences.PublishScreenshots;
        }

        var confirmedState = _configurationService
            .ConfirmPublishSettingsView(state, timeLines, publishScreenshots, false);
        
        return Task.FromResult(confirmedState);
    }

    private void BtnConfigureConnectionOnActivated(object sender, EventArgs e)
    {
        // CustomResponseAction is set before the cancel button is clicked, so it is already
        // EditServer when the wizard handles that click.
        _invokeCancelCommand?.Invoke(button =>
        {
            CustomResponseAction = ConfigurationResponseAction.EditServer;
            button.PerformClick(this);
        });
    }

    /// <summary>
    /// Only the cancel invoker is kept; the other callbacks and the cancel event are ignored by
    /// this page.
    /// </summary>
    public void SetInvokeCommands(Action<bool> setIsRefreshing, ref EventHandler onTaskCancel, Action<Action<NSButton>> invokeNextCommand, Action<Action<NSButton>> invokeCancelCommand)
    {
        _invokeCancelCommand = invokeCancelCommand;
    }

    /// <summary>
    /// False leaves the wizard's own Next behavior in place for this page.
    /// </summary>
    public bool OverridesNextCommand => false;
    public ConfigurationResponseAction? CustomResponseAction { get; private set; }
}
