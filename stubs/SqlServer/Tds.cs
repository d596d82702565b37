// Stand-in for SQL Server: TDS data types, and the reading and writing of TDS tokens and values.
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Globalization;
using System.IO;
using System.Text;

namespace SqlServerStandIn
{
    /// <summary>
    /// A column's or parameter's TDS type: INTN, BITN, FLTN, MONEYN, DATETIMN, DATEN, DATETIME2N, GUID and DECIMALN
    /// with their byte length, NVARCHAR, VARCHAR and VARBINARY with their maximum length (0xFFFF for max, sent in
    /// chunks). TEXT and NTEXT are parameters only.
    /// </summary>
    internal sealed class TdsColumn
    {
        public const byte Guid = 0x24, IntN = 0x26, DecimalN = 0x6A, NumericN = 0x6C, BitN = 0x68, FloatN = 0x6D,
            MoneyN = 0x6E, DateTimeN = 0x6F, Date = 0x28, DateTime2 = 0x2A, Text = 0x23, NText = 0x63,
            VarBinary = 0xA5, VarChar = 0xA7, Binary = 0xAD, Char = 0xAF, NVarChar = 0xE7, NChar = 0xEF;

        public byte Type;
        public int Length;
        public byte Precision;
        public byte Scale;
        public string Name = "";

        public bool IsText
        {
            get { return Type == NVarChar || Type == NChar || Type == VarChar || Type == Char; }
        }

        public bool IsVariable
        {
            get { return IsText || Type == VarBinary || Type == Binary; }
        }

        /// <summary>
        /// The TDS type for a MariaDB column; what has no closer type goes as text.
        /// </summary>
        public static TdsColumn For(DbColumn column)
        {
            Type t = column.DataType;
            TdsColumn c = new TdsColumn { Name = column.ColumnName ?? "" };
            if (t == typeof(long) || t == typeof(uint)) { c.Type = IntN; c.Length = 8; }
            else if (t == typeof(int) || t == typeof(ushort)) { c.Type = IntN; c.Length = 4; }
            else if (t == typeof(short) || t == typeof(sbyte)) { c.Type = IntN; c.Length = 2; }
            else if (t == typeof(byte)) { c.Type = IntN; c.Length = 1; }
            else if (t == typeof(bool) || (column.DataTypeName == "BIT" && column.ColumnSize == 1)) { c.Type = BitN; c.Length = 1; }
            else if (t == typeof(double)) { c.Type = FloatN; c.Length = 8; }
            else if (t == typeof(float)) { c.Type = FloatN; c.Length = 4; }
            else if (t == typeof(decimal) || t == typeof(ulong)) { c.Type = DecimalN; c.Length = 17; c.Precision = 38; c.Scale = (byte)(column.NumericScale ?? 0); }
            else if (t == typeof(DateTime)) { c.Type = DateTimeN; c.Length = 8; }
            else if (t == typeof(System.Guid)) { c.Type = Guid; c.Length = 16; }
            else if (t == typeof(byte[])) { c.Type = VarBinary; c.Length = 0xFFFF; }
            else { c.Type = NVarChar; c.Length = 0xFFFF; }
            return c;
        }
    }

    internal sealed class RpcParameter
    {
        public string Name;
        public bool Output;
        public TdsColumn Column;
        public object Value;
    }

    internal sealed class TdsReader
    {
        private static readonly DateTime Base = new DateTime(1900, 1, 1);
        private readonly byte[] data;
        private int position;

        public TdsReader(byte[] data, int position)
        {
            this.data = data;
            this.position = position;
        }

        public bool AtEnd
        {
            get { return position >= data.Length; }
        }

        public byte Byte()
        {
            return data[position++];
        }

        public int UShort()
        {
            position += 2;
            return BitConverter.ToUInt16(data, position - 2);
        }

        public byte[] Bytes(int count)
        {
            byte[] bytes = new byte[count];
            Array.Copy(data, position, bytes, 0, count);
            position += count;
            return bytes;
        }

        public string Unicode(int characters)
        {
            return Encoding.Unicode.GetString(Bytes(characters * 2));
        }

        /// <summary>
        /// A TEXT or NTEXT parameter goes on, and back where it is an output, as VARCHAR(max) or NVARCHAR(max).
        /// </summary>
        public RpcParameter Parameter()
        {
            RpcParameter p = new RpcParameter { Name = Unicode(Byte()) };
            p.Output = (Byte() & 0x01) != 0;
            p.Column = TypeInfo();
            p.Value = Value(p.Column);
            if (p.Column.Type == TdsColumn.Text || p.Column.Type == TdsColumn.NText)
            {
                p.Column.Type = p.Column.Type == TdsColumn.Text ? TdsColumn.VarChar : TdsColumn.NVarChar;
                p.Column.Length = 0xFFFF;
            }
            return p;
        }

