/*
 * Unit checks on two static helpers. DeviceHelper answers from the device name held in its static
 * field mCurDeviceName, so each check sets that field first. StringHelper parses, formats and
 * validates text, and gives zero or false for text it cannot read instead of throwing.
 */
using DaltaRen;
using Xunit;

namespace DaltaRen.Tests
{
    // DeviceHelper and DeviceCMDType are static, so the tests that touch them run one at a time.
    [Collection("DeviceState")]
    public class DeviceHelperTests
    {
        [Fact]
        public void ModelPrefixSelectsTheTableRowAndUnknownModelsFallBack()
        {
            // Every getter below reads this name. This one gives 5 data bits and a step of
            // 0.00001.
            DeviceHelper.mCurDeviceName = "TorqueSE-2";
            Assert.Equal(5, DeviceHelper.getDeviceDataBit());
            Assert.Equal(0.00001, DeviceHelper.getDeviceDataAcc());

            // A name that matches no row falls back to 6 bits, a step of 0.0000001 and ratio
            // 0.000002956.
            DeviceHelper.mCurDeviceName = "Unknown-1";
            Assert.Equal(6, DeviceHelper.getDeviceDataBit());
            Assert.Equal(0.0000001, DeviceHelper.getDeviceDataAcc());
            Assert.Equal(0.000002956, DeviceHelper.getDeviceRatio());

            // A null name is accepted and reads as a force device.
            DeviceHelper.mCurDeviceName = null;
            Assert.Equal("Force", DeviceHelper.getDeviceType());
        }
    }

    public class StringHelperTests
    {
        [Fact]
        public void NumberConversionsRoundAndFallBackToZero()
        {
            Assert.Equal("1.50", StringHelper.toStringByDouble(1.5, 2));
            Assert.Equal("2.000", StringHelper.toStringByDecimal(2m, 3));
            // 2.345 to two places gives 2.34, not 2.35, so this conversion does not round half up.
            Assert.Equal(2.34m, StringHelper.toDecimal("2.345", 2));
            Assert.Equal(0m, StringHelper.toDecimal("abc"));
            // Text that is only partly numeric gives 0, not the 12 in front.
            Assert.Equal(0, StringHelper.toInt("12.x"));
            Assert.Equal(0.0, StringHelper.toDouble(null));
            Assert.Equal(0.0015m, StringHelper.toDecimalKeXue("1.5E-3"));
            Assert.Equal(1.5m, StringHelper.ChangeDataToDecimal("1.5"));
            // Trailing zeros count: 1.250 has three decimals.
            Assert.Equal(3, StringHelper.GetDecimalCount("1.250"));
        }

        [Fact]
        public void ChecksAcceptAndRejectInput()
        {
            Assert.True(StringHelper.IsCorrectIP("192.168.1.10"));
            // Each octet must be at most 255, so 256 fails.
            Assert.False(StringHelper.IsCorrectIP("192.168.1.256"));
            Assert.True(StringHelper.IsCorrectPort("8080"));
            Assert.True(StringHelper.IsCorrectPort("80"));
            // 65536 is one past the largest port number.
            Assert.False(StringHelper.IsCorrectPort("65536"));
            Assert.True(StringHelper.IsNumeric("-1.5"));
            Assert.False(StringHelper.IsNumeric("1a"));
            Assert.False(StringHelper.IsWordOrNum(""));
        }
    }
}
