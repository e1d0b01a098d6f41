/*
 * Models PRMBLK functions as a class hierarchy in which each level adds the parameters its
 * commands need. Each level validates those parameters in a chained Error property and builds the
 * command text from them. ExecutePRMBLKFunction reads the virtual Error, which on a derived
 * instance runs every level's checks through base.Error. If anything is reported, it returns false
 * with the problem list and sends nothing. Otherwise it formats the command and passes it to the
 * static Execute helper, which runs it on channel 8 of the queue. Messages from different levels
 * are joined with newlines, so all missing parameters show at once.
 */
using System;
using System.Collections.Generic;
using Jalvador.BaseLib;
using Jalvador.CommunicationsLibrary;
using static Jalvador.CommunicationsLibrary.ErrorContext;
using Jalvador.CommunicationsLibrary.Properties;

namespace Jalvador.MotionPerfect
{
    public class FunctionBase : NotifyPropertyChangedBase
    {
        private string _result;
        public string FunctionName { get; set; }
        public string FunctionNumber { get; set; }
        public bool UsePrint { get; set; }

        /// <summary>
        /// Change notification is raised only when the text actually differs.
        /// </summary>
        public string Result
        {
            get { return _result; }
            set 
            {
                if (_result != value)
                {
                    _result = value;
                    NotifyPropertyChanged("Result");
                }
            }
        }

        /// <summary>
        /// Returns "?" when UsePrint is set, otherwise empty, and every override puts it first. For
        /// "Get maximum data blocks" (number 5, UsePrint true) the command becomes "?PRMBLK(5)".
        /// </summary>
        public string GetCommandBigging()
        {
            string ret = string.Empty;
            if (UsePrint)
            {
                ret = "?";
            }
            return ret;
        }

        /// <summary>
        /// At this level, only a null FunctionNumber is an error. An empty string passes, because
        /// the check is against null.
        /// </summary>
        public virtual string Error 
        { 
            get 
            {
                if (FunctionNumber != null)
                {
                    return string.Empty;
                }
                else
                {
                    return "FunctionNumber is missing";
                }
            }
        }

        public virtual bool ExecutePRMBLKFunction(CommandQueue commandQueue, out string result, ICommunicationsContext context)
        {
            result = string.Empty;
            // Any reported error stops execution before a command is built. Otherwise "Delete all
            // blocks" (number 9) sends "PRMBLK(9)".
            if (!string.IsNullOrEmpty(Error))
            {
                result = "Some mandatory parameter are missing. " + Environment.NewLine + "----------------------- " + Environment.NewLine + Error;
                return false;
            }
            string command = GetCommandBigging() + "PRMBLK(" + FunctionNumber + ")";
            return Execute(commandQueue, command, out result, context);
        }

        /// <summary>
        /// Every override sends through this helper. The command object goes to the queue by ref,
        /// and its data field is read back as the reply.
        /// </summary>
        protected static bool Execute(CommandQueue commandQueue, string command, out string data, ICommunicationsContext context)
        {
            data = string.Empty;
            var commandData = new CommandData(command);
            // Without a queue, a not-connected error is added to the context and false is
            // returned, leaving data empty.
            if (commandQueue == null)
            {
                context.Error.Add(new MinoLinError(Resources.StrNotConnected));
                return false;
            }
            bool result;
            result = commandQueue.Execute(Channel_t.channel8, ref commandData, context);
            // The reply data is copied back whether or not the queue reported success.
            data = commandData.data;
            return result;
        }

    }

    public class FunctionWithBlockNumber : FunctionBase
    {
        public string BlockNumber { get; set; }

        /// <summary>
        /// Merges the base check with a required, non-empty BlockNumber. The four branches cover
        /// each pass/fail combination, and both messages are joined with a newline when both fail.
        /// </summary>
        public override string Error
        {
            get
            {
                if (string.IsNullOrEmpty(base.Error) && !string.IsNullOrEmpty(BlockNumber))
                {
                    return string.Empty;
                }
                else if (string.IsNullOrEmpty(base.Error) && string.IsNullOrEmpty(BlockNumber))
                {
                    return "BlockNumber is missing";
                }
                else if (!string.IsNullOrEmpty(base.Error) && !string.IsNullOrEmpty(BlockNumber))
                {
                    return base.Error ?? "";
                }
                else
                {
                    return base.Error + Environment.NewLine + "BlockNumber is missing";
                }
            }
        }


        public override bool ExecutePRMBLKFunction(CommandQueue commandQueue, out string result, ICommunicationsContext context)
        {
            result = string.Empty;
            if (!string.IsNullOrEmpty(Error))
            {
                result = "Some mandatory parameter are missing. " + Environment.NewLine + "----------------------- " + Environment.NewLine + Error;
                return false;
            }
            // BlockNumber is inserted as typed, without numeric checking. "Get Count" on block 3
            // gives "PRMBLK(2, 3)".
            string command = GetCommandBigging() + "PRMBLK(" + FunctionNumber + ", " + BlockNumber + ")";
            return Execute(commandQueue, command, out result, context);
        }
    }

