/*
 * Holds one log record with its raw parameter bytes and optional nested damper entries, and orders
 * records by SequenceNumber alone, so sorting a list puts them in sequence order.
 */
using System;
using System.Collections.Generic;

namespace PBV8015.Models
{
    public class LogEvent : IComparable<LogEvent>
    {
        public int SequenceNumber
        {
            get; set;
        }
        public DateTime TimeStamp
        {
            get; set;
        }
        public int EventId
        {
            get; set;
        }
        public string EventName
        {
            get; set;
        }
        public string Detail
        {
            get; set;
        }
        public bool ExtendedDetail
        {
            get; set;
        }

        /// <summary>
        /// TimeStamp and the other fields are ignored, and other must not be null because its
        /// SequenceNumber is read directly.
        /// </summary>
        public int CompareTo(LogEvent other)
        {
            if (this.SequenceNumber == other.SequenceNumber)
            {
                return 0;
            }
            return this.SequenceNumber.CompareTo(other.SequenceNumber);
        }

        public byte[] Parameter1 { get; set; }
        public byte[] Parameter2 { get; set; }
        public List<LogEvent> DamperDetails { get; set; }
    }
}
