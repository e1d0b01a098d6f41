/*
 * Sends command text to the controller over the MPE protocol on channel 0 or channel 8 and
 * collects the matching replies. Execute writes the command while holding the protocol's write
 * lock. WaitForCommandResponse then polls: it calls CommandResponse, which reads characters until
 * a channel-specific terminator completes a reply and queues that reply with its arrival time in
 * pendingResponseList. It then searches that list for a reply that contains the echoed command.
 * Errors found in the reply by regex, and any cancellation, are written to the context's error
 * list and raised as message events. Reset clears the queue and the per-channel state.
 */
using Jalvador.CommunicationsLibrary.Properties;
using System;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Collections.Generic;
using System.Linq;

namespace Jalvador.CommunicationsLibrary
{
    public class CommandQueue
    {
        /// <summary>
        /// Holds receive and framing state for one channel. Each CommandQueue has two instances,
        /// and every method picks one by channel: channel0 gets the first, any other value gets the
        /// channel8 one.
        /// </summary>
        private class PerChannelData
        {
            /// <summary>
            /// Number of Execute calls in progress on this channel. Execute changes it only through
            /// Interlocked; a nonzero value means busy.
            /// </summary>
            public long commandInterfaceActive;
            /// <summary>
            /// Characters of the reply read so far; cleared once a complete reply is queued.
            /// </summary>
            public StringBuilder partialResponse = new StringBuilder(1024);
            /// <summary>
            /// Set after an ESC (0x1B) so that the following character is skipped too.
            /// </summary>
            public bool inEscape;
            /// <summary>
            /// Used on channel8 only: it stays 0 until the first terminator of a reply is seen,
            /// then becomes 1, so the reply is queued at the second terminator.
            /// </summary>
            public int receiveStatus;
            /// <summary>
            /// These are literal suffixes checked by CheckPartialResponseForTerminators; the boot
            /// terminator may be null.
            /// </summary>
            public readonly string responseTerminator;
            public readonly string responseTerminatorBoot;
            /// <summary>
            /// Appended to the command to form the echo that WaitForCommandResponse looks for in
            /// each reply.
            /// </summary>
            public readonly string commandTerminator;
            /// <summary>
            /// Regex pattern text anchored at the end of the reply, used to cut the data out of it.
            /// </summary>
            public readonly string defaultTerminator;
            public readonly Regex defaultTerminatorExpression;

            public bool inBootMode;

            public PerChannelData(string responseTerminator, string responseTerminatorBoot, string commandTerminator, string defaultTerminator)
            {
                this.commandTerminator = commandTerminator;
                this.responseTerminator = responseTerminator;
                this.responseTerminatorBoot = responseTerminatorBoot;
                this.defaultTerminator = defaultTerminator;
                defaultTerminatorExpression = CreateTerminatorExpression(defaultTerminator);
            }

            public bool IsBusy()
            {
                return Interlocked.Read(ref commandInterfaceActive) != 0;
            }

            /// <summary>
            /// CommandQueueCount
            /// </summary>
            /// <value>The command interface's command queue count</value>
            public long CommandQueueCount
            {
                get
                {
                    return commandInterfaceActive;
                }
            }

            /// <summary>
            /// A per-command terminator is regex text placed in front of the default pattern, so it
            /// is also stripped from the data. Each call compiles a new Regex.
            /// </summary>
            public Regex GetTerminatorExpression(string terminator)
            {
                if (!string.IsNullOrEmpty(terminator))
                {
                    return CreateTerminatorExpression(terminator + defaultTerminator);
                }

                return defaultTerminatorExpression;
            }

            private Regex CreateTerminatorExpression(string terminator)
            {
                return new Regex(terminator, RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.Singleline);
            }


            /// <summary>
            /// Checked after every appended character. The normal terminator is tried before the
            /// boot terminator, and inBootMode records which one matched.
            /// </summary>
            public bool CheckPartialResponseForTerminators()
            {
                // Cleared first so a boot flag from an earlier reply never survives a call that
                // finds no terminator.
                inBootMode = false;

                if (CheckPartialResponseForTerminator(responseTerminator))
                {
                    return true;
                }
                else if (responseTerminatorBoot != null && CheckPartialResponseForTerminator(responseTerminatorBoot))
                {
                    inBootMode = true;
                    return true;
                }

                return false;
            }

