namespace Oblatix.ManicTime.Shared.DataExport;

public enum ExportType
{
    Csv
}
