/*
 * Builds and reads a flat byte stream of tag-length-value entries, each one a 2-byte tag, a 2-byte
 * length and then the value bytes, with numbers written most significant byte first on
 * little-endian machines. The AddToDictionary overloads turn typed values into bytes through the
 * convertToByteArray family. They serialize each one with TlvSerializer and append it to the
 * instance's buffer, while Size counts the bytes added. The static deserializers walk such a
 * stream entry after entry from a start index until they land exactly on its end, and the
 * convertTo readers turn value bytes back into typed values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security;
using System.Text;

namespace AuthenticateProfileEditor.Helper
{
    // This code is written with the following assumptions:
    // 1. Length of the data can be at most 2^15 - 1
    // 2. Tag for the data is less than 2^16
    // 3. No hiearchy yet. If hiearchy is required we can add if it is required.

    [Serializable]
    public class TlvDictionary
    {
        /// <summary>
        /// Backs Size; each append adds 4 header bytes plus the value length, so entries of 3 and 5
        /// bytes bring it to 16.
        /// </summary>
        public int _size;
        public struct TagVsValue
        {
            public short Tag { get; set; }
            public byte[] Value { get; set; }

            public static TagVsValue Make(short tag, byte[] value)
            {
                return new TagVsValue() { Tag = tag, Value = value };
            }
        }

        /// <summary>
        /// Null until the first append; mergeArrays skips a null part, so the first append needs no
        /// special case.
        /// </summary>
        private byte[] _dictionary;
        public int Size
        {
            private set { _size = value; }
            get { return _size; }
        }

        public byte[] Dictionary
        {
            private set { _dictionary = value; }
            get { return _dictionary; }
        }

        /// <summary>
        /// Sums the lengths of the non-null parts, then copies them in list order into one array of
        /// exactly that size; an all-null or empty list gives a zero-length array.
        /// </summary>
        public static byte[] mergeArrays(List<byte[]> arrays)
        {
            int size = 0; int curr = 0;
            foreach (byte[] res in arrays)
            {
                if (res != null)
                    size += res.Length;
            }
            byte[] task = new byte[size];

            foreach (byte[] res in arrays)
            {
                if (res != null)
                {
                    Buffer.BlockCopy(res, 0, task, curr, res.Length);
                    curr += res.Length;
                }
            }
            return task;
        }

        /// <summary>
        /// Returns a reversed copy and leaves the input untouched; the converters use it to flip
        /// BitConverter's output, which follows the machine's byte order.
        /// </summary>
        public static byte[] Reverse(byte[] array)
        {
            int length = array.Length;
            byte[] new_array = new byte[length];
            for (int i = 0; i < length; i++)
            {
                new_array[i] = array[length - i - 1];
            }
            return new_array;
        }

        #region To byte convertions

        /// <summary>
        /// Null or empty text gives null, which AddToDictionary(short, byte[]) skips, so an empty
        /// string never becomes an entry.
        /// </summary>
        public static byte[] convertToByteArray(string value)
        {
            return String.IsNullOrEmpty(value) ? null : System.Text.Encoding.UTF8.GetBytes(value);
        }

        public static byte[] convertToByteArray(int value)
        {
            return Reverse(BitConverter.GetBytes(value));
        }

        public static byte[] convertToByteArray(long value)
        {
            byte[] bytes = BitConverter.GetBytes(value);
            // On a little-endian machine, values that fit in an int keep the four low-order bytes,
            // so 5L becomes 00 00 00 05 and -1L becomes FF FF FF FF; 2^32 keeps all eight: 00 00
            // 00 01 00 00 00 00.
            if (Int32.MaxValue >= value && Int32.MinValue <= value)
            {
                bytes = bytes.Take(4).ToArray();
                return Reverse(bytes);
            }
            else
            {
                return Reverse(bytes);
            }
            
        }

        public static byte[] convertToByteArray(short value)
        {
            return Reverse(BitConverter.GetBytes(value));
        }

        public static byte[] convertToByteArray(bool value)
        {
            // Always 4 bytes with the flag in the last one, so true gives 00 00 00 01.
            return (new byte[] { 0x0, 0x0, 0x0, Convert.ToByte(value) });
        }
        #endregion End Byte Convertions

        #region from byte convertions

        public static string convertToString(byte[] value)
        {
            if (value != null && value.Length != 0)
                return Encoding.UTF8.GetString(value);
             
                return null;
        }

        public static int convertToInt(byte[] value)
        {
            if (value == null || value.Length == 0)
                throw new Exception("Invalid byte to Integer conversion");

            // Reads the first four bytes of the reversed copy, so input needs at least 4 bytes and
            // only its last four count; 00 00 01 02 gives 258.
            return BitConverter.ToInt32(Reverse(value), 0);
        }

        public static long convertToLong(byte[] value)
        {
            if (value == null || value.Length == 0)
                throw new Exception("Invalid byte to Long conversion");
			
            byte[] array;
            // Eight or more bytes: the last eight are read. Shorter input fills the low-order
            // bytes and is sign-extended from the high bit of value[0], so FF FE gives -2 and 00
            // 00 00 05 gives 5.
            if (value.Length >= 8)
            {
                array = Reverse(value);
            }
            else
            {
                array = new byte[8];
                for (int i = 0; i < value.Length; i++)
                {
                    array[i] = value[(value.Length - 1) - i];
                }
                if ((value[0] & 0x80) != 0)
                {
                    for (int i = value.Length; i < 8; i++)
                    {
                        array[i] = 0xFF;
                    }
                }
            }
            return BitConverter.ToInt64(array, 0);
        }

        public static short convertToInt16(byte[] value)
        {
            if (value == null || value.Length == 0)
                throw new Exception("Invalid byte to Integer 16 conversion");
			
			return BitConverter.ToInt16(Reverse(value), 0);
        }

        public static bool convertToBool(byte[] value)
        {
            if (value == null || value.Length == 0)
                throw new Exception("Invalid byte to Boolean conversion");

            // Only the last input byte decides the result: any nonzero value gives true.
            return BitConverter.ToBoolean(Reverse(value), 0);
        }

        #endregion

        #region Serializers and de-serializer

        /// <summary>
        /// The length is written as passed, unchecked against value; tag 0x7C02, length 3 and value
        /// AA BB CC give 7C 02 00 03 AA BB CC.
        /// </summary>
        public static byte[] TlvSerializer(short tag, short length, byte[] value)
        {
            List<byte[]> task = new List<byte[]>();
            byte[] tags = convertToByteArray(tag);

            byte[] len = convertToByteArray(length);

            task.Add(tags);
            task.Add(len);
            task.Add(value);

            return mergeArrays(task);
        }

        public void AddToDictionary(short tag, short length, byte[] value)
        {
            byte[] ser = TlvSerializer(tag, length, value);

            // Counts the real value length, not the length argument, and needs a non-null value.
            _size += 4 + value.Length;

            List<byte[]> tmp = new List<byte[]>();

            tmp.Add(_dictionary);
            tmp.Add(ser);

            // Each append copies everything added so far into a new array.
            _dictionary = mergeArrays(tmp);
        }

        public void AddToDictionary(short tag, byte[] value)
        {
            // Convert.ToInt16 throws OverflowException above 32767 bytes, keeping the length
            // within the signed 2-byte field.
            if (value != null && value.Length != 0)
            {
                AddToDictionary(tag, Convert.ToInt16(value.Length), value);
            }
        }

        public void AddToDictionary(short tag, string value)
        {
            AddToDictionary(tag, convertToByteArray(value));
        }

        public void AddToDictionary(short tag, long value)
        {
            AddToDictionary(tag, convertToByteArray(value));
        }

        public void AddToDictionary(short tag, short value)
        {
            AddToDictionary(tag, convertToByteArray(value));
        }

        public void AddToDictionary(short tag, int value)
        {
            AddToDictionary(tag, convertToByteArray(value));
        }

        public void AddToDictionary(short tag, bool value)
        {
            AddToDictionary(tag, convertToByteArray(value));
        }

        /// <summary>
        /// Collects only the values, in stream order; tags are skipped.
        /// </summary>
        public static List<byte[]> DeSerializeToTlvDictionary(byte[] SeralizedTlvDictionary, int index = 0)
        {
            List<byte[]> TlvValues = new List<byte[]>();

            bool status = false;
            while (!status)
            {
                byte[] len = new byte[2];
                len[0] = SeralizedTlvDictionary[index + 2];
                len[1] = SeralizedTlvDictionary[index + 3];

                // Read as a signed short, so a first length byte with its high bit set makes the
                // size negative and new byte[] throws.
                short length = BitConverter.ToInt16(Reverse(len), 0);

                byte[] value = new byte[length];
                int z = 0; index += 4;
                for (int i = index; i < index + length; i++)
                {
                    value[z] = SeralizedTlvDictionary[i];
                    z++;
                }
                TlvValues.Add(value);
                index += value.Length;
                // Stops only when an entry ends exactly at the array end; a start index at the
                // end, or trailing bytes shorter than a header, makes a read run past the array
                // and throw.
                if (index == SeralizedTlvDictionary.Length)
                    status = true;
            }

            return TlvValues;
        }

        public static List<TagVsValue> DeSerializeToTlvDictionaryWithTags(byte[] SeralizedTlvDictionary, int index = 0)
        {
            List<TagVsValue> TlvValues = new List<TagVsValue>();

            bool status = false;
            while (!status)
            {
                byte[] tags = new byte[2];
                tags[0] = SeralizedTlvDictionary[index];
                tags[1] = SeralizedTlvDictionary[index + 1];

                short tag = BitConverter.ToInt16(Reverse(tags), 0);

                byte[] len = new byte[2];
                len[0] = SeralizedTlvDictionary[index + 2];
                len[1] = SeralizedTlvDictionary[index + 3];

                short length = BitConverter.ToInt16(Reverse(len), 0);

                byte[] value = new byte[length];
                int z = 0; index += 4;
                for (int i = index; i < index + length; i++)
                {
                    value[z] = SeralizedTlvDictionary[i];
                    z++;
                }
                TlvValues.Add(TagVsValue.Make(tag, value));
                index += value.Length;
                if (index == SeralizedTlvDictionary.Length)
                    status = true;
            }

            return TlvValues;
        }
        #endregion
    }
}
