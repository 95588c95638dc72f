/*
 * Computes CRC-32 checksums over byte arrays and uses them to frame data. prepend_crc puts the
 * 4-byte checksum in front of the data, and unprepend_crc strips it and checks it against the
 * rest. update_crc builds the lookup table on first use, and all later calls share it. The string
 * overloads convert through ASCII.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace aldeTor.Helpers
{
    public class DataHelpers
    {
        private static UInt32[] crc_table;

        private static void make_crc_table()
        {
            // The table is filled before it is published, so another thread never reads it half
            // built.
            UInt32[] table = new UInt32[256];
            UInt32 c;
            int n, k;
            for (n = 0; n < 256; n++)
            {
                c = (UInt32)n;
                for (k = 0; k < 8; k++)
                {
                    if ((c & 1) > 0)
                    {
                        c = 0xedb88320 ^ (c >> 1);
                    }
                    else
                    {
                        c = c >> 1;
                    }
                }
                table[n] = c;
            }
            crc_table = table;
        }
        
        /// <summary>
        /// Processes data from start up to start + len - 1, one byte at a time, and returns the raw
        /// register, so calls can be chained over pieces before the final inversion.
        /// </summary>
        public static UInt32 update_crc(UInt32 crc, ref byte[] data, int start, int len)
        {
            UInt32 c = crc;
            int n;
            int end = start + len;
            if (crc_table == null) make_crc_table();
            for (n = start; n < end; n++)
            {
                c = crc_table[(c ^ data[n]) & 0xff] ^ (c >> 8);
            }
            return c;
        }

        public static UInt32 crc(ref byte[] data)
        {
            // Starting the register at 0xffffffff and inverting the result gives the usual CRC-32
            // convention.
            return update_crc(0xffffffff, ref data, 0, data.GetLength(0)) ^ 0xffffffff;
        }

        public static Boolean prepend_crc(ref byte[] data)
        {
            if (data == null)
            {
                return false;
            }
            UInt32 crc_num = crc(ref data);            
            // BitConverter uses the machine's byte order, and unprepend_crc reads the checksum
            // back in that same order.
            byte[] crc_bytes = BitConverter.GetBytes(crc_num);
            int num_crc_bytes = crc_bytes.GetLength(0);
            int num_data_bytes = data.GetLength(0);
            byte[] new_data_bytes = new byte[num_data_bytes + num_crc_bytes];
            crc_bytes.CopyTo(new_data_bytes, 0);
            data.CopyTo(new_data_bytes, num_crc_bytes);
            data = new_data_bytes;
            return true;
        }

        public static Boolean prepend_crc(String text, out byte[] data)
        {
            // Characters outside ASCII become '?' before the checksum is taken.
            data = Encoding.ASCII.GetBytes(text);
            return prepend_crc(ref data);
        }

        public static Boolean unprepend_crc(ref byte[] data)
        {
            // At least one payload byte must follow the 4-byte checksum.
            if (data == null || data.GetLength(0) <= 4)
            {
                return false;
            }
            
            Boolean result = true;
            byte[] data_with_crc = data;
            int base_offset = 4;
            int new_len = data_with_crc.GetLength(0) - base_offset;
            UInt32 data_crc = BitConverter.ToUInt32(data_with_crc, 0);
            // data is replaced with the payload even when the checksum does not match, so callers
            // must check the result before using it.
            data = new byte[new_len];
            int i;
            for (i = 0; i < new_len; i++)
            {
                data[i] = data_with_crc[i + base_offset];
            }
            UInt32 new_data_crc = crc(ref data);
            if (new_data_crc != data_crc)
            {
                result = false;                
            }
            return result;
        }

        public static Boolean unprepend_crc(ref byte[] data, out String text)
        {
            text = "";
            Boolean result = unprepend_crc(ref data);
            if (result)
            {
                // Bytes outside ASCII decode as '?'.
                text = Encoding.ASCII.GetString(data);
            }
            return result;
        }
    }
}
