/*
 * Renders an axis or robot status bitfield into a TextBlock as coloured letters, bit indices or
 * both, and builds a tooltip naming every set flag. The constructor prebuilds one Run per bit for
 * lower-case OK letters, upper-case fail letters and decimal indices, taking each letter from the
 * status descriptions with a shared regular expression. OnTargetUpdated parses the bound string as
 * an unsigned 64-bit value, picks the axis or robot tables, and assembles inlines according to the
 * user's visualisation setting. The two brushes are shared statically and come from the main
 * window's resources.
 */
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Media;
using Jalvador.MotionPerfect.LocalResources;
using Jalvador.SharedLibrary;
using Jalvador.MotionPerfect.Properties;

namespace Jalvador.MotionPerfect
{
	internal class AxisParametersStatusVariableHelper
  {
    // if not otherwise defined in Strings.resx 
    // STATUS* is documented  up to 63 (23 Sep 17)
    const int _maxStatusBits = 64;
    static Brush _brushOK;
    static Brush _brushFail;

    // letters
    private Run[] _axisStatusLettersOK;
    private Run[] _axisStatusLettersFail;
    private Run[] _robotStatusLettersOK;
    private Run[] _robotStatusLettersFail;

    // index
    private Run[] _statusIndices;

    // reference to the brush resource colours
    static AxisParametersStatusVariableHelper()
    {
      // Runs on first use of the class, so the main window must already exist and hold both keys;
      // a resource that is not a Brush leaves the field null.
      _brushOK = MPSingletons.MainWindow.Window.FindResource("StatusOKBrush") as Brush;
      _brushFail = MPSingletons.MainWindow.Window.FindResource("StatusFailBrush") as Brush;
    }

    #region AxIS and ROBOT STATUS bit (letters) description
    private void InitializeAxisStatusVariables()
    {
      _axisStatusLettersOK = new Run[_maxStatusBits];
      _axisStatusLettersFail = new Run[_maxStatusBits];
      _robotStatusLettersOK = new Run[_maxStatusBits];
      _robotStatusLettersFail = new Run[_maxStatusBits];
      _statusIndices = new Run[_maxStatusBits];

      // Only descriptions whose match captures group 1 get letters; other bits keep null slots,
      // which legacy mode skips and combined mode replaces with the index.
      foreach (var keyValue in AxisInfoHelper.AxisStatusDescriptions)
      {
        var m = AxisInfoHelper._regStatus.Match(keyValue.Value);

        if (m.Success && m.Groups[1].Success)
        {
          int bitNumber = keyValue.Key;
          string bitLetter = m.Groups[1].Value;
          _axisStatusLettersOK[bitNumber] = new Run() { Text = bitLetter.ToLower(), Foreground = _brushOK };
          _axisStatusLettersFail[bitNumber] = new Run() { Text = bitLetter.ToUpper(), Foreground = _brushFail };
        }
      }

      foreach (var keyValue in AxisInfoHelper.RobotStatusDescriptions)
      {
        var m = AxisInfoHelper._regStatus.Match(keyValue.Value);

        if (m.Success && m.Groups[1].Success)
        {
          int bitNumber = keyValue.Key;
          string bitLetter = m.Groups[1].Value;
          _robotStatusLettersOK[bitNumber] = new Run() { Text = bitLetter.ToLower(), Foreground = _brushOK };
          _robotStatusLettersFail[bitNumber] = new Run() { Text = bitLetter.ToUpper(), Foreground = _brushFail };
        }
      }

      // Indices exist for every bit, so bitset and combined modes always have something to show;
      // they use the fail brush because they only label set bits.
      for (int i = 0; i < _maxStatusBits; i++) 
      {
        _statusIndices[i] = new Run() { Text = i.ToString(), Foreground = _brushFail };
      }
    }
    #endregion

    #region Constructor
    internal AxisParametersStatusVariableHelper()
    {
      InitializeAxisStatusVariables();
    }
    #endregion