            /// <summary>
            /// A plain ordinal suffix comparison. Example: with "&gt;&gt;" and a response
            /// "ok\r\n&gt;&gt;" of length 6, i starts at 4 and both characters match.
            /// </summary>
            public bool CheckPartialResponseForTerminator(string terminator)
            {
                if (string.IsNullOrEmpty(terminator))
                {
                    return false;
                }
                int i = partialResponse.Length - terminator.Length;

                if (i < 0)
                {
                    return false;
                }
                foreach (var ch in (terminator))
                {
                    if (partialResponse[i++] != ch)
                    {
                        return false;
                    }
                }
                return true;
            }

            /// <summary>
            /// Drops any half-read reply and the escape state, so the next character starts a fresh
            /// reply.
            /// </summary>
            public void Reset()
            {
                partialResponse.Clear();
                inBootMode = false;
                inEscape = false;
                receiveStatus = 0;
            }
        }

        /// <summary>
        /// Channel0 replies end in "&gt;&gt;" or "BOOT&gt;", and its commands are echoed followed
        /// by CR LF. Channel8 uses LF followed by 0x14 for both purposes and has no boot form.
        /// </summary>
        PerChannelData channel0Data = new PerChannelData(">>", @"BOOT>", "\r\n", @"(BOOT|>)>$");
        PerChannelData channel8Data = new PerChannelData("\n\x0014", null, "\n\x0014", @"(\r\x14)?\n\x14$");

        private PerformanceTrackerWithHistory _performanceTrackerCommandQueueCount;
        private PerformanceTrackerWithHistory _performanceTrackerCommandTime;
        private PerformanceTrackerWithHistory _performanceTrackerpendingResponseCount;

        internal HardwareInterface port;
        internal MpeProtocol mpeProtocol;

        /// <summary>
        /// Enables the performance trackers.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if [enable performance trackers]; otherwise, <c>false</c>.
        /// </value>
        private bool _enablePerformanceTrackers;
        /// <summary>
        /// The setter pushes the flag to the three trackers only when the value changes.
        /// </summary>
        public bool EnablePerformanceTrackers { get
        {
            return _enablePerformanceTrackers;
        }
        set {
                if (_enablePerformanceTrackers != value)
            {
                        _enablePerformanceTrackers = value;
                        _performanceTrackerCommandTime.IsEnabled = _enablePerformanceTrackers;
                        _performanceTrackerCommandQueueCount.IsEnabled = _enablePerformanceTrackers;
                        _performanceTrackerpendingResponseCount.IsEnabled = _enablePerformanceTrackers;
                    }
            } }

        /// <summary>
        /// Copied from the channel data each time a reply completes; true when that reply ended in
        /// the boot terminator.
        /// </summary>
        private bool _isInBootMode;

        public CommandQueue(MpeProtocol mpeProtocol, HardwareInterface port)
        {
            this.port = port;
            this.mpeProtocol = mpeProtocol;
            _performanceTrackerCommandTime = new PerformanceTrackerWithHistory("Communications Current Execution Time");
            _performanceTrackerCommandQueueCount = new PerformanceTrackerWithHistory("Communications Queue Count");
            _performanceTrackerCommandQueueCount.Units = "count";
            _performanceTrackerpendingResponseCount = new PerformanceTrackerWithHistory("Pending Response Count");
            _performanceTrackerpendingResponseCount.Units = "count";
        }

        /// <summary>
        /// Returns false for any channel value other than channel0 or channel8.
        /// </summary>
        public bool IsBusy(Channel_t channel)
        {
            return channel == Channel_t.channel0 && channel0Data.IsBusy() ||
                   channel == Channel_t.channel8 && channel8Data.IsBusy();
        }

        /// <summary>
        /// Gets the command queue count.
        /// </summary>
        /// <value>The command queue count.</value>
        public long CommandQueueCount
        {
            get
            {
                // The sum of Execute calls in progress on both channels, not the number of queued
                // replies.
                return (channel0Data?.CommandQueueCount ?? 0) + (channel8Data?.CommandQueueCount ?? 0);
            }
        }

        /// <summary>
        /// Gets a value indicating whether [command boot mode].
        /// </summary>
        /// <value><c>true</c> if [command boot mode]; otherwise, <c>false</c>.</value>
        public bool IsInBootMode
        {
            get
            {
                return _isInBootMode;
            }
        }

