namespace Oblatix.ManicTime.Shared.DataExport.File;

public interface IFileDataExporter : IDisposable
{
    Task WriteLineAsync(object[] values, CancellationToken cancellationToken);
}
