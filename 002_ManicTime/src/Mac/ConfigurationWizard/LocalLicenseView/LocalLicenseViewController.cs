/*
 * Runs a macOS setup-wizard page where the user picks a trial or professional license, or types a
 * professional name and key. ConfigureAsync asks the configuration service for this page's
 * preferences. It either skips the page and keeps a predetermined license, or stores the
 * preferences that ViewWillAppear later reads, so it must run before the view appears.
 * ViewWillAppear sets up the controls, and the radio handlers record the chosen type in
 * _selectedLicenseType. ConfirmAsync reads that type and the text fields, builds a license and
 * hands it back to the service.
 */
using AppKit;
using Client = ManicTime.Client;
using Configuration = ManicTime.Client.ConfigurationWizard.Configuration;
using Foundation;
using ManicTime.Client.ConfigurationWizard.LocalLicenseView;
using ClientLicensing = ManicTime.Client.Licensing;
using TrackerWizard = ManicTime.Client.Tracker.ConfigurationWizard;

namespace ManicTime.Mac.ConfigurationWizard.LocalLicenseView;

[Register("LocalLicenseViewController")]
public class LocalLicenseViewController:
  NSViewController,
  ILocalLicenseConfigurationView
{
  /// <summary>
  /// Only the third constructor assigns these two fields. A controller built from a handle or a
  /// coder leaves them null, and ConfigureAsync and ViewWillAppear then fail on them.
  /// </summary>
  private readonly TrackerWizard.Configuration.ConfigurationService _configurationService;
  private readonly ClientLicensing.ILU _lu;

  #region NSS

  public LocalLicenseViewController(IntPtr handle):
    base(handle)
  {
    Initialize();
  }

  [Export("initWithCoder:")]
  public LocalLicenseViewController(NSCoder coder):
    base(coder)
  {
    Initialize();
  }

  /// <summary>
  /// Loads the "LocalLicenseView" nib from the main bundle.
  /// </summary>
  public LocalLicenseViewController(TrackerWizard.Configuration.ConfigurationService configurationService, ClientLicensing.ILU lu):
    base("LocalLicenseView", NSBundle.MainBundle)
  {
    _configurationService = configurationService;
    _lu = lu;

    Initialize();
  }

  private void Initialize()
  {
  }

  #endregion

  public new LocalLicenseView View => (LocalLicenseView)base.View;

  public override void ViewWillAppear()
  {
    base.ViewWillAppear();

    // Starts in read-only mode with the key row hidden; OnEnterNewProfessionalLicense is what
    // reveals it and makes the name editable.
    labelStatus.Hidden = true;
    tbLicenseName.Editable = false;

    (tbLicenseKey.Hidden, labelLicenseKey.Hidden) = (true, true);
    btnEnterLicense.Hidden = false;
    // Handlers are attached on every appearance and removed in ViewWillDisappear, so showing the
    // page again does not stack duplicate handlers.
    btnEnterLicense.Activated += BtnEnterLicenseOnActivated;

    // Both radio buttons share one selector, so LicenseTypeActivated tells them apart by
    // Identifier.
    rbTrial.Action = rbProfessional.Action = new ObjCRuntime.Selector("licenseType");
    rbTrial.Activated += LicenseTypeActivated;
    rbProfessional.Activated += LicenseTypeActivated;

    tbLicenseName.NextKeyView = tbLicenseKey;
    tbLicenseKey.NextKeyView = tbLicenseName;

    var currentLicense = _preferences.License;
    // With no stored license, a trial license from _lu is used only for display and the days-left
    // checks; currentLicense stays null and drives the default chosen below.
    var validLicense = currentLicense ?? _lu.Create(ClientLicensing.CreateLicense.Trial);

    string? message = null;

    switch (_preferences.Message)
    {
      case LocalLicenseViewPreferences.LocalLicenseMessage.LicenseKeyPresent:
        message = "License is set in deployment file and can't be changed here.";
        break;
      case LocalLicenseViewPreferences.LocalLicenseMessage.LicenseKeyPresentOnServer:
        message = "License is set on server and can't be changed here.";
        break;
      case LocalLicenseViewPreferences.LocalLicenseMessage.NoLicenseConfigured:
        message = "License on the server is not configured.";
        break;
      case LocalLicenseViewPreferences.LocalLicenseMessage.LicenseIsInvalid:
        message = "License on the server is invalid.";
        break;
      case LocalLicenseViewPreferences.LocalLicenseMessage.TrialExpiresInDays:
        message = "Your trial license will soon expire!";
        break;
      case LocalLicenseViewPreferences.LocalLicenseMessage.UpgradeExpired:
        message = "Your license for professional version upgrades has expired. Please renew your license. License is set on the server, you can change it on the server under Administration, License.";
        break;
    }

    if (!String.IsNullOrEmpty(message))
    {
      // The banner takes the status label's frame and is added beside it, not in place of it.
      var banner = new WarningBannerView(labelStatus.Frame)
      {
        AutoresizingMask = labelStatus.AutoresizingMask,
        Text = message
      };

      labelStatus.Superview.AddSubview(banner);

      // Lowers viewBox's Y origin by the label height, e.g. a label 20 high moves a box at Y 100
      // to Y 80; width and height are kept.
      viewBox.Frame = new CoreGraphics.CGRect(viewBox.Frame.X, viewBox.Frame.Y - labelStatus.Frame.Height, viewBox.Frame.Width, viewBox.Frame.Height);
    }

    // License types other than Trial and Professional leave these controls unchanged.
    switch (validLicense.LicenseType)
    {
      case Client.Licensing.LicenseType.Trial:
        rbTrial.StringValue = $"Trial (Days left: {validLicense.TrialDaysLeft})";
        break;
      case Client.Licensing.LicenseType.Professional:
        tbLicenseName.StringValue = validLicense.Name;
        tbLicenseKey.StringValue = validLicense.LicenseKey;
        break;
    }

    rbProfessional.Enabled = tbLicenseKey.Enabled = btnEnterLicense.Enabled = _preferences.CanChangeLicense;
    // Trial stays unselectable once no days are left, e.g. TrialDaysLeft 0 disables it even when
    // the license can be changed.
    rbTrial.Enabled = _preferences.CanChangeLicense && validLicense.TrialDaysLeft > 0;

    // A missing license is treated as Professional, so a fresh install opens on the professional
    // choice.
    var licenseType = currentLicense?.LicenseType ?? Client.Licensing.LicenseType.Professional;

    bool shouldEnterNewLicense = false;
    string? suggestedName = null;

    switch (licenseType)
    {
      // An expired trial (0 days) and any other type, such as Community, fall to the default case,
      // which selects Professional, forces entry mode and rewrites licenseType.
      case Client.Licensing.LicenseType.Trial when validLicense.TrialDaysLeft > 0:
        rbTrial.PerformClick(this);

        shouldEnterNewLicense = true;
        break;
      case Client.Licensing.LicenseType.Professional:
        suggestedName = _preferences.License?.Name;
        // PerformClick raises Activated, whose handler records the selection; OnLicenseTypeSelected
        // below records it again after any entry-mode change.
        rbProfessional.PerformClick(this);
        // Entry mode opens here only when the stored professional license is invalid and may be
        // changed; otherwise the values filled in above stay visible.
        shouldEnterNewLicense = !_preferences.IsLicenseValid && _preferences.CanChangeLicense;
        break;
      default:
        rbProfessional.PerformClick(this);

        shouldEnterNewLicense = true;
        licenseType = Client.Licensing.LicenseType.Professional;
        break;
    }

    // Entering new-license mode clears the key field and replaces the name, overwriting what the
    // earlier switch displayed.
    if (shouldEnterNewLicense)
      OnEnterNewProfessionalLicense(suggestedName);

    // This also sets the final enabled state, overriding the earlier assignment; a trial selection
    // disables the name, key and enter button even when CanChangeLicense is true.
    OnLicenseTypeSelected(licenseType);
  }

  private void LicenseTypeActivated(object sender, EventArgs e)
  {
    // A sender that is not a button, or has an unknown identifier, changes nothing.
    var button = sender as NSButton;
    switch (button?.Identifier)
    {
      case "rb_trial":
        OnLicenseTypeSelected(Client.Licensing.LicenseType.Trial);
        break;
      case "rb_professional":
        OnLicenseTypeSelected(Client.Licensing.LicenseType.Professional);
        break;
    }
  }

  private void BtnEnterLicenseOnActivated(object sender, EventArgs e)
  {
    OnEnterNewProfessionalLicense(_preferences.License?.Name);
  }

  /// <summary>
  /// Name and key are cleared, or the name is prefilled. Focus jumps to the key field only when a
  /// name was suggested, so the user can type the key at once.
  /// </summary>
  private void OnEnterNewProfessionalLicense(string? suggestedName = null)
  {
    tbLicenseName.Editable = true;
    (labelLicenseKey.Hidden, tbLicenseKey.Hidden) = (false, false);
    btnEnterLicense.Hidden = true;
    tbLicenseName.StringValue = suggestedName ?? String.Empty;
    tbLicenseKey.StringValue = String.Empty;

    if (suggestedName != null)
      tbLicenseKey.BecomeFirstResponder();
  }

  private void OnLicenseTypeSelected(Client.Licensing.LicenseType licenseType)
  {
    // Trial disables entry. Professional and Community follow CanChangeLicense. Any other value
    // leaves the enabled states as they were, but is still recorded below.
    switch (licenseType)
    {
      case Client.Licensing.LicenseType.Trial:
        tbLicenseName.Enabled = tbLicenseKey.Enabled = btnEnterLicense.Enabled = false;
        break;
      case Client.Licensing.LicenseType.Professional:
      case Client.Licensing.LicenseType.Community:
        tbLicenseName.Enabled = tbLicenseKey.Enabled = btnEnterLicense.Enabled = _preferences.CanChangeLicense;
        break;
    }

    _selectedLicenseType = licenseType;
  }

  public override void ViewWillDisappear()
  {
    rbTrial.Activated -= LicenseTypeActivated;
    rbProfessional.Activated -= LicenseTypeActivated;
    btnEnterLicense.Activated -= BtnEnterLicenseOnActivated;

    base.ViewWillDisappear();
  }

  /// <summary>
  /// Both branches return already-completed tasks. On skip, _preferences is not assigned, and the
  /// predetermined license is kept for ConfirmAsync instead.
  /// </summary>
  public Task<Configuration.ConfigurationWizard.ViewConfigurationResult> ConfigureAsync(
    Configuration.ConfigurationState.ConfigurationState state, CancellationToken cancellationToken)
  {
    var (newState, buttons, responseAction) = _configurationService.ConfigureLocalLicenseView(state);
    if (newState.LocalLicenseViewPreferences.Skip)
    {
      _predeterminedLicense = newState.LocalLicenseViewPreferences.PredeterminedLicense;

      return Task.FromResult(Configuration.ConfigurationWizard.ViewConfigurationResult.Skip);
    }

    _preferences = newState.LocalLicenseViewPreferences;
    return Task.FromResult(Configuration.ConfigurationWizard.ViewConfigurationResult.LoadWithConfiguration(buttons, responseAction));
  }

  public Task<Configuration.ConfigurationState.ConfigurationState> ConfirmAsync(
    Configuration.ConfigurationState.ConfigurationState state, CancellationToken cancellationToken)
  {
    var (licenseType, name, key) = GetLicenseFromView();

    // A predetermined license from a skipped page takes precedence over anything read from the
    // view.
    var license = _predeterminedLicense != null
      ? GetCreateLicense(_predeterminedLicense.Type, _predeterminedLicense.Name, _predeterminedLicense.Key)
      : GetCreateLicense(licenseType, name, key);
    if (license is null)
      throw new TaskCanceledException(null, null, cancellationToken);

    // A license error shows a message box on the main thread and then cancels, so the caller gets
    // a TaskCanceledException instead of a new state.
    var (newState, licenseError) = _configurationService.ConfirmLocalLicenseView(state, license);
    if (licenseError != null)
    {
      InvokeOnMainThread(() => WindowHelper.ShowMessageBox("Invalid license", LocalLicenseViewHelper.GetLicenseErrorText(licenseError.Value)));
      throw new TaskCanceledException(null, null, cancellationToken);
    }

    return Task.FromResult(newState);
  }

  /// <summary>
  /// The type comes from the field the radio handlers keep; the text is read on the main thread
  /// because AppKit controls belong to it. Both values are trimmed, and they are null if the
  /// outlets are missing.
  /// </summary>
  private (Client.Licensing.LicenseType, string?, string?) GetLicenseFromView()
  {
    var licenseType = _selectedLicenseType;

    string? licenseName = null;
    string? licenseKey = null;

    InvokeOnMainThread(() =>
    {
      licenseName = tbLicenseName?.StringValue?.Trim();
      licenseKey = tbLicenseKey?.StringValue?.Trim();
    });

    return (licenseType, licenseName, licenseKey);
  }

  #region Fields

  /// <summary>
  /// _predeterminedLicense is set only by a skipped ConfigureAsync. _preferences holds null until
  /// ConfigureAsync stores it, so ViewWillAppear and the handlers depend on that call.
  /// _selectedLicenseType is written only by OnLicenseTypeSelected.
  /// </summary>
  private ManicTime.Client.Licensing.CreateLicense? _predeterminedLicense;
  private LocalLicenseViewPreferences _preferences = null!;
  private ManicTime.Client.Licensing.LicenseType _selectedLicenseType;

  #endregion

  /// <summary>
  /// Professional passes the name and key through as given, so trimmed empty strings reach
  /// CreateLicense. Community or any other type throws ArgumentOutOfRangeException, e.g. when a
  /// Community selection is confirmed.
  /// </summary>
  private ManicTime.Client.Licensing.CreateLicense GetCreateLicense(
    Client.Licensing.LicenseType licenseType,
    string? name,
    string? key)
  {
    switch (licenseType)
    {
      case Client.Licensing.LicenseType.Trial:
        return Client.Licensing.CreateLicense.Trial;

      case Client.Licensing.LicenseType.Professional:
        return new Client.Licensing.CreateLicense(licenseType, name!, key!, null);

      default:
        throw new ArgumentOutOfRangeException(nameof(licenseType), licenseType, null);
    }
  }

  #region Outlets

  /// <summary>
  /// These outlets are connected when the nib loads, so ViewWillAppear can use them.
  /// </summary>
  [Outlet]
  private NSButton btnEnterLicense { get; set; }

  [Outlet]
  private global::AppKit.NSTextField labelLicenseKey { get; set; } = null!;

  [Outlet]
  private global::AppKit.NSTextField labelLicenseName { get; set; } = null!;

  [Outlet]
  private global::AppKit.NSTextField labelStatus { get; set; } = null!;

  [Outlet]
  private global::AppKit.NSMatrix mtxLicenseType { get; set; } = null!;

  [Outlet]
  private global::AppKit.NSButton rbProfessional { get; set; } = null!;

  [Outlet]
  private global::AppKit.NSButton rbTrial { get; set; } = null!;

  [Outlet]
  private global::AppKit.NSTextField tbLicenseKey { get; set; } = null!;

  [Outlet]
  private global::AppKit.NSTextField tbLicenseName { get; set; } = null!;

  [Outlet]
  private global::AppKit.NSBox viewBox { get; set; } = null!;

  /// <summary>
  /// Each outlet is disposed and then set to null. The null checks let a second call pass without
  /// disposing anything twice.
  /// </summary>
  private void ReleaseDesignerOutlets()
  {
    if (btnEnterLicense != null)
    {
      btnEnterLicense.Dispose();
      btnEnterLicense = null!;
    }

    if (labelLicenseKey != null)
    {
      labelLicenseKey.Dispose();
      labelLicenseKey = null!;
    }

    if (labelLicenseName != null)
    {
      labelLicenseName.Dispose();
      labelLicenseName = null!;
    }

    if (labelStatus != null)
    {
      labelStatus.Dispose();
      labelStatus = null!;
    }

    if (mtxLicenseType != null)
    {
      mtxLicenseType.Dispose();
      mtxLicenseType = null!;
    }

    if (rbProfessional != null)
    {
      rbProfessional.Dispose();
      rbProfessional = null!;
    }

    if (rbTrial != null)
    {
      rbTrial.Dispose();
      rbTrial = null!;
    }

    if (tbLicenseKey != null)
    {
      tbLicenseKey.Dispose();
      tbLicenseKey = null!;
    }

    if (tbLicenseName != null)
    {
      tbLicenseName.Dispose();
      tbLicenseName = null!;
    }

    if (viewBox != null)
    {
      viewBox.Dispose();
      viewBox = null!;
    }
  }

  #endregion
}
