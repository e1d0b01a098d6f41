using System;

namespace Jalvador.CommunicationsLibrary
{
    /// <summary>
    /// FREE(n) Command Wrapper Class.
    /// </summary>
    public class FREE : Command
    {
        #region Command Functions

        /// <summary>
        /// Request the memory free.
        /// </summary>
        /// <param name="commandQueue">queue</param>
        /// <param name="freeMemory">memory free returned from the command</param>
        /// <param name="context">Error handling context</param>
        /// <returns>true if valid response to the driver else false</returns>
        public static bool Execute(CommandQueue commandQueue, out int freeMemory, ICommunicationsContext context)
        {
            freeMemory = 0;
            string response;

            // The index [0] is part of the command text sent to the controller; the reply is
            // expected to be a single integer.
            if (!Execute(commandQueue, "?FREE[0];", out response, context))
            {
                return false;  // abort if the command didn't succeed
            }

            if (string.IsNullOrEmpty(response))
            {
                return false;  // abort if we somehow got a null reply
            }

            // Replies with a decimal point, such as "1024.0000", fail int.TryParse, and then the
            // call returns false with freeMemory left at 0.
            return int.TryParse(response, out freeMemory);
        }

        #endregion

    }

    /// <summary>
    /// [GET/SET] Time() Command Wrapper Class.
    /// </summary>
    public class TIME : Command
    {
        #region Command Functions

        /// <summary>
        /// Read the current time off the controller.
        /// </summary>
        /// <param name="commandQueue">queue</param>
        /// <param name="timeValue">Time value returned from the command</param>
        /// <param name="context">Error handling context.</param>
        /// <returns>true if valid response OK else false</returns>
        public static bool ExecuteGet(CommandQueue commandQueue, out int timeValue, ICommunicationsContext context)
        {
            timeValue = 0;
            string response;

            if (!Execute(commandQueue, "?TIME[0];", out response, context))
            {
                return false;  // abort if the command didn't succeed
            }

            if (string.IsNullOrEmpty(response))
            {
                return false;  // abort if we somehow got a null reply
            }

            // Uses the same integer-only parse as FREE, so a reply with a decimal point makes the
            // call fail and leaves timeValue at 0.
            return int.TryParse(response, out timeValue);
        }

        /// <summary>
        /// Receives the time from the controller in the HH:MM:SS format
        /// </summary>
        /// <param name="commandQueue">queue</param>
        /// <param name="timeString">Value returned from the command</param>
        /// <param name="context">Error handling context</param>
        /// <returns>true if string is valid, false if not</returns>
        public static bool ExecuteGet(CommandQueue commandQueue, out string timeString, ICommunicationsContext context)
        {
            // The raw string reply is returned unparsed, and the return value only reflects
            // whether the command itself succeeded.
            return Execute(commandQueue, "?TIME$;", out timeString, context);
        }

        /// <summary>
        /// Set the time on the controller.
        /// </summary>
        /// <param name="commandQueue">queue</param>
        /// <param name="date">time to be applied to controller in DateTime format.</param>
        /// <param name="context">Error handling context.</param>
        /// <returns>true if successfully set the time else false</returns>
        public static bool ExecuteSet(CommandQueue commandQueue, DateTime date, ICommunicationsContext context)
        {
            // Only the hour, minute and second are sent; the date part of the DateTime is ignored.
            return ExecuteSet(commandQueue, date.Hour, date.Minute, date.Second, context);
        }

        /// <summary>
        /// Set the time on the controller.
        /// </summary>
        /// <param name="commandQueue">queue</param>
        /// <param name="hour">hour to be applied</param>
        /// <param name="minute">minute to be applied</param>
        /// <param name="second">second to be applied</param>
        /// <param name="context">Error handling context.</param>
        /// <returns>true if successfully set the time else false</returns>
        public static bool ExecuteSet(CommandQueue commandQueue, int hour, int minute, int second, ICommunicationsContext context)
        {
            // format string, padding to 2 digits
            string cmd = String.Format("TIME={0:D2}:{1:D2}:{2:D2}", hour, minute, second);

            return Execute(commandQueue, cmd, context);
        }

        #endregion

    }

    /// <summary>
    /// [GET/SET] Date() Command Wrapper Class.
    /// </summary>
    public class DATE : Command
    {
        #region Command Functions

