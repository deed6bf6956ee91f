// Stands in for the Windows Installer service: the Record interface of its automation object library.
namespace WindowsInstaller
{
    /// <summary>
    /// A record of the Windows Installer automation interface: the fields of one row (1-based).
    /// </summary>
    public interface Record
    {
        /// <summary>
        /// The number of fields of the record.
        /// </summary>
        int FieldCount { get; }

        /// <summary>
        /// The field as string; an empty string for a null field.
        /// </summary>
        string get_StringData(int Field);

        /// <summary>
        /// The field as integer; MSI_NULL_INTEGER (0x80000000) for a null field or one that holds no integer.
        /// </summary>
        int get_IntegerData(int Field);

        /// <summary>
        /// The size of the field: the length of a stream (binary) field in bytes.
        /// </summary>
        int get_DataSize(int Field);

        /// <summary>
        /// Reads up to <paramref name="Length"/> bytes of a stream field, one character per byte
        /// (msiReadStreamBytes).
        /// </summary>
        string ReadStream(int Field, int Length, MsiReadStream Format);
    }

    /// <summary>
    /// Formats of <see cref="Record.ReadStream"/>.
    /// </summary>
    public enum MsiReadStream
    {
        msiReadStreamBytes = 1
    }

    /// <summary>
    /// A record holding the values of one fetched row.
    /// </summary>
    internal class RowRecord : Record
    {
        /// <summary>
        /// The value Windows Installer gives for a null integer field.
        /// </summary>
        internal const int MsiNullInteger = unchecked((int)0x80000000);

        private readonly object[] m_Fields;

        internal RowRecord(object[] fields)
        {
            m_Fields = fields;
        }

        public int FieldCount
        {
            get { return m_Fields.Length; }
        }

        public string get_StringData(int Field)
        {
            object value = GetField(Field);
            if (value == null || value is byte[])
            {
                return string.Empty;
            }
            return System.Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture);
        }

        public int get_IntegerData(int Field)
        {
            object value = GetField(Field);
            if (value is long || value is int || value is short || value is byte)
            {
                return System.Convert.ToInt32(value);
            }
            int parsed;
            if (value is string && int.TryParse((string)value, out parsed))
            {
                return parsed;
            }
            return MsiNullInteger;
        }

        public int get_DataSize(int Field)
        {
            object value = GetField(Field);
            if (value is byte[])
            {
                return ((byte[])value).Length;
            }
            return value == null ? 0 : get_StringData(Field).Length;
        }

        public string ReadStream(int Field, int Length, MsiReadStream Format)
        {
            byte[] data = GetField(Field) as byte[];
            if (data == null)
            {
                throw new System.Runtime.InteropServices.COMException("Record.ReadStream: the field holds no stream.", unchecked((int)0x80004005));
            }
            char[] chars = new char[System.Math.Min(Length, data.Length)];
            for (int i = 0; i < chars.Length; i++)
            {
                chars[i] = (char)data[i];
            }
            return new string(chars);
        }

        private object GetField(int field)
        {
            if (field < 1 || field > m_Fields.Length)
            {
                return null;
            }
            object value = m_Fields[field - 1];
            return value is System.DBNull ? null : value;
        }
    }
}