        [ThreadStatic]
        private string lastRawResponse;
        /// <summary>
        /// Raw text of the last reply consumed by WaitForCommandResponse. The single-command
        /// Execute resets it to null before sending.
        /// </summary>
        public string LastRawResponse
        {
            get
            {
                return lastRawResponse;
            }
        }

        /// <summary>
        /// Determines whether [is not timed out] [the specified end time MS].
        /// </summary>
        /// <param name="endTimeMS">The end time MS. Use -1 to signify no timeout</param>
        /// <returns>
        /// 	<c>true</c> if [is not time out] [the specified end time MS]; otherwise, <c>false</c>.
        /// </returns>
        private static bool IsNotTimedOut(int endTimeMS)
        {
            // A value of -1 disables the limit; otherwise the deadline is compared against
            // Environment.TickCount.
            return endTimeMS == -1 || Environment.TickCount < endTimeMS;
        }

        /// <summary>
        /// The default error pattern for CommandData. It matches "%[COMMAND n] text" or "%[ text"
        /// and puts the type in t, the number in n and the message in s. ExplicitCapture keeps only
        /// the named groups.
        /// </summary>
        public static Regex commandErrorExpression = new Regex(@"%\[(((?<t>COMMAND) (?<n>[0-9]+)\])|) (?<s>[^\r\n]+)",
        RegexOptions.Compiled | RegexOptions.ExplicitCapture | RegexOptions.IgnoreCase);

        /// <summary>
        /// Adds the form "%[COMPILE|LINK Line [path:]line] (code) - message", with an optional
        /// "##function:line##" tail captured into pe and pl.
        /// </summary>
        public static Regex runErrorExpression = new Regex(@"%\[(((?<t>COMMAND) (?<n>[0-9]+)\])|((?<t>(COMPILE|LINK)) Line ((?<p>.*):)?(?<l>[0-9]+)\] \((?<n>[0-9]*)\) -)) (((?<s>.*) ##(?<pe>.*):(?<pl>.*)##)|(?<s>[^\r\n]*))",
        RegexOptions.Compiled | RegexOptions.ExplicitCapture | RegexOptions.IgnoreCase);

        /// <summary>
        /// Adds the "%[Autorun failed (n)]" and "%[Error n]" forms. WaitForCommandResponse handles
        /// these types in its generic branch.
        /// </summary>
        public static Regex fullErrorExpression = new Regex(@"%\[(((?<t>COMMAND) (?<n>[0-9]+)\])|((?<t>(COMPILE|LINK)) Line ((?<p>.*):)?(?<l>[0-9]+)\] \((?<n>[0-9]*)\) -)|((?<t>Autorun) failed \((?<n>[0-9]+)\)\])|((?<t>Error) (?<n>[0-9]+)\])) (?<s>[^\r\n]+)",
        RegexOptions.Compiled | RegexOptions.ExplicitCapture | RegexOptions.IgnoreCase);

        public void RaiseJalvadorMessageEvent(string message)
        {
            port.RaiseJalvadorEvent(this, new JalvadorEventArgs(JalvadorEventArgs.JalvadorEventType_t.message, message));
        }

