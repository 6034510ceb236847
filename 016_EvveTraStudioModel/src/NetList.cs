/*
 * Holds an ordered list of messages, which starts empty and is filled by callers through Messages.
 */
using System.Collections.Generic;
using System.Drawing.Drawing2D;
using GalaSoft.MvvmLight;

namespace EvveTra.Studio.Model
{
    public class NetList
    {
        public List<Message> Messages { get; private set; }

        public NetList()
        {
            Messages = new List<Message>();
        }
    }
}
