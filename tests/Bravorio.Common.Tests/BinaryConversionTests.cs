using Bravorio.Common;
using Xunit;

namespace Bravorio.Common.Tests
{
    public class BinaryConversionTests
    {
        [Fact]
        public void HexTextBecomesBytes()
        {
            Assert.Equal(new byte[] { 0x0A, 0xFF, 0x03 }, BinaryConversions.HexStringToBytes("0A FF 3"));
        }

        [Fact]
        public void BigEndianReads()
        {
            var b = new byte[] { 0xFF, 0xFF, 0xFF, 0xFE, 0x12, 0x34, 0x41, 0x42, 0, 0x43 };
            Assert.Equal(-2, ConvertHelper.ToInt(b, 0));
            Assert.Equal((short)-2, ConvertHelper.ToShort(b, 2));
            Assert.Equal(0x1234, ConvertHelper.ToUshort(b, 4));
            Assert.Equal(0xFFFFFFFEu, ConvertHelper.ToUint(b, 0));
            Assert.Equal(-0.02, ConvertHelper.ToDoubleOfScaledShort(b, 2, 100), 6);
            Assert.Equal("AB", ConvertHelper.ReadStringASCII(b, 6));
            Assert.Equal(0x12, ConvertHelper.HighByte(0x1234));
            Assert.Equal(0x34, ConvertHelper.LowByte(0x1234));
        }

        [Fact]
        public void MotorolaFloatRoundTrip()
        {
            var bytes = ConvertHelper.FloatToMotorola(1.5f);
            Assert.Equal(new byte[] { 0x3F, 0xC0, 0, 0 }, bytes);
            Assert.Equal(1.5, ConvertHelper.MotorolaToDouble(bytes, 0));
            Assert.Equal(new byte[] { 0x12, 0x34, 0x56, 0x78 }, ConvertHelper.UintToByteArray(0x12345678));
        }
    }
}
