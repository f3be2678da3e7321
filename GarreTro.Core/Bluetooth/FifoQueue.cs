/*
 * Text buffer that callers fill with write and drain with read, either wholly, up to a character
 * count, or up to and including a search string; each read appends to the caller's StringBuilder
 * and returns that builder's total length, not the count taken.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace GarreTro.Core.Bluetooth
{
    class FifoQueue
    {

        public int getSize()
        {
            return mBufferData.Length;
        }


        public void flush()
        {
            mBufferData.Remove(0, mBufferData.Length);
        }

        public void write(string value)
        {
            mBufferData.Append(value);
        }

        public int read(StringBuilder dest)
        {
            if (mBufferData.Length > 0)
            {
                dest.Append(mBufferData);
                mBufferData.Remove(0, mBufferData.Length);
                return dest.Length;
            }

            return 0;
        }


        /// <summary>
        /// Example: buffer "abcdef" with max 4 appends "abcd" and leaves "ef"; with max 6 or more
        /// the whole buffer is taken.
        /// </summary>
        public int read(StringBuilder dest, int maxDataToBeReadFromBuffer)
        {
            if (mBufferData.Length <= maxDataToBeReadFromBuffer)
            {
                dest.Append(mBufferData);
                mBufferData.Remove(0, mBufferData.Length);
                return dest.Length;
            }
            if (mBufferData.Length > maxDataToBeReadFromBuffer)
            {
                dest.Append(mBufferData.ToString().Substring(0, maxDataToBeReadFromBuffer));
                mBufferData.Remove(0, maxDataToBeReadFromBuffer);
                return dest.Length;
            }

            return 0;
        }

        /// <summary>
        /// Example: buffer "ok\rmore" with searchFor "\r" appends "ok\r" and leaves "more"; if
        /// searchFor is absent, 0 is returned and the buffer is unchanged.
        /// </summary>
        public int read(StringBuilder dest, string searchFor)
        {
            int indexOf = mBufferData.ToString().IndexOf(searchFor);
            if (indexOf != -1)
            {
                dest.Append(mBufferData.ToString().Substring(0, indexOf + searchFor.Length));
                mBufferData.Remove(0, indexOf + searchFor.Length);
                return dest.Length;
            }

            return 0;
        }

        StringBuilder mBufferData = new StringBuilder();
    }
}