        /// <summary>
        /// Read the current date off the controller.
        /// </summary>
        /// <param name="commandQueue">queue</param>
        /// <param name="dateValue">Date value returned from the command</param>
        /// <param name="context">Error handling context.</param>
        /// <returns>true if valid response OK else false</returns>
        public static bool ExecuteGet(CommandQueue commandQueue, out int dateValue, ICommunicationsContext context)
        {
            dateValue = 0;
            string response;

            if (!Execute(commandQueue, "?DATE[0];", out response, context))
            {
                return false;  // abort if the command didn't succeed
            }

            if (string.IsNullOrEmpty(response))
            {
                return false;  // abort if we somehow got a null reply
            }

            return int.TryParse(response, out dateValue);
        }

        /// <summary>
        /// Read the current date off the controller.
        /// </summary>
        /// <param name="commandQueue">queue</param>
        /// <param name="date">Date value returned from the command</param>
        /// <param name="context">Error handling context.</param>
        /// <returns>true if valid response else false</returns>
        public static bool ExecuteGet(CommandQueue commandQueue, out DateTime date, ICommunicationsContext context)
        {
            // DateTime.Now is only the placeholder for failure paths; on success it is overwritten
            // by the parsed controller date.
            date = DateTime.Now;
            string response;

            // Asks for day, month and year as three values joined by literal commas in a single
            // reply, so fields[0] is the day and fields[2] is the year.
            if (!Execute(commandQueue, "?DATE(0)[0],\",\",DATE(1)[0],\",\",DATE(2)[0];", out response, context))
            {
                return false;  // abort if the command didn't succeed
            }

            // get the date fields
            string[] fields = response.Split(',');

            // if we didn't get the number of fields we expected, return an error
            if (fields.Length < 3)
            {
                context.Error.Add(new ErrorContext.MinoLinError("DATE", Jalvador.CommunicationsLibrary.Properties.Resources.ErrUnexpectedResponse));
                return false;
            }

            // parse each expected field, returning an error if they are mis-formatted
            int day, month, year;
            if (!int.TryParse(fields[0], out day) ||
                !int.TryParse(fields[1], out month) ||
                !int.TryParse(fields[2], out year))
            {
                context.Error.Add(new ErrorContext.MinoLinError("DATE", Jalvador.CommunicationsLibrary.Properties.Resources.ErrUnexpectedResponse));
                return false;
            }

            // build the DateTime from the fields
            date = new DateTime(year, month, day);

            // OK!
            return true;
        }

        /// <summary>
        /// Read the current date from the controller in formatted string
        /// </summary>
        /// <param name="commandQueue">queue</param>
        /// <param name="dateString">Value returned from the command</param>
        /// <param name="context">Error handling context.</param>
        /// <returns>true if string is valid, false if not</returns>
        public static bool ExecuteGet(CommandQueue commandQueue, out string dateString, ICommunicationsContext context)
        {
            return Execute(commandQueue, "?DATE$;", out dateString, context);
        }

        /// <summary>
        /// Set the date on the controller.
        /// </summary>
        /// <param name="commandQueue">queue</param>
        /// <param name="date">Date to be applied to controller in DateTime format.</param>
        /// <param name="context">Error handling context.</param>
        /// <returns>true if successfully set else false</returns>
        public static bool ExecuteSet(CommandQueue commandQueue, DateTime date, ICommunicationsContext context)
        {
            // Forwarded in the order year, month, day, to match the parameter order of the
            // overload below.
            return ExecuteSet(commandQueue, date.Year, date.Month, date.Day, context);
        }

        /// <summary>
        /// Set the date on the controller.
        /// </summary>
        /// <param name="commandQueue">queue</param>
        /// <param name="year">year to be applied</param>
        /// <param name="month">month to be applied</param>
        /// <param name="day">day to be applied</param>
        /// <param name="context">Error handling context.</param>
        /// <returns>true if successfully set else false</returns>
        public static bool ExecuteSet(CommandQueue commandQueue, int year, int month, int day, ICommunicationsContext context)
        {
            // format string, padding to 2 digits
            string cmd = String.Format("DATE={0:D2}:{1:D2}:{2:D2}", day, month, year % 100);

            return Execute(commandQueue, cmd, context);
        }

        #endregion

    }


}
