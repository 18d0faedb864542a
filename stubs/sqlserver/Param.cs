// SQL Server stand-in: reads one RPC parameter value (TYPE_INFO then value) as a SQLite value.
using System.Text;

namespace SqlServerStandIn;

static class Param
{
    public static object Read(byte[] m, ref int p, Encoding varcharEncoding)
    {
        byte type = m[p++];
        switch (type)
        {
            case 0xE7: case 0xA7: case 0xEF: case 0xAF: case 0xA5: case 0xAD:
            {
                int max = BitConverter.ToUInt16(m, p); p += 2;
                bool text = type != 0xA5 && type != 0xAD;
                if (text) p += 5;
                Encoding enc = type == 0xE7 || type == 0xEF ? Encoding.Unicode : varcharEncoding;
                byte[] data;
                if (max == 0xFFFF)
                {
                    ulong total = BitConverter.ToUInt64(m, p); p += 8;
                    if (total == ulong.MaxValue) return null;
                    var ms = new MemoryStream();
                    for (int n; (n = BitConverter.ToInt32(m, p)) != 0; p += n) { p += 4; ms.Write(m, p, n); }
                    p += 4;
                    data = ms.ToArray();
                }
                else
                {
                    int len = BitConverter.ToUInt16(m, p); p += 2;
                    if (len == 0xFFFF) return null;
                    data = m[p..(p + len)]; p += len;
                }
                return text ? enc.GetString(data) : data;
            }
            case 0x22: case 0x23: case 0x63:
            {
                p += 4;
                if (type != 0x22) p += 5;
                int len = BitConverter.ToInt32(m, p); p += 4;
                if (len == -1) return null;
                byte[] data = m[p..(p + len)]; p += len;
                return type == 0x22 ? data : (type == 0x63 ? Encoding.Unicode : varcharEncoding).GetString(data);
            }
            case 0x26: case 0x68:
            {
                p++;
                int len = m[p++];
                long v = len switch { 0 => 0, 1 => m[p], 2 => BitConverter.ToInt16(m, p), 4 => BitConverter.ToInt32(m, p), _ => BitConverter.ToInt64(m, p) };
                p += len;
                return len == 0 ? null : v;
            }
            case 0x6A: case 0x6C:
            {
                p++;
                int scale = m[p + 1]; p += 2;
                int len = m[p++];
                if (len == 0) return null;
                bool positive = m[p] == 1;
                var mag = new byte[16];
                Array.Copy(m, p + 1, mag, 0, len - 1);
                p += len;
                decimal d = new decimal(BitConverter.ToInt32(mag, 0), BitConverter.ToInt32(mag, 4), BitConverter.ToInt32(mag, 8), !positive, (byte)scale);
                // Decimal parameters are returned as double in this stub, so digits beyond double
                // precision are lost; SQL Server keeps a decimal parameter exact.
                return (double)d;
            }
            case 0x6D:
            {
                p++;
                int len = m[p++];
                double v = len == 4 ? BitConverter.ToSingle(m, p) : len == 8 ? BitConverter.ToDouble(m, p) : 0;
                p += len;
                return len == 0 ? null : v;
            }
            case 0x6F:
            {
                p++;
                int len = m[p++];
                if (len == 0) return null;
                DateTime d = len == 8
                    ? new DateTime(1900, 1, 1).AddDays(BitConverter.ToInt32(m, p)).AddMilliseconds(BitConverter.ToUInt32(m, p + 4) * 10 / 3.0)
                    : new DateTime(1900, 1, 1).AddDays(BitConverter.ToUInt16(m, p)).AddMinutes(BitConverter.ToUInt16(m, p + 2));
                p += len;
                // Date-time parameters become text to whole seconds in this stub, dropping
                // milliseconds; SQL Server keeps them as datetime values.
                return d.ToString("yyyy-MM-dd HH:mm:ss");
            }
            case 0x24:
            {
                p++;
                int len = m[p++];
                if (len == 0) return null;
                var g = new Guid(m[p..(p + 16)]); p += 16;
                return g.ToString().ToUpperInvariant();
            }
            default:
                // Any other parameter type throws in this stub, whereas SQL Server accepts it.
                throw new NotSupportedException("parameter type 0x" + type.ToString("X2"));
        }
    }
}
