using Oblatix.ManicTime.Shared.AppSettings;

namespace Oblatix.ManicTime.Shared.DataExport.File;

/// <summary>
/// Opens an export file. Export settings (the "export" section): "csv.separator" (","), "dateTimeFormat" ("yyyy-MM-dd HH:mm:ss").
/// </summary>
public class FileDataExportService
{
    /// <summary>
    /// FileMode.Create overwrites an existing file, and FileShare.Read lets others read it
    /// meanwhile. The exporter's writer closes the stream when it is disposed.
    /// </summary>
    public Task<IFileDataExporter> OpenAsync(string filePath, ExportType exportType, DynamicSettings exportSettings, CancellationToken cancellationToken) =>
        Task.FromResult<IFileDataExporter>(exportType switch
        {
            ExportType.Csv => new CsvFileDataExporter(new FileStream(filePath, FileMode.Create, FileAccess.Write, FileShare.Read),
                exportSettings.Get<string>("csv.separator") ?? ",",
                exportSettings.Get<string>("dateTimeFormat") ?? "yyyy-MM-dd HH:mm:ss"),
            _ => throw new NotSupportedException(exportType.ToString()),
        });
}
