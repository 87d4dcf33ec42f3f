/*
 * Carries a task's status text to ReceivedInfo handlers.
 */
using System;

namespace VideoGuider
{
    public class ResultEventArgs : EventArgs
    {
        public string Content { get; set; }
    }
}
