namespace Jalvador.DrivesLib.Models.Parameters.Export.Basic;

using System.Collections.Generic;
using System.Text;

/// <summary>
/// IDataExport that writes BASIC: each value becomes an assignment "key=value", assignments of one
/// entry share a line (joined by ':') while it stays within the line length, and every exported
/// parameter ends with a call of the write routine "&lt;prefix&gt;_write_parameter".
/// </summary>
internal class BasicCodeExport : IDataExport
{
    private readonly List<string> _lines;
    private readonly ushort _lineMaxLen;
    private readonly string _labelsPrefix;
    private readonly string _key;
    private readonly StringBuilder _currentLine = new StringBuilder();

    public BasicCodeExport(ushort lineMaxLen, string labelsPrefix)
        : this(new List<string>(), lineMaxLen, labelsPrefix, null)
    {
    }

    private BasicCodeExport(List<string> lines, ushort lineMaxLen, string labelsPrefix, string key)
    {
        _lines = lines;
        _lineMaxLen = lineMaxLen;
        _labelsPrefix = labelsPrefix;
        _key = key;
    }

    public IDataExport CreateExporter(string key)
    {
        FlushLine();
        return new BasicCodeExport(_lines, _lineMaxLen, _labelsPrefix, key);
    }

    public string GetExportedData()
    {
        FlushLine();
        return string.Join("\r\n", _lines);
    }

    public void AddValue(string key, string value)
    {
        var assignment = key + "=" + value;
        // A line never grows past the controller's limit; a single longer assignment keeps a line
        // of its own.
        if (_currentLine.Length > 0 && _currentLine.Length + 1 + assignment.Length > _lineMaxLen)
        {
            FlushLine();
        }

        if (_currentLine.Length > 0)
        {
            _currentLine.Append(':');
        }
        _currentLine.Append(assignment);
    }

    public void AddComment(string comment)
    {
        FlushLine();
        _lines.Add("'" + comment);
    }

    private void FlushLine()
    {
        if (_currentLine.Length > 0)
        {
            _lines.Add(_currentLine.ToString());
            _currentLine.Clear();
        }
    }

    public void Dispose()
    {
        FlushLine();
        if (_key == ModuleExportKeys.ParameterExportKey)
        {
            _lines.Add("GOSUB " + _labelsPrefix + "_write_parameter");
        }
    }
}