        private TdsColumn TypeInfo()
        {
            TdsColumn c = new TdsColumn { Type = Byte() };
            switch (c.Type)
            {
                case TdsColumn.IntN: case TdsColumn.BitN: case TdsColumn.FloatN: case TdsColumn.DateTimeN: case TdsColumn.Guid:
                case TdsColumn.MoneyN:
                    c.Length = Byte();
                    break;
                case TdsColumn.Date:
                    c.Length = 3;
                    break;
                case TdsColumn.DateTime2:
                    c.Scale = Byte();
                    c.Length = 3 + (c.Scale <= 2 ? 3 : c.Scale <= 4 ? 4 : 5);
                    break;
                case TdsColumn.Text: case TdsColumn.NText:
                    Bytes(4 + 5);
                    break;
                case TdsColumn.DecimalN: case TdsColumn.NumericN:
                    c.Length = Byte();
                    c.Precision = Byte();
                    c.Scale = Byte();
                    break;
                case TdsColumn.VarBinary: case TdsColumn.Binary:
                    c.Length = UShort();
                    break;
                case TdsColumn.NVarChar: case TdsColumn.NChar: case TdsColumn.VarChar: case TdsColumn.Char:
                    c.Length = UShort();
                    Bytes(5);
                    break;
                default:
                    // TIME, DATETIMEOFFSET, XML, table-valued and other types that SQL Server
                    // accepts as parameters are refused here with NotSupportedException.
                    throw new NotSupportedException("TDS type 0x" + c.Type.ToString("X2") + " is not served");
            }
            return c;
        }

        private object Value(TdsColumn c)
        {
            if (c.Type == TdsColumn.Text || c.Type == TdsColumn.NText)
            {
                int count = BitConverter.ToInt32(Bytes(4), 0);
                // Single-byte text, both here and for VARCHAR and CHAR below, is decoded as
                // Latin1, and the collation sent with it is skipped. SQL Server decodes such text
                // with the code page of that collation.
                return count == -1 ? null : (c.Type == TdsColumn.NText ? Encoding.Unicode : Encoding.Latin1).GetString(Bytes(count));
            }
            if (c.IsVariable)
            {
                byte[] bytes = c.Length == 0xFFFF ? Chunks() : Counted();
                if (bytes == null) return null;
                if (!c.IsText) return bytes;
                return (c.Type == TdsColumn.NVarChar || c.Type == TdsColumn.NChar ? Encoding.Unicode : Encoding.Latin1).GetString(bytes);
            }
            int length = Byte();
            if (length == 0) return null;
            byte[] v = Bytes(length);
            switch (c.Type)
            {
                case TdsColumn.IntN:
                    return length == 1 ? v[0] : length == 2 ? BitConverter.ToInt16(v, 0) : length == 4 ? BitConverter.ToInt32(v, 0) : (object)BitConverter.ToInt64(v, 0);
                case TdsColumn.BitN:
                    return v[0] != 0;
                case TdsColumn.FloatN:
                    return length == 4 ? BitConverter.ToSingle(v, 0) : (object)BitConverter.ToDouble(v, 0);
                case TdsColumn.Guid:
                    return new Guid(v);
                case TdsColumn.DateTimeN:
                    return length == 4
                        ? Base.AddDays(BitConverter.ToUInt16(v, 0)).AddMinutes(BitConverter.ToUInt16(v, 2))
                        : Base.AddDays(BitConverter.ToInt32(v, 0)).AddTicks((long)Math.Round(BitConverter.ToUInt32(v, 4) * (TimeSpan.TicksPerSecond / 300.0)));
                case TdsColumn.MoneyN:
                    return (length == 4 ? BitConverter.ToInt32(v, 0) : ((long)BitConverter.ToInt32(v, 0) << 32) | BitConverter.ToUInt32(v, 4)) / 10000m;
                case TdsColumn.Date: case TdsColumn.DateTime2:
                    byte[] time = new byte[8];
                    Array.Copy(v, 0, time, 0, length - 3);
                    return DateTime.MinValue.AddDays(v[length - 3] | v[length - 2] << 8 | v[length - 1] << 16)
                        .AddTicks(BitConverter.ToInt64(time, 0) * (long)Math.Pow(10, 7 - c.Scale));
                default:
                    byte[] m = new byte[16];
                    Array.Copy(v, 1, m, 0, length - 1);
                    return new decimal(BitConverter.ToInt32(m, 0), BitConverter.ToInt32(m, 4), BitConverter.ToInt32(m, 8), v[0] == 0, c.Scale);
            }
        }

