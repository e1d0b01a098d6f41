/*
 * Builds and holds the list of commands sent in the cyclic frame. Regenerate derives the list from
 * the master's slave counts and addresses and from the process image's offsets and sizes. Load
 * copies commands from an ENI frame element, and Save turns the list back into an array of command
 * elements. Commands is the read-only view that callers see.
 */
using Jalvador.EtherCATLib.ENI;
using Jalvador.EtherCATLib.Properties;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
namespace Jalvador.EtherCATLib.Models.EniWrapper
{
    public class CyclicFrame : BaseElement<EtherCATConfigConfigCyclicFrame>
  {
    private ObservableCollection<FrameCommand> _commands = new ObservableCollection<FrameCommand>();

    public CyclicFrame()
    {
    }

    /// <summary>
    /// Clears the list and rebuilds it in a fixed order: the AL status read, three DC commands when
    /// DC is used, the mailbox state poll when any slave has a mailbox, the output write, then the
    /// input read. With DC used, no mailbox slaves, two output slaves and three input slaves, the
    /// frame gets 1 + 3 + 1 + 1 = 6 commands.
    /// </summary>
    public void Regenerate(Master master, ProcessImage processImage)
    {
      this._commands.Clear();
       // The process image is saved before any of its offsets or sizes are read below.
       processImage.Save();
      // Added on every regeneration; Cnt is the master's slave count, and both offsets point at
      // the AL status slot of the process image.
      this._commands.Add(new FrameCommand()
      {
        Comment = Localizable.StrCheckALStatusRegister,
        States = "PREOP,SAFEOP,OP",
        Cmd = 7,
        Adp = 0,
        Ado = 304,
        DataLength = 2,
        Cnt = new int?((int) master.NumSlaves),
        InputOffs = processImage.ALStatusOffset,
        OutputOffs = processImage.ALStatusOffset
      });
      if (master.IsDcUsed)
      {
        // The three DC commands use consecutive 4-byte slots in the process image, at
        // DCRegistersOffset, +4 and +8, matching their DataLength of 4.
        this._commands.Add(new FrameCommand()
        {
          Comment = "DC; NOP; Receive Time Port 1 Register",
          States = "PREOP,SAFEOP,OP",
          Cmd = 0,
          Adp = 0,
          Ado = 2304,
          DataLength = 4,
          InputOffs = processImage.DCRegistersOffset,
          OutputOffs = processImage.DCRegistersOffset
        });
        this._commands.Add(new FrameCommand()
        {
          Comment = "DC; ARMW; System Time Register",
          States = "PREOP,SAFEOP,OP",
          Cmd = 13,
          Adp = 0,
          Ado = 2320,
          DataLength = 4,
          InputOffs = processImage.DCRegistersOffset + 4,
          OutputOffs = processImage.DCRegistersOffset + 4
        });
        this._commands.Add(new FrameCommand()
        {
          Comment = "DC; APWR; System Time Register (Bus-Shift)",
          States = "PREOP,SAFEOP,OP",
          Cmd = 2,
          Adp = 0,
          Ado = 2320,
          DataLength = 4,
          InputOffs = processImage.DCRegistersOffset + 8,
          OutputOffs = processImage.DCRegistersOffset + 8
        });
      }
      if (master.NumMailboxSlaves > 0U)
        this._commands.Add(new FrameCommand()
        {
          Comment = Localizable.StrPollMailboxState,
          States = "PREOP,SAFEOP,OP",
          Cmd = 10,
          Address = (int) master.MailboxStateAddress,
          DataLength = processImage.MailBoxSlavesByteSize,
          InputOffs = processImage.MailboxSlaveOffset,
          OutputOffs = processImage.MailboxSlaveOffset
        });
      // The output and input commands apply only in SAFEOP and OP, use offsets of 0, and take
      // their length from the process image's actual output or input size.
      int outputPdoSlaves = (int) master.NumOutputPdoSlaves;
      if (outputPdoSlaves > 0)
        this._commands.Add(new FrameCommand()
        {
          Comment = Localizable.StrWriteOutputs,
          States = "SAFEOP,OP",
          Cmd = 11,
          Address = (int) master.OutputsAddress,
          DataLength = (int) processImage.OutputsActualSize,
          Cnt = new int?(outputPdoSlaves),
          InputOffs = 0,
          OutputOffs = 0
        });
      int inputPdoSlaves = (int) master.NumInputPdoSlaves;
      // The early return is the last step, so when the input read is present it is always the
      // final command.
      if (inputPdoSlaves <= 0)
        return;
      this._commands.Add(new FrameCommand()
      {
        Comment = Localizable.StrReadInputs,
        States = "SAFEOP,OP",
        Cmd = 10,
        Address = (int) master.InputsAddress,
        DataLength = processImage.InputsActualSize,
        Cnt = new int?(inputPdoSlaves),
        InputOffs = 0,
        OutputOffs = 0
      });
    }

    public override void Load(EtherCATConfigConfigCyclicFrame config)
    {
      base.Load(config);
      // Load discards the current commands; a null config or a null Cmd array leaves the list
      // empty.
      this._commands.Clear();
      if (config?.Cmd == null)
        return;
      foreach (EtherCATConfigConfigCyclicFrameCmd cmd in config.Cmd)
      {
        FrameCommand frameCommand = new FrameCommand();
        frameCommand.Load(cmd);
        this._commands.Add(frameCommand);
      }
    }

    public override EtherCATConfigConfigCyclicFrame Save()
    {
      EtherCATConfigConfigCyclicFrame catConfigConfigCyclicFrame = base.Save();
      catConfigConfigCyclicFrame.Cmd = ((IEnumerable<FrameCommand>) this._commands).Select<FrameCommand, EtherCATConfigConfigCyclicFrameCmd>((System.Func<FrameCommand, EtherCATConfigConfigCyclicFrameCmd>) (cmd => cmd.Save())).ToArray<EtherCATConfigConfigCyclicFrameCmd>();
      return catConfigConfigCyclicFrame;
    }

    public override void CheckForErrors()
    {
      this.ClearErrors();
    }

    protected override void RaiseEvents()
    {
    }

    public override void Reset()
    {
      this.ClearErrors();
      this._config = new EtherCATConfigConfigCyclicFrame();
    }

    public IEnumerable<FrameCommand> Commands
    {
      get
      {
        return (IEnumerable<FrameCommand>) this._commands;
      }
    }
  }
}