        /// <summary>
        /// This function is called to read response data coming back from the controller. There should be only
        /// one response coming back at a time because the command interface does not allow a new command to be issued
        /// until the ACK of the previous command is recieved, but thats the job of the MPE protocol. This function will
        /// use the completion string to determine when a complete response has been received. The problem is that the
        /// completion string can appear partial in the response, for example, BOOT when the real termination string is
        /// BOOT> So this function will continue read until the BOOT> is received.
        /// </summary>
        /// <returns>always true; complete responses are added to the pending response list.</returns>
        private bool CommandResponse(Channel_t channel, ICommunicationsContext context)
        {
            // Only one thread reads the port at a time. A caller that cannot take the lock returns
            // at once and goes back to scanning pendingResponseList, which the thread holding the
            // lock fills.
            if (!Monitor.TryEnter(commandResponseLock))
            {
                return true;
            }

            PerChannelData perChannelData = (channel == Channel_t.channel0 ? channel0Data : channel8Data);

            bool finished = false;

            try
            {

                // Reads one character per pass until a reply completes, a cancel flag is set, or
                // the protocol read fails or returns nothing.
                while (!finished && !port.cancel && !context.Cancel && mpeProtocol.Read(channel, out var ch, out var readLength, context)
                    && readLength > 0)
                {
                    // An ESC and the character after it are both left out of the reply text.
                    if (perChannelData.inEscape)
                    {
                        perChannelData.inEscape = false;
                    }
                    else if (0x1B == ch)
                    {
                        perChannelData.inEscape = true;
                    }
                    else
                    {
                        // Terminators are tested after every character, so a reply ends at the
                        // first point where its tail matches. For example, "BOOT" alone does not
                        // end it but "BOOT>" does.
                        perChannelData.partialResponse.Append(ch);

                        // this means it is a real response, but is identified prior to an ACK so it is not considered a command response
                        // so put it into the expected responses queue, if it is for us, in method we will look through the expected responses queue
                        if (perChannelData.CheckPartialResponseForTerminators())
                        {
                            _isInBootMode = perChannelData.inBootMode;
                            // this if part is to filter out the strings which just have a dollar sign in them.
                            if (channel == Channel_t.channel8 && perChannelData.receiveStatus == 0)
                            {
                                // The first terminator on channel8 does not end the reply.
                                // partialResponse is kept, so the queued reply contains both
                                // terminated parts.
                                perChannelData.receiveStatus = 1;
                            }
                            else
                            {
                                // Takes commandResponseLock first and pendingResponseList second,
                                // the same order Reset uses.
                                lock (pendingResponseList)
                                {
                                    // The arrival time stamped here is compared with the send time
                                    // in WaitForCommandResponse.
                                    pendingResponseList.Add(new PendingResponse_t(perChannelData.partialResponse.ToString()));
                                    _performanceTrackerpendingResponseCount.UpdateValueDirectly(pendingResponseList.Count);
                                }
                                perChannelData.partialResponse.Length = 0;
                                perChannelData.receiveStatus = 0;
                                finished = true;
                            }
                        }
                    }
                }
            }
            finally
            {
                Monitor.Exit(commandResponseLock);
            }

            // When reading stops without a complete reply, mpeProtocol.ForceACK is called. This
            // does not happen when the lock could not be taken.
            if (!finished)
            {
                mpeProtocol.ForceACK(context);
            }

            return true;
        }

        private object commandResponseLock = new object();

        /// <summary>
        /// Completed replies from both channels in arrival order, shared by all waiting callers and
        /// guarded by locking the list itself.
        /// </summary>
        List<PendingResponse_t> pendingResponseList = new List<PendingResponse_t>();

        /// <summary>
        /// A reply together with its local arrival time.
        /// </summary>
        private class PendingResponse_t
        {
            public string response { get; private set; }
            public DateTime when { get; private set; }

            public PendingResponse_t(string response)
            {
                this.response = response;
                when = DateTime.Now;
            }
        }


        private double _executionTimeOfCommand;
        /// <summary>
        /// Milliseconds taken by the last Execute, set in its finally block; the setter also feeds
        /// the tracker.
        /// </summary>
        public double ExecutionTimeOfCommand
        {
            get
            {
                return _executionTimeOfCommand;
            }
            set
            {
                _executionTimeOfCommand = value;
                _performanceTrackerCommandTime.UpdateValueDirectly(ExecutionTimeOfCommand);
            }

        }