        private byte[] Counted()
        {
            int length = UShort();
            return length == 0xFFFF ? null : Bytes(length);
        }

        private byte[] Chunks()
        {
            ulong total = BitConverter.ToUInt64(Bytes(8), 0);
            if (total == ulong.MaxValue) return null;
            MemoryStream bytes = new MemoryStream();
            int chunk;
            while ((chunk = BitConverter.ToInt32(Bytes(4), 0)) > 0)
                bytes.Write(Bytes(chunk), 0, chunk);
            return bytes.ToArray();
        }
    }

    internal sealed class TdsWriter
    {
        /// <summary>
        /// One fixed collation is reported for the session and sent with every text column and
        /// output parameter. SQL Server reports the actual collation of the database or column.
        /// </summary>
        private static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };
        private static readonly DateTime Base = new DateTime(1900, 1, 1);
        private readonly MemoryStream buffer = new MemoryStream();

        public byte[] ToArray()
        {
            return buffer.ToArray();
        }

        public void Byte(int value)
        {
            buffer.WriteByte((byte)value);
        }

        public void Bytes(byte[] value)
        {
            buffer.Write(value, 0, value.Length);
        }

        public void UShort(int value)
        {
            Bytes(BitConverter.GetBytes((ushort)value));
        }

        public void BigEndianUShort(int value)
        {
            Byte(value >> 8);
            Byte(value);
        }

        public void BVarChar(string value)
        {
            Byte(value.Length);
            Bytes(Encoding.Unicode.GetBytes(value));
        }

        public void EnvChange(int type, string value)
        {
            Byte(0xE3);
            // Only the new value is sent, and the old value is always empty. SQL Server also sends
            // the value being replaced, such as the previous database or packet size.
            UShort(3 + value.Length * 2);
            Byte(type);
            BVarChar(value);
            Byte(0);
        }

        public void CollationChange()
        {
            Byte(0xE3);
            UShort(8);
            Byte(7);
            Byte(5);
            Bytes(Collation);
            Byte(0);
        }

        public void LoginAck()
        {
            const string name = "SQL Server stand-in";
            Byte(0xAD);
            UShort(1 + 4 + 1 + name.Length * 2 + 4);
            Byte(1);
            Bytes(new byte[] { 0x74, 0x00, 0x00, 0x04 });
            BVarChar(name);
            Bytes(new byte[] { 15, 0, 7, 208 });
        }

        public void Done(byte token, int status, int command, long count)
        {
            Byte(token);
            UShort(status);
            UShort(command);
            Bytes(BitConverter.GetBytes(count));
        }

        public void Error(int number, string message)
        {
            Byte(0xAA);
            UShort(4 + 1 + 1 + 2 + message.Length * 2 + 1 + 1 + 4);
            Bytes(BitConverter.GetBytes(number));
            // State is always 1, severity always 16, server and procedure names are empty and the
            // line is 1. SQL Server reports the actual state, severity, server, procedure and line
            // of each error.
            Byte(1);
            Byte(16);
            UShort(message.Length);
            Bytes(Encoding.Unicode.GetBytes(message));
            Byte(0);
            Byte(0);
            Bytes(BitConverter.GetBytes(1));
        }

        public void ReturnStatus(int value)
        {
            Byte(0x79);
            Bytes(BitConverter.GetBytes(value));
        }

        public void ReturnValue(int ordinal, RpcParameter p, object value)
        {
            Byte(0xAC);
            UShort(ordinal);
            BVarChar(p.Name);
            Byte(0x01);
            Bytes(new byte[6]);
            TypeInfo(p.Column);
            Value(p.Column, value is DBNull ? null : value);
        }

        public void ColumnMetadata(List<TdsColumn> columns)
        {
            Byte(0x81);
            UShort(columns.Count);
            foreach (TdsColumn c in columns)
            {
                // Every column is sent with user type 0 and with flags that mark it only as
                // nullable. SQL Server reports each column's real nullability, identity and
                // updatability.
                Bytes(new byte[4]);
                UShort(0x0001);
                TypeInfo(c);
                BVarChar(c.Name);
            }
        }

        public void Row(List<TdsColumn> columns, object[] values)
        {
            Byte(0xD1);
            for (int i = 0; i < columns.Count; i++)
                Value(columns[i], values[i]);
        }

