/*
 * Reads a text file one line at a time, exposing the current line, its zero-based index and a
 * running character offset. MoveNext must be called before the first line is available, and
 * Dispose closes the reader.
 */
using System;
using System.IO;
using Jalvador.SharedLibrary.Interfaces;

namespace Jalvador.SharedLibrary.Text
{
  public class LineIteratorFile : ILineIterator, IDisposable
  {
    private int _offset;
    private string _lineText;
    private int _lineIndex = -1;
    private TextReader _reader;

    public void Dispose()
    {
      if (_reader != null)
      {
        _reader.Close();
        _reader.Dispose();
        _reader = null;
      }

      _lineText = null;
      _lineIndex = -1;
    }

    public int LineIndex { get { return _lineIndex; } }
    public string Text { get { return _lineText; } }
    public int Offset { get { return _offset; } }

    public LineIteratorFile(string fileName, bool cacheContent = false)
    {
      if (cacheContent)
        _reader = new StringReader(File.ReadAllText(fileName));
      else
        _reader = new StreamReader(fileName);
    }

    public bool MoveNext()
    {
      // The offset grows by the previous line's length plus two for its line break, so after a
      // first line "abc" the next offset is 5.
      if (_lineIndex >= 0)
        _offset += _lineText.Length + 2;

      _lineText = _reader.ReadLine();
      if (_lineText != null)
      {
        ++_lineIndex;
        return true;
      }

      // At the end of input, the index and the offset both become -1.
      _lineIndex = -1;
      _offset = -1;
      return false;
    }
  }
}