        /// <summary>
        /// Sends several commands in one write, each followed by CR, then waits for each reply in
        /// order. Unlike the single-command overload, it neither clears context.Error nor checks
        /// for cancellation before writing. Returns false if the write fails or if any command gets
        /// no valid reply; every command is still waited for.
        /// </summary>
        public bool Execute(Channel_t channel, CommandData[] commandDatas, ICommunicationsContext context)
        {
            if (context == null)
            {
                throw new ArgumentNullException(nameof(context));
            }

            if (commandDatas == null)
            {
                throw new ArgumentNullException(nameof(commandDatas));
            }

            int numCommands = commandDatas.Length;
            if (numCommands == 0)
            {
                throw new ArgumentException(nameof(commandDatas));
            }

            // Null or empty command text in any entry is rejected before anything is sent.
            if (commandDatas.Any((cd) => String.IsNullOrEmpty(cd.command)))
            {
                throw new ArgumentException(nameof(commandDatas));
            }

            // The capacity is the total command length plus one CR per command; for example, "ab"
            // and "cde" give 7 for "ab\rcde\r".
            StringBuilder stringBuilder = new StringBuilder(commandDatas.Sum((cd) => cd.command.Length) + numCommands);
            foreach (var commandData in commandDatas)
            {
                stringBuilder.Append(commandData.command);
                stringBuilder.Append('\r');
            }

            var fullCommand = stringBuilder.ToString();

            var perChannelData = (channel == Channel_t.channel0 ? channel0Data : channel8Data);
            // Marks the channel busy until the finally block decrements the count, even after an
            // early return.
            Interlocked.Increment(ref perChannelData.commandInterfaceActive);
            _performanceTrackerCommandQueueCount.UpdateValueDirectly(CommandQueueCount);

            // Replies that arrived before this time are ignored when matching.
            var whenCommand = DateTime.Now;

            try
            {
                // Holding writeLock stops other callers that lock it from writing between the 0x03
                // prefix and the command text.
                lock (mpeProtocol.writeLock)
                {
                    // On channel0 a 0x03 character is written before the command. If that write
                    // fails, the command itself is not written.
                    if (channel == Channel_t.channel0 && !mpeProtocol.Write(channel, ((char)0x03).ToString(), context)
                        || !mpeProtocol.Write(channel, fullCommand, context))
                    {
                        context.Error.Add(new ErrorContext.MinoLinError(fullCommand, Resources.StrErrorWritingCommandToController));
                        port.RaiseJalvadorEvent(this, new JalvadorEventArgs(JalvadorEventArgs.JalvadorEventType_t.message, context.Error.ErrorString));
                        return false;
                    }
                }
                var retVal = true;

                // Each command is matched to its own reply, and all of them share the same send
                // time.
                for (int i = 0; i < numCommands; i++)
                {
                    if (!WaitForCommandResponse(channel, ref commandDatas[i], whenCommand, context))
                    {
                        retVal = false;
                    }
                }

                return retVal;
            }
            finally
            {
                // The timing and the busy count are updated on every exit path, including the
                // return after a failed write.
                ExecutionTimeOfCommand = (DateTime.Now - whenCommand).TotalMilliseconds;
                Interlocked.Decrement(ref perChannelData.commandInterfaceActive);
                _performanceTrackerCommandQueueCount.UpdateValueDirectly(CommandQueueCount);
            }
        }

        /// <summary>
        /// When either the port or the context is cancelled, records the reason in context.Error
        /// and raises a message event. A context cancellation that is not forced is reported as the
        /// command taking too long.
        /// </summary>
        internal bool CheckCancel(HardwareInterface port, ICommunicationsContext context, string command)
        {
            bool retVal = false;

            if (port.cancel)
            {
                retVal = true;
                context.Error.Add(new ErrorContext.MinoLinError(command, Resources.StrCommandCancelled));
            }
            else if (context.Cancel)
            {
                retVal = true;
                if (context.CancelReasons.IsForced())
                {
                    context.Error.Add(new ErrorContext.MinoLinError(command, Resources.StrCommandCancelled));
                }
                else
                {
                    context.Error.Add(new ErrorContext.MinoLinError(command, Resources.StrCommandTookTooLongToExecute));
                }
            }

            if (retVal)
            {
                port.RaiseJalvadorEvent(this, new JalvadorEventArgs(JalvadorEventArgs.JalvadorEventType_t.message, context.Error.ErrorString));
            }

            return retVal;
        }

