using System;
using System.Text;

namespace GALVATRA.ShotAnalyzer.BLL.Elridex.Converter
{
    /// <summary>
    /// Base of the Elridex byte decoders. The Elridex packet classes (GALVATRA.ShotAnalyzer.BE) are
    /// filled field by field, in the order and the widths they declare, little-endian; each
    /// converter lists its layout. Only the code numbers in BE.Enums.Elridex and these layouts are
    /// this program's own, since the device protocol is not in the repository.
    /// </summary>
    public abstract class BaseConverter
    {
        private byte[] bytes;
        private int offset;

        /// <summary>
        /// Bytes a packet needs at least; a shorter one (or null) converts to null.
        /// </summary>
        protected virtual int MinLength => 0;

        /// <summary>
        /// Decodes the bytes into T. The parameter is handed on to the decoder; none of these
        /// needs one, so the callers pass null.
        /// </summary>
        public T ConvertBytes<T>(byte[] bytes, object parameter = null) where T : class
        {
            if (bytes == null || bytes.Length < this.MinLength)
            {
                return null;
            }
            this.bytes = bytes;
            this.offset = 0;
            return this.Convert(parameter) as T;
        }

        protected abstract object Convert(object parameter);

        protected int Length => this.bytes.Length;

        /// <summary>
        /// True once a field was read past the end: the packet was shorter than its layout and the
        /// missing fields stay zero.
        /// </summary>
        protected bool IsIncomplete => this.offset > this.bytes.Length;

        protected byte[] Read(int count)
        {
            var b = new byte[count];
            if (this.offset < this.bytes.Length)
            {
                Array.Copy(this.bytes, this.offset, b, 0, Math.Min(count, this.bytes.Length - this.offset));
            }
            this.offset += count;
            return b;
        }

        protected byte ReadByte() => this.Read(1)[0];
        protected UInt16 ReadUInt16() => BitConverter.ToUInt16(this.Read(2), 0);
        protected Int32 ReadInt32() => BitConverter.ToInt32(this.Read(4), 0);
        protected Int64 ReadInt64() => BitConverter.ToInt64(this.Read(8), 0);
        protected Single ReadSingle() => BitConverter.ToSingle(this.Read(4), 0);
        protected Double ReadDouble() => BitConverter.ToDouble(this.Read(8), 0);

        /// <summary>
        /// An ASCII text of fixed width; zero bytes at its end are dropped.
        /// </summary>
        protected String ReadString(int count) => Encoding.ASCII.GetString(this.Read(count)).TrimEnd('\0');

        /// <summary>
        /// A version of two bytes, major then minor: 01 02 gives "1.2".
        /// </summary>
        protected String ReadVersion() => this.ReadByte() + "." + this.ReadByte();

        /// <summary>
        /// A 16-bit id (vendor or product, as the USB ids 0x1224/0x2017) in hex: "1224".
        /// </summary>
        protected String ReadId() => this.ReadUInt16().ToString("X4");

        protected String ReadIpAddress() => new System.Net.IPAddress(this.Read(4)).ToString();
    }
}
