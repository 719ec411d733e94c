using System.Globalization;
using System.Text;

namespace Oblatix.ManicTime.Shared.DataExport.File;

/// <summary>RFC 4180 CSV: a value holding the separator, a quote or a line break is quoted, its quotes doubled; durations are hours:minutes:seconds; lines end in CRLF.</summary>
public class CsvFileDataExporter(Stream stream, string separator, string dateTimeFormat) : IFileDataExporter
{
    /// <summary>
    /// UTF8Encoding(true) writes a byte-order mark at the start of the file.
    /// </summary>
    private readonly StreamWriter _writer = new(stream, new UTF8Encoding(true));

    public async Task WriteLineAsync(object[] values, CancellationToken cancellationToken)
    {
        await _writer.WriteAsync(string.Join(separator, values.Select(Quote)).AsMemory(), cancellationToken).ConfigureAwait(false);
        await _writer.WriteAsync("\r\n".AsMemory(), cancellationToken).ConfigureAwait(false);
    }

    private string Quote(object value)
    {
        // Dates use the configured format and the invariant culture. Durations keep hours past 24,
        // so 26 h 5 min 3 s gives 26:05:03.
        var text = value switch
        {
            null => "",
            DateTime time => time.ToString(dateTimeFormat, CultureInfo.InvariantCulture),
            DateTimeOffset time => time.ToString(dateTimeFormat, CultureInfo.InvariantCulture),
            TimeSpan duration => ((int)duration.TotalHours).ToString("00", CultureInfo.InvariantCulture) + duration.ToString(@"\:mm\:ss", CultureInfo.InvariantCulture),
            _ => Convert.ToString(value, CultureInfo.InvariantCulture),
        };
        // With a comma separator, a"b becomes "a""b" and 1,5 becomes "1,5".
        return text.IndexOfAny([separator[0], '"', '\r', '\n']) < 0 ? text : "\"" + text.Replace("\"", "\"\"") + "\"";
    }

    public void Dispose() => _writer.Dispose();
}
