// Stand-in for System.DirectoryServices.Protocols.BerConverter, which Mono leaves unimplemented: BER encoding and
// decoding of the format characters the parts use ({ } sequence, i integer, e enumerated, s/a string, o/O octets;
// a null string or octet string is encoded empty).
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace System.DirectoryServices.Protocols
{
    public class BerConversionException : Exception
    {
        public BerConversionException(string message) : base(message) { }
    }

    public static class BerConverter
    {
        public static byte[] Encode(string format, params object[] value)
        {
            var outer = new Stack<MemoryStream>();
            var cur = new MemoryStream();
            int n = 0;
            foreach (char c in format)
            {
                switch (c)
                {
                    case '{': outer.Push(cur); cur = new MemoryStream(); break;
                    case '}': var inner = cur.ToArray(); cur = outer.Pop(); Write(cur, 0x30, inner); break;
                    case 'i': case 'e': Write(cur, c == 'i' ? 0x02 : 0x0a, Integer(Convert.ToInt32(value[n++]))); break;
                    case 's': Write(cur, 0x04, Encoding.UTF8.GetBytes((string)value[n++] ?? "")); break;
                    case 'o': Write(cur, 0x04, (byte[])value[n++] ?? new byte[0]); break;
                    // Encode here takes only { } i e s o; format characters the library also
                    // encodes, such as b for a boolean or n for a null, throw ArgumentException in
                    // this stub.
                    default: throw new ArgumentException("Format character not supported: " + c);
                }
            }
            return cur.ToArray();
        }

        public static object[] Decode(string format, byte[] value)
        {
            var result = new List<object>();
            var ends = new Stack<int>();
            int pos = 0, end = value.Length;
            foreach (char c in format)
            {
                if (c == '}')
                {
                    pos = end;
                    end = ends.Pop();
                    continue;
                }
                int tag = c == '{' ? 0x30 : c == 'i' ? 0x02 : c == 'e' ? 0x0a : c == 'a' || c == 'O' ? 0x04 : -1;
                if (tag < 0)
                    throw new ArgumentException("Format character not supported: " + c);
                if (pos + 2 > end || value[pos] != tag)
                    throw new BerConversionException("Expected tag " + tag + " at " + pos);
                int len = ReadLength(value, ref pos, end);
                if (c == '{')
                {
                    ends.Push(end);
                    end = pos + len;
                    continue;
                }
                if (c == 'i' || c == 'e')
                {
                    int v = len > 0 && (value[pos] & 0x80) != 0 ? -1 : 0;
                    for (int k = 0; k < len; k++)
                        v = (v << 8) | value[pos + k];
                    result.Add(v);
                }
                else if (c == 'a')
                    result.Add(Encoding.UTF8.GetString(value, pos, len));
                else
                {
                    var bytes = new byte[len];
                    Array.Copy(value, pos, bytes, 0, len);
                    result.Add(bytes);
                }
                pos += len;
            }
            return result.ToArray();
        }

        static int ReadLength(byte[] value, ref int pos, int end)
        {
            pos++;
            int len = value[pos++];
            if ((len & 0x80) != 0)
            {
                int count = len & 0x7f;
                if (count < 1 || count > 4 || pos + count > end)
                    throw new BerConversionException("Invalid length at " + pos);
                len = 0;
                for (int k = 0; k < count; k++)
                    len = (len << 8) | value[pos++];
            }
            if (len < 0 || pos + len > end)
                throw new BerConversionException("Length past the end of the data at " + pos);
            return len;
        }

        static byte[] Integer(int v)
        {
            var bytes = new List<byte> { (byte)v };
            while ((v > 127 || v < -128) && bytes.Count < 4)
            {
                v >>= 8;
                bytes.Insert(0, (byte)v);
            }
            return bytes.ToArray();
        }

        static void Write(Stream s, int tag, byte[] content)
        {
            s.WriteByte((byte)tag);
            int len = content.Length;
            if (len < 0x80)
                s.WriteByte((byte)len);
            else
            {
                int count = len > 0xffffff ? 4 : len > 0xffff ? 3 : len > 0xff ? 2 : 1;
                s.WriteByte((byte)(0x80 | count));
                for (int k = count - 1; k >= 0; k--)
                    s.WriteByte((byte)(len >> (8 * k)));
            }
            s.Write(content, 0, len);
        }
    }
}