        /// <summary>
        /// Sends a single command. It clears earlier errors and the last raw response, stops early
        /// on cancellation, writes the command plus CR while holding writeLock, then waits for the
        /// reply.
        /// </summary>
        public bool Execute(Channel_t channel, ref CommandData commandData, ICommunicationsContext context)
        {
            if (context == null)
            {
                throw new ArgumentNullException(nameof(context));
            }

            var command = commandData.command;

            context.Error.Clear();
            lastRawResponse = null;

            if (CheckCancel(port, context, command))
            {
                return false;
            }

            var perChannelData = (channel == Channel_t.channel0 ? channel0Data : channel8Data);
            Interlocked.Increment(ref perChannelData.commandInterfaceActive);
            _performanceTrackerCommandQueueCount.UpdateValueDirectly(CommandQueueCount);

            var whenCommand = DateTime.Now;
            try
            {
                // CR ends the command line; the text searched for in the reply uses the channel's
                // commandTerminator instead.
                var text = command + "\r";
                lock (mpeProtocol.writeLock)
                {
                    if (channel == Channel_t.channel0 && !mpeProtocol.Write(channel, ((char)0x03).ToString(), context)
                        || !mpeProtocol.Write(channel, text, context))
                    {
                        context.Error.Add(new ErrorContext.MinoLinError(command, Resources.StrErrorWritingCommandToController));
                        port.RaiseJalvadorEvent(this, new JalvadorEventArgs(JalvadorEventArgs.JalvadorEventType_t.message, context.Error.ErrorString));
                        return false;
                    }
                }

                return WaitForCommandResponse(channel, ref commandData, whenCommand, context);
            }
            finally
            {
                ExecutionTimeOfCommand = (DateTime.Now - whenCommand).TotalMilliseconds;
                Interlocked.Decrement(ref perChannelData.commandInterfaceActive);
                _performanceTrackerCommandQueueCount.UpdateValueDirectly(CommandQueueCount);
            }
        }

