/*
 * Event data carrying one message string, fixed by the constructor since its setter is private.
 */
using System;

namespace Bible.Module.Common.Controls
{
    public class SearchProgressEventArgs : EventArgs
    {
        public string Message { get; private set; }

        public SearchProgressEventArgs(string message)
        {
            Message = message;
        }
    }
}