    public class FunctionWithBlockNumberWithAxisNumber : FunctionWithBlockNumber
    {
        public string AxisNumber {get; set;}
        /// <summary>
        /// Same merging pattern for AxisNumber: errors from the FunctionNumber and BlockNumber
        /// checks come first, then the axis message.
        /// </summary>
        public override string Error
        {
            get
            {
                if (string.IsNullOrEmpty(base.Error) && !string.IsNullOrEmpty(AxisNumber))
                {
                    return string.Empty;
                }
                else if (string.IsNullOrEmpty(base.Error) && string.IsNullOrEmpty(AxisNumber))
                {
                    return "AxisNumber is missing";
                }
                else if (!string.IsNullOrEmpty(base.Error) && !string.IsNullOrEmpty(AxisNumber))
                {
                    return base.Error ?? "";
                }
                else
                {
                    return base.Error + Environment.NewLine + "AxisNumber is missing";
                }
            }
        }

        public override bool ExecutePRMBLKFunction(CommandQueue commandQueue, out string result, ICommunicationsContext context)
        {
            result = string.Empty;
            if (!string.IsNullOrEmpty(Error))
            {
                result = "Some mandatory parameter are missing. " + Environment.NewLine + "----------------------- " + Environment.NewLine + Error;
                return false;
            }
            // "Get all for axis" with block 1 and axis 2 gives "PRMBLK(3, 1, 2)".
            string command = GetCommandBigging() + "PRMBLK(" + FunctionNumber + ", " + BlockNumber + ", " + AxisNumber + ")";
            return Execute(commandQueue, command, out result, context);
        }
    }

    public class FunctionWithBlockNumberAndPrecision : FunctionWithBlockNumber
    {
        /// <summary>
        /// Precision is an int, so it can never be missing; it only has to lie in 0 to 16
        /// inclusive. The default of 0 passes.
        /// </summary>
        public int Precision{get; set;}
        public override string Error
        {
            get
            {
                // A precision of 17 alone yields "Precision is out of range". With BlockNumber
                // also empty, the block message comes first, followed by a newline and the range
                // message.
                if (string.IsNullOrEmpty(base.Error) && Precision >= 0 && Precision <= 16)
                {
                    return string.Empty;
                }
                else if (string.IsNullOrEmpty(base.Error) && (Precision < 0 || Precision > 16))
                {
                    return "Precision is out of range";
                }
                else if (!string.IsNullOrEmpty(base.Error) && Precision >= 0 && Precision <= 16)
                {
                    return base.Error ?? "";
                }
                else
                {
                    return base.Error + Environment.NewLine + "Precision is out of range";
                }
            }
        }


        public override bool ExecutePRMBLKFunction(CommandQueue commandQueue, out string result, ICommunicationsContext context)
        {
            result = string.Empty;
            if (!string.IsNullOrEmpty(Error))
            {
                result = "Some mandatory parameter are missing. " + Environment.NewLine + "----------------------- " + Environment.NewLine + Error;
                return false;
            }
            // "Set block precision" on block 2 with precision 4 gives "PRMBLK(11, 2, 4)".
            string command = GetCommandBigging() + "PRMBLK(" + FunctionNumber + ", " + BlockNumber + ", " + Precision + ")";
            return Execute(commandQueue, command, out result, context);
        }
    }

    /// <summary>
    /// Pairs a display name with the code that is written into the command.
    /// </summary>
    public class BlockTypeModel
    {
        public string Name { get; set; }
        public string Number { get; set; }
    }

