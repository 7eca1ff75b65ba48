/*
 * Message body that writes a date as an 8-byte double holding the milliseconds since a fixed
 * reference date, and reads it back.
 */
using System;
using LlUytmr5KigpQQaxbT6;

namespace App.Timestamps
{
    internal class TimestampBody : IMessageBody
    {
        /// <summary>
        /// With the parameterless constructor, this is taken in local time at construction.
        /// </summary>
        DateTime timestamp = DateTime.Now;
        public TimestampBody()
        {

        }

        public TimestampBody(DateTime date)
        {
            timestamp = date;
        }

        public DateTime GetTimestamp()
        {
            return timestamp;
        }

        public int BodyTotalLength
        {
            get { return 8; }
        }

        public void ToStream(byte[] array, int start)
        {
            // Dates before the reference date give a negative count.
            TimeSpan ts = timestamp - DateTime.Parse(StringDecoder.Decode("MgAwADEAMAAtADAAMQAtADAAMQAgADAAMAA6ADAAMAA6ADAAMAA="));
            byte[] milliseconds = BitConverter.GetBytes(ts.TotalMilliseconds);
            Buffer.BlockCopy(milliseconds, 0, array, start, 8);
        }

        public static TimestampBody FromBytes(byte[] array, int start)
        {
            double delta = BitConverter.ToDouble(array, start);
            // Adds the stored milliseconds to the same reference date, reversing ToStream.
            DateTime date = (DateTime.Parse(StringDecoder.Decode("MgAwADEAMAAtADAAMQAtADAAMQAgADAAMAA6ADAAMAA6ADAAMAA="))).AddMilliseconds(delta);
            return new TimestampBody(date);
        }
    }
}
