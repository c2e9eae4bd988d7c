// Stand-in for the instrument at the other end of the port (the power meter with its sensor, or
// the signal analyzer): it answers each query with the reply set for it, and records every command.
using System;
using System.Collections.Generic;
using Agilent.Etms.Drivers.Interfaces;

namespace Agilent.Etms.Drivers
{
    public class SimulatedInstrument : IDirectIO
    {
        readonly Queue<string> mPendingReplies = new Queue<string>();

        /// <summary>
        /// What the instrument answers, keyed by a query's text up to and including its first '?'.
        /// </summary>
        public Dictionary<string, string> Replies { get; } = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Every command written, in order.
        /// </summary>
        public List<string> Commands { get; } = new List<string>();

        public int DeviceTimeOutmSec { get; set; }

        public void WriteDevice(string command)
        {
            Commands.Add(command);
            int end = command.IndexOf('?');
            string reply;
            // A query with no reply puts up nothing, as an instrument that stays silent.
            if (end >= 0 && Replies.TryGetValue(command.Substring(0, end + 1), out reply))
                mPendingReplies.Enqueue(reply);
        }

        public void ReadDevice(ref string response)
        {
            if (mPendingReplies.Count == 0)
                throw new TimeoutException("No reply before the timeout");
            response = mPendingReplies.Dequeue();
        }

        public void Clear()
        {
            mPendingReplies.Clear();
        }
    }
}
