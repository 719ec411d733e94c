using Oblatix.ManicTime.Shared.AppSettings;

namespace Oblatix.ManicTime.Shared.DataExport.File;

public class FileDataExportService
{
    public Task<IFileDataExporter> OpenAsync(string filePath, ExportType exportType, DynamicSettings exportSettings, CancellationToken cancellationToken) =>
        throw new NotImplementedException("issue 4");
}
