/*
 * Keeps a fixed ring of 4096 chars that Put fills and Get drains. Each call holds a monitor on the
 * internal array while it moves tail or head. Indices wrap by masking with 4095, which works
 * because the size is a power of two. One slot is never filled, so head == tail means empty and
 * tail one step behind head means full, which leaves room for 4095 chars. Put copies until the
 * ring is full and returns how many chars it stored. Get copies until the ring is empty or the
 * destination is full.
 */
using System.Linq;
using System.Threading;

namespace Jalvador.CommunicationsLibrary
{
    public class CircularBuffer
    {
        /// <summary>
        /// The char array also serves as the lock object for every Put and Get.
        /// </summary>
        char[] buffer = new char[bufferSize];

        const int bufferSize = 4096;
        /// <summary>
        /// Example: tail 4095 + 1 = 4096, and 4096 &amp; 4095 = 0, so the index wraps to 0. This
        /// wrap only works while bufferSize is a power of two.
        /// </summary>
        const int bufferMask = bufferSize - 1;

        /// <summary>
        /// head is the next slot to read and tail the next slot to write; both start at 0, which is
        /// the empty state.
        /// </summary>
        int head, tail;

        public int Put(string buffer)
        {
            char[] b = buffer.ToCharArray();
            return Put(b, 0, b.Length);
        }

        public int Put(string buffer, int bufferOffset)
        {
            char[] b = buffer.ToCharArray();
            // An offset past the end gives a negative count, so nothing is stored and 0 is
            // returned.
            return Put(b, bufferOffset, b.Length - bufferOffset);
        }
        public int Put(char[] buffer, int bufferOffset, int count)
        {
            int index;
            try
            {
                Monitor.Enter(this.buffer);
                index = 0;
                // Stops early when the ring is full; the rest of the input is dropped, and the
                // return value tells the caller how many chars were stored.
                for (; index < count && !IsFull(); index++)
                {
                    this.buffer[this.tail] = buffer[bufferOffset];
                    tail = (tail + 1) & bufferMask;
                    bufferOffset++;
                }
            }
            finally
            {
                Monitor.Exit(this.buffer);
            }

            return index;
        }

        public int Put(char chr)
        {
            char[] chrs = new char[] { chr };
            return Put(chrs, 0, 1);
        }

        public int Get(ref string buffer)
        {
            int index = 0;
            try
            {
                Monitor.Enter(this.buffer);

                // The ref string is replaced, not appended to, and is left empty when the ring
                // holds nothing.
                buffer = "";
                index = 0;

                while (!IsEmpty())
                {
                    buffer += this.buffer[head].ToString();
                    head = (head + 1) & bufferMask;
                    index++;
                }
            }
            finally
            {
                Monitor.Exit(this.buffer);
            }

            return index;
        }

        public int Get(ref char[] buffer)
        {
            int index;
            try
            {
                Monitor.Enter(this.buffer);

                index = 0;
                // Fills from index 0 up to the array's length at most; slots past the returned
                // count keep their old content.
                for (; index < buffer.Count() && !IsEmpty(); index++)
                {
                    buffer[index] = this.buffer[head];
                    head = (head + 1) & bufferMask;
                }
            }
            finally
            {
                Monitor.Exit(this.buffer);
            }
            return index;
        }

        public int Get(out char buffer)
        {
            int index = 0;
            Monitor.Enter(this.buffer);
            try
            {
                // On an empty ring the out char is '\0' and the method returns 0.
                buffer = '\x0000';
                if (!IsEmpty())
                {
                    buffer = this.buffer[head];
                    head = (head + 1) & bufferMask;
                    index = 1;
                }
            }
            finally
            {
                Monitor.Exit(this.buffer);
            }
            return index;
        }

        public bool IsEmpty()
        {
            return head == tail;
        }

        public bool IsFull()
        {
            // Full when advancing tail would make it equal head, e.g. head 0 and tail 4095.
            return head == ((tail + 1) & bufferMask);
        }
    }
}