    public class FunctionWithAllParameters : FunctionWithBlockNumber
    {
        /// <summary>
        /// A new list of the five block types is built on each read. SelectedBlockType therefore
        /// holds whichever instance was chosen, not an entry from a later read.
        /// </summary>
        public List<BlockTypeModel> BlockTypes
        {
            get
            {
                return new List<BlockTypeModel>
                {
                    new BlockTypeModel()
                    {
                        Name = "Axis Parameters",
                        Number = "0",
                    },
                    new BlockTypeModel()
                    {
                        Name = "System Parameters",
                        Number = "1",
                    },
                    new BlockTypeModel()
                    {
                        Name = "VR Variables",
                        Number = "2",
                    },
                    new BlockTypeModel()
                    {
                        Name = "Table Variables",
                        Number = "3"
                    },
                    new BlockTypeModel()
                    {
                        Name = "Program local variables",
                        Number = "4",
                    }
                };
            }
        }
        public BlockTypeModel SelectedBlockType { get; set; }
        public string ListOfParameters { get; set; }
        /// <summary>
        /// Own checks come first: the selected block type's number and the parameter list, with
        /// both messages when both are missing. These are then merged with the block-number chain
        /// inherited from FunctionWithBlockNumber.
        /// </summary>
        public override string Error
        {
            get
            {
                string error = string.Empty;
                // A null SelectedBlockType counts as a missing number through the null-conditional
                // access.
                if (string.IsNullOrEmpty(SelectedBlockType?.Number) && !string.IsNullOrEmpty(ListOfParameters))
                {
                    error = "Number is missing";
                }
                else if(!string.IsNullOrEmpty(SelectedBlockType?.Number) && string.IsNullOrEmpty(ListOfParameters))
                {
                    error = "ListOfParameters is missing";
                }
                else if(string.IsNullOrEmpty(SelectedBlockType?.Number) && string.IsNullOrEmpty(ListOfParameters))
                {
                    error = "Number is missing" + Environment.NewLine + "ListOfParameters is missing"; 
                }

                if (string.IsNullOrEmpty(base.Error) && string.IsNullOrEmpty(error))
                {
                    return string.Empty;
                }
                else if (string.IsNullOrEmpty(base.Error) && !string.IsNullOrEmpty(error))
                {
                    return error;
                }
                else if (!string.IsNullOrEmpty(base.Error) && string.IsNullOrEmpty(error))
                {
                    return base.Error ?? "";
                }
                else
                {
                    return base.Error + Environment.NewLine + error;
                }
            }
        }

        public override bool ExecutePRMBLKFunction(CommandQueue commandQueue, out string result, ICommunicationsContext context)
        {
            result = string.Empty;
            if (!string.IsNullOrEmpty(Error))
            {
                result = "Some mandatory parameter are missing. " + Environment.NewLine + "----------------------- " + Environment.NewLine + Error;
                return false;
            }
            // SelectedBlockType is non-null here, because Error already required its Number.
            // "Define" on block 1 with type 2 and list "10,11" gives "PRMBLK(0, 1, 2, 10,11)",
            // since the list is inserted verbatim.
            string command = GetCommandBigging() + "PRMBLK(" + FunctionNumber + ", " + BlockNumber + ", " + SelectedBlockType.Number + ", " + ListOfParameters + ")";
            return Execute(commandQueue, command, out result, context);
        }
    }

    public class FunctionWithAllParametersWithProgramAndProcess : FunctionWithAllParameters
    {
        public string Program { get; set; }
        public string Process { get; set; }
        /// <summary>
        /// Requires Program and Process on top of every check in FunctionWithAllParameters,
        /// reporting both when both are empty.
        /// </summary>
        public override string Error
        {
            get
            {
                string ownError = string.Empty;
                if (string.IsNullOrEmpty(Program) && !string.IsNullOrEmpty(Process))
                {
                    ownError = "Program is missing";
                }
                else if (!string.IsNullOrEmpty(Program) && string.IsNullOrEmpty(Process))
                {
                    ownError = "Process is missing";
                }
                else if (string.IsNullOrEmpty(Program) && string.IsNullOrEmpty(Process))
                {
                    ownError = "Program is missing" + Environment.NewLine + "Process is missing";
                }

                // Inherited errors come first and this level's messages follow after a newline,
                // matching the order used at the other levels.
                if (string.IsNullOrEmpty(base.Error) && string.IsNullOrEmpty(ownError))
                {
                    return string.Empty;
                }
                else if (string.IsNullOrEmpty(base.Error) && !string.IsNullOrEmpty(ownError))
                {
                    return ownError;
                }
                else if (!string.IsNullOrEmpty(base.Error) && string.IsNullOrEmpty(ownError))
                {
                    return base.Error;
                }
                else
                {
                    return base.Error + Environment.NewLine + ownError;
                }
            }
        }

        public override bool ExecutePRMBLKFunction(CommandQueue commandQueue, out string result, ICommunicationsContext context)
        {
            result = string.Empty;
            if (!string.IsNullOrEmpty(Error))
            {
                result = "Some mandatory parameter are missing. " + Environment.NewLine + "----------------------- " + Environment.NewLine + Error;
                return false;
            }
            // Program and Process sit between the block type and the parameter list. "Append for
            // programs" with block 1, type 4, program 5, process 2 and list 10 gives "PRMBLK(1, 1,
            // 4, 5, 2, 10)".
            string command = GetCommandBigging() + "PRMBLK(" + FunctionNumber + ", " + BlockNumber + ", " + SelectedBlockType.Number + ", " + Program + ", " + Process + ", " + ListOfParameters + ")";
            return Execute(commandQueue, command, out result, context);
        }
    }
}
