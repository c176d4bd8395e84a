using System;
using System.Collections.Generic;
using System.Linq;

namespace RALROZA.Model
{
    /// <summary>
    /// The stored form of a set of ids in a row: four bytes an id, in the machine's byte order.
    /// </summary>
    public static class IntSetBytes
    {
        public static byte[] ToBytes(HashSet<int> set)
        {
            var ids = (set ?? new HashSet<int>()).ToArray();
            var bytes = new byte[ids.Length * sizeof(int)];
            for (int i = 0; i < ids.Length; i++)
            {
                BitConverter.TryWriteBytes(new Span<byte>(bytes, i * sizeof(int), sizeof(int)), ids[i]);
            }
            return bytes;
        }

        public static HashSet<int> FromBytes(byte[] value)
        {
            var ids = new HashSet<int>();
            if (value != null)
            {
                for (int i = 0; i + sizeof(int) <= value.Length; i += sizeof(int))
                {
                    ids.Add(BitConverter.ToInt32(value, i));
                }
            }
            return ids;
        }
    }
}