        private void TypeInfo(TdsColumn c)
        {
            Byte(c.Type);
            if (c.IsVariable)
            {
                UShort(c.Length);
                if (c.IsText) Bytes(Collation);
                return;
            }
            if (c.Type == TdsColumn.DateTime2) Byte(c.Scale);
            else if (c.Type != TdsColumn.Date) Byte(c.Length);
            if (c.Type == TdsColumn.DecimalN || c.Type == TdsColumn.NumericN)
            {
                Byte(c.Precision);
                Byte(c.Scale);
            }
        }

        private void Value(TdsColumn c, object value)
        {
            if (c.IsVariable)
            {
                byte[] bytes = value == null ? null
                    : !c.IsText ? (byte[])value
                    : (c.Type == TdsColumn.NVarChar || c.Type == TdsColumn.NChar ? Encoding.Unicode : Encoding.Latin1)
                        .GetBytes(Convert.ToString(value, CultureInfo.InvariantCulture));
                if (c.Length == 0xFFFF) Chunks(bytes);
                else if (bytes == null) UShort(0xFFFF);
                else { UShort(bytes.Length); Bytes(bytes); }
                return;
            }
            if (value == null)
            {
                Byte(0);
                return;
            }
            Byte(c.Length);
            switch (c.Type)
            {
                case TdsColumn.IntN:
                    byte[] integer = BitConverter.GetBytes(Convert.ToInt64(value));
                    buffer.Write(integer, 0, c.Length);
                    break;
                case TdsColumn.BitN:
                    Byte(Convert.ToBoolean(value) ? 1 : 0);
                    break;
                case TdsColumn.FloatN:
                    Bytes(c.Length == 4 ? BitConverter.GetBytes(Convert.ToSingle(value)) : BitConverter.GetBytes(Convert.ToDouble(value)));
                    break;
                case TdsColumn.Guid:
                    Bytes((value is Guid ? (Guid)value : new Guid(value.ToString())).ToByteArray());
                    break;
                case TdsColumn.DateTimeN:
                    DateTime d = Convert.ToDateTime(value);
                    if (c.Length == 4)
                    {
                        UShort((d.Date - Base).Days);
                        UShort((int)d.TimeOfDay.TotalMinutes);
                        break;
                    }
                    long ticks = (long)Math.Round(d.TimeOfDay.Ticks * 300.0 / TimeSpan.TicksPerSecond);
                    Bytes(BitConverter.GetBytes((d.Date - Base).Days + (int)(ticks / (300L * 86400))));
                    Bytes(BitConverter.GetBytes((uint)(ticks % (300L * 86400))));
                    break;
                case TdsColumn.MoneyN:
                    long units = (long)Math.Round(Convert.ToDecimal(value) * 10000, MidpointRounding.AwayFromZero);
                    if (c.Length == 8) Bytes(BitConverter.GetBytes((int)(units >> 32)));
                    Bytes(BitConverter.GetBytes((uint)units));
                    break;
                case TdsColumn.Date: case TdsColumn.DateTime2:
                    DateTime day = Convert.ToDateTime(value);
                    buffer.Write(BitConverter.GetBytes(day.TimeOfDay.Ticks / (long)Math.Pow(10, 7 - c.Scale)), 0, c.Length - 3);
                    buffer.Write(BitConverter.GetBytes((day.Date - DateTime.MinValue).Days), 0, 3);
                    break;
                default:
                    decimal m = Math.Round(Convert.ToDecimal(value), c.Scale, MidpointRounding.AwayFromZero);
                    int[] bits = decimal.GetBits(m);
                    System.Numerics.BigInteger magnitude = new System.Numerics.BigInteger(new decimal(bits[0], bits[1], bits[2], false, 0))
                        * System.Numerics.BigInteger.Pow(10, c.Scale - ((bits[3] >> 16) & 0xFF));
                    Byte(m < 0 ? 0 : 1);
                    byte[] digits = new byte[c.Length - 1];
                    byte[] raw = magnitude.ToByteArray();
                    Array.Copy(raw, digits, Math.Min(raw.Length, digits.Length));
                    Bytes(digits);
                    break;
            }
        }

        private void Chunks(byte[] bytes)
        {
            Bytes(BitConverter.GetBytes(bytes == null ? ulong.MaxValue : (ulong)bytes.Length));
            if (bytes == null) return;
            if (bytes.Length > 0)
            {
                Bytes(BitConverter.GetBytes(bytes.Length));
                Bytes(bytes);
            }
            Bytes(BitConverter.GetBytes(0));
        }
    }
}
