namespace Oblatix.ManicTime.Shared.DataExport.File;

public partial class FileDataExportService
{
}