    #region Targeted update
    // Update the text box to handle the case where Axis status has no set bits
    // - since we don;t want a blank box in that case
    internal void OnTargetUpdated(TextBlock tb, DataTransferEventArgs e, string name, ToolValueState state, string stringValue)
    {
      if (name == "AXISSTATUS" || name == "ROBOTSTATUS")
      {
        // Unparsable text, such as a negative number, leaves the TextBlock as the binding set it.
        if (!ulong.TryParse(stringValue, out ulong binary))
        {
          return;
        }

        // For any non-Normal state the custom foreground is removed and the inlines are left
        // untouched.
        if (state != ToolValueState.Normal)
        {
          tb.ClearValue(TextBlock.ForegroundProperty);
          return;
        }

        bool isRobotStatus = name == "ROBOTSTATUS";

        // get the status details
        Run[] statusLettersOK = isRobotStatus ? _robotStatusLettersOK : _axisStatusLettersOK;
        Run[] statusLettersFail = isRobotStatus ? _robotStatusLettersFail : _axisStatusLettersFail;

        tb.Inlines.Clear();

        switch (Settings.Default.AXISSTATUSVisualisation)
        {
          case AXISSTATUSVisualisation.legacy:

            // generate the string from the variable bitfield
            for (int i = statusLettersFail.Length - 1; i >= 0; i--)
            {
              var r = (binary & (1ul << i)) != 0x0 ? statusLettersFail[i] : statusLettersOK[i];

              if (r != null)
              {
                tb.Inlines.Add(r);
              }
            }
            break;

          case AXISSTATUSVisualisation.bitset:
            if (binary != 0)
            {
              // Stays false until the first set bit is written, so a comma precedes every entry
              // but the first; value 5 yields 2,0.
              bool first = false;
              for (int i = _maxStatusBits - 1; i >= 0; i--)
              {
                if ((binary & (1ul << i)) != 0x0)
                {
                  if (first)
                  {
                    tb.Inlines.Add(CreateCommaRun());
                  }
                  else
                  {
                    first = true;
                  }
                  tb.Inlines.Add(_statusIndices[i]);
                }
              }
            }
            else
            {
              // A zero value would otherwise leave an empty box, so the none text is shown in the
              // OK colour.
              tb.Text = StringTable.StrNone;
              tb.Foreground = _brushOK;
            }
            break;

          case AXISSTATUSVisualisation.combined:
            if (binary != 0)
            {
              bool first = false;
              for (int i = _maxStatusBits - 1; i >= 0; i--)
              {
                if ((binary & (1ul << i)) != 0x0)
                {
                  if (first)
                  {
                    tb.Inlines.Add(CreateCommaRun());
                  }
                  else
                  {
                    first = true;
                  }
                  // With value 5, a letter for bit 2 and none for bit 0, this gives the bit 2
                  // letter, a comma, then 0.
                  var r = statusLettersFail[i];
                  // as more ASIC bits have been allocated the AxisInfo dictionary has lagged - this guard fixes that
                  if (r == null || string.IsNullOrEmpty(r.Text))
                  {
                    r = _statusIndices[i];
                  }
                  tb.Inlines.Add(r);
                }
              }
            }
            else
            {
              tb.Text = StringTable.StrNone;
              tb.Foreground = _brushOK;
            }
            break;
        }

        // list names of flags for the Tooltip
        if (binary != 0)
        {
          var statusDescriptions = isRobotStatus ? AxisInfoHelper.RobotStatusDescriptions : AxisInfoHelper.AxisStatusDescriptions;
          var tt = new TextBlock();
          var b = new Bold();
          b.Inlines.Add(new Run() { Text = StringTable.StrActiveStatusFlags});
          tt.Inlines.Add(b);

          // Tooltip lines run from bit 0 upward; a bit with no description falls back to the
          // unknown-status format with its index.
          for (int i = 0; i < _maxStatusBits; i++)
          {
            if ((binary & (1ul << i)) != 0x0)
            {
              tt.Inlines.Add(new LineBreak());
              tt.Inlines.Add(new Run() { Text = statusDescriptions.TryGetValue(i, out string descr) ? descr : string.Format(Jalvador.SharedLibrary.Properties.AxisInfo.FormatUnknownSTATUS, i) });
            }
          }

          tt.TextAlignment = System.Windows.TextAlignment.Left;
          tb.ToolTip = tt;
        }
        else
        {
          tb.ToolTip = StringTable.StrNoActiveStatusFlags;
        }
      }
    }
    #endregion

    /// <summary>
    /// A fresh Run per separator, because one Run object cannot sit in an inline collection twice.
    /// </summary>
    private Run CreateCommaRun()
    {
      return new Run() { Text = ",", Foreground = _brushFail };
    }
  }
}
