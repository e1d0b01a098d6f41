/*
 * Holds one reported error with its source, message, details, severity and clearable flag, plus an
 * occurrence counter. Each change made through its methods raises a property-changed notification,
 * so bound views refresh.
 */
using System;
using System.Threading;
using Jalvador.BaseLib;

namespace Jalvador.SharedLibrary
{
    public class ErrorEntry : NotifyPropertyChangedBase
    {
        public string Source { get; private set; }
        public string Message { get; private set; }
        public string Details { get; private set; }
        public LogMessageType MessageType { get; private set; }
        public bool CanBeCleared { get; private set; }

        private int _errorCounter;
        public int ErrorCounter
        {
            get
            {
                return _errorCounter;
            }
        }

        public ErrorEntry(string source,
                          string message,
                          string details = null,
                          LogMessageType messageType = LogMessageType.Error,
                          bool canBeCleared = true)
        {
            Source = source;
            Message = message;
            Details = details;
            MessageType = messageType;
            CanBeCleared = canBeCleared;

            // The counter starts at zero, so a newly created entry reports 0 until
            // IncrementCounter is called.
            _errorCounter = 0;
        }

        public void IncrementCounter()
        {
            // Interlocked makes the increment atomic when several threads report the same entry.
            Interlocked.Increment(ref _errorCounter);
            NotifyPropertyChanged("ErrorCounter");
        }

        public void UpdateSource(string source)
        {
            // Null or empty input and an unchanged value are ignored, so a source can be replaced
            // but never cleared, and no notification fires unless the value changes.
            if (!String.IsNullOrEmpty(source) && Source != source)
            {
                Source = source;
                NotifyPropertyChanged("Source");
            }
        }

        public void UpdateDetails(string description)
        {
            // Same rule as UpdateSource: details can change here but cannot be cleared back to
            // null.
            if (!String.IsNullOrEmpty(description) && Details != description)
            {
                Details = description;
                NotifyPropertyChanged("Details");
            }
        }

        public void UpdateMessageType(LogMessageType messageType)
        {
            if (MessageType != messageType)
            {
                MessageType = messageType;
                NotifyPropertyChanged("MessageType");
            }
        }
    }
}