        /// <summary>
        /// Called to wait for response to a command that was issued
        /// </summary>
        /// <param name="channel"></param>
        /// <param name="commandData">the command; its data receives what is
        /// reponded between the response for the command and the completion string</param>
        /// <param name="whenCommand"></param>
        /// <param name="context"></param>
        /// <returns></returns>
        private bool WaitForCommandResponse(Channel_t channel, ref CommandData commandData, DateTime whenCommand, ICommunicationsContext context)
        {
            var command = commandData.command;
            var errorExpression = commandData.errorExpression;

            String response;
            string data = string.Empty;

            bool finished = false;
            bool gotResponse = false;

            var perChannelData = (channel == Channel_t.channel0 ? channel0Data : channel8Data);

            // The command is round-tripped through the port's encoding before the channel's
            // command terminator is appended; for example, "cid0" becomes "cid0\r\n" on channel0.
            // The result is the text looked for in each reply.
            var commandStr =
                CommunicationsPort.GetEncoding().GetString(CommunicationsPort.GetEncoding().GetBytes(command)) +
                perChannelData.commandTerminator;

            var terminatorExpression = perChannelData.GetTerminatorExpression(commandData.terminator);

            // CommandResponse returns true in every path, so the loop ends only when a matching
            // reply is handled or a cancel flag is set.
            while (!finished && !port.cancel && !context.Cancel
                   && CommandResponse(channel, context))
            {

                lock (pendingResponseList)
                {

                    // Stops at the first reply that contains the echo; later replies stay queued.
                    for (var index = 0; !finished && index < pendingResponseList.Count; index++)
                    {
                        var pendingResponse = pendingResponseList[index];

                        // skip responses received before the command was sent
                        if (pendingResponse.when >= whenCommand)
                        {
                            // there is this odd case where the controller will echo our command after it completes, for example:
                            // cid0 123456\rconnected to controller 00321650\rcid0\r>
                            // so what we send is in the response, but this is rare so we have to go slow
                            response = pendingResponse.response;

                            // The length check is a cheap filter before the substring search.
                            if (commandStr.Length <= response.Length)
                            {
                                int ii;

                                if ((ii = response.IndexOf(commandStr)) >= 0)
                                {
                                    // ii now points just past the echo, where the command's data
                                    // begins.
                                    ii += commandStr.Length;

                                    // The matching reply is removed here, whether it turns out to
                                    // be an error or a success.
                                    pendingResponseList.RemoveAt(index);
                                    _performanceTrackerpendingResponseCount.UpdateValueDirectly(pendingResponseList.Count);

                                    lastRawResponse = response;
                                    finished = true;

                                    // Replies without "%[" skip error parsing entirely.
                                    if (response.IndexOf("%[") != Constants.NotFound)
                                    {
                                        var match = errorExpression.Match(response);
                                        if (match.Success)
                                        {
                                            // Every error match in the reply is added, not just
                                            // the first.
                                            do
                                            {
                                                var groups = match.Groups;
                                                var errorType = groups["t"].ToString();
                                                if (errorType.Equals("COMMAND"))
                                                {
                                                    context.Error.Add(new ErrorContext.MinoLinError(command, int.Parse(groups["n"].ToString()),
                                                                                             groups["s"].ToString()));
                                                }
                                                else if (errorType.Equals("COMPILE") || errorType.Equals("LINK"))
                                                {
                                                    Int32 lineNumber;
                                                    // An unparsable line number, error code or function
                                                    // line falls back to -1, 0 and 0.
                                                    if (!Int32.TryParse(groups["l"].ToString(), out lineNumber))
                                                    {
                                                        lineNumber = -1;
                                                    }
                                                    Int32 errorCode;
                                                    if (!Int32.TryParse(groups["n"].ToString(), out errorCode))
                                                    {
                                                        errorCode = 0;
                                                    }
                                                    String message = groups["s"].ToString();
                                                    String programFunctionName = groups["pe"].ToString().Trim();
                                                    Int32 programLineNumberInFunction;
                                                    if (!Int32.TryParse(groups["pl"].ToString(), out programLineNumberInFunction))
                                                    {
                                                        programLineNumberInFunction = 0;
                                                    }

                                                    context.Error.Add(new ErrorContext.MinoLinError(errorType, lineNumber,
                                                                            programFunctionName,
                                                                            programLineNumberInFunction,
                                                                            errorCode, message));
                                                }
                                                else
                                                {
                                                    // Any other type, including an empty one, records
                                                    // the whole matched text with the number -1.
                                                    context.Error.Add(new ErrorContext.MinoLinError(command, -1, groups[0].ToString()));
                                                }
                                                match = match.NextMatch();
                                            }
                                            while (match.Success);

                                            port.RaiseJalvadorEvent(this, new JalvadorEventArgs(JalvadorEventArgs.JalvadorEventType_t.message, context.Error.ErrorString));
                                            // finished is already true, so continue ends the scan
                                            // with gotResponse still false and the data empty.
                                            continue;
                                        }
                                    }

                                    // Reached for replies without errors, and for replies whose
                                    // "%[" the error pattern did not match.
                                    if (terminatorExpression.IsMatch(response, ii))
                                    {
                                        var match = terminatorExpression.Match(response, ii);
                                        int start = ii;
                                        // The terminator pattern is anchored at the end, so the
                                        // data is everything between ii and the match. Example:
                                        // channel0 reply "cid0\r\n12\r\n>>" (12 chars), ii 6,
                                        // default match ">>" of length 2 gives len 4 and data
                                        // "12\r\n". With terminator "\r\n" the match is "\r\n>>"
                                        // and the data is "12".
                                        int len = response.Length - match.Length - start;
                                        // A zero-length gap leaves data empty but still counts as
                                        // a valid reply.
                                        if (len > 0 && start + len <= response.Length)
                                        {
                                            data = response.Substring(start, len);
                                        }

                                        if (channel == Channel_t.channel8)
                                        {
                                            // Channel8 data has every 0x14 character removed.
                                            data = Regex.Replace(data, "\x0014", "", RegexOptions.None);
                                        }

                                        gotResponse = true;
                                    }
                                    else
                                    {
                                        // A reply that contains the echo but has no terminator
                                        // match after it is reported with its full text, and the
                                        // wait ends with false.
                                        context.Error.Add(new ErrorContext.MinoLinError(command, -1, response));
                                        port.RaiseJalvadorEvent(this, new JalvadorEventArgs(JalvadorEventArgs.JalvadorEventType_t.message, context.Error.ErrorString));
                                    }
                                }
                            }
                        }
                    }
                }

                if (!finished)
                {
                    // Polls every 10 ms. There is no timeout here, only the cancel flags.
                    Thread.Sleep(10);
                }
            }
            // Called whatever the outcome, so a cancellation that ended the wait is recorded in
            // context.Error.
            CheckCancel(port, context, command);
            // data is written back even on failure, when it is empty.
            commandData.data = data;
            return gotResponse;
        }

        /// <summary>
        /// Discards all queued replies and partial input on both channels. It takes
        /// commandResponseLock first, so no reader is partway through a reply while the state is
        /// cleared.
        /// </summary>
        public void Reset()
        {
            lock (commandResponseLock)
            {
                lock (pendingResponseList)
                {
                    pendingResponseList.Clear();
                    _performanceTrackerpendingResponseCount.UpdateValueDirectly(pendingResponseList.Count);
                }
                channel0Data.Reset();
                channel8Data.Reset();
            }
        }

    }
}
