namespace Oblatix.ManicTime.Shared.DataExport;

/// <summary>Export options from the settings (the settings' GetExportSettings).</summary>
public class ExportSettings
{
}
