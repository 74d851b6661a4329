using DaltaRen;
using DaltaRen.Model;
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
            DeviceHelper.mCurDeviceName = "TorqueSE-2";
            Assert.Equal(5, DeviceHelper.getDeviceDataBit());
            Assert.Equal(0.00001, DeviceHelper.getDeviceDataAcc());

            DeviceHelper.mCurDeviceName = "Unknown-1";
            Assert.Equal(6, DeviceHelper.getDeviceDataBit());
            Assert.Equal(0.0000001, DeviceHelper.getDeviceDataAcc());
            Assert.Equal(0.000002956, DeviceHelper.getDeviceRatio());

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
            Assert.Equal(2.34m, StringHelper.toDecimal("2.345", 2));
            Assert.Equal(0m, StringHelper.toDecimal("abc"));
            Assert.Equal(0, StringHelper.toInt("12.x"));
            Assert.Equal(0.0, StringHelper.toDouble(null));
            Assert.Equal(0.0015m, StringHelper.toDecimalKeXue("1.5E-3"));
            Assert.Equal(0m, StringHelper.ChangeDataToD("1.5"));
            Assert.Equal(3, StringHelper.GetDecimalCount("1.250"));
        }

        [Fact]
        public void ChecksAcceptAndRejectInput()
        {
            Assert.True(StringHelper.IsCorrectIP("192.168.1.10"));
            Assert.False(StringHelper.IsCorrectIP("192.168.1.256"));
            Assert.True(StringHelper.IsCorrectPort("8080"));
            Assert.False(StringHelper.IsCorrectPort("80"));
            Assert.True(StringHelper.IsNumeric("-1.5"));
            Assert.False(StringHelper.IsNumeric("1a"));
            Assert.False(StringHelper.IsWordOrNum(""));
        }
    }

    [Collection("DeviceState")]
    public class SenorMDLTests
    {
        [Fact]
        public void ParserLeavesTheSensorAsItWasForALineThatIsNoSensorRecord()
        {
            var untouched = new SenorMDL();
            untouched.InitSenorMDL("5:1+2", null);
            Assert.Null(untouched.Id);
        }

        [Fact]
        public void CfgStringKeepsEveryFieldApartForSetSenorCfg()
        {
            var s = new SenorMDL { XH = "A1", BH = "07", ZLXS = "9.8", LC = "100", DW = "kN", SCCJ = "M", JSZB = "JS",
                BDXSAY = "1", BDXSBY = "2", BDXSAL = "3", BDXSBL = "4", XSW = "2", ZSH = "Z1", ZSYXRQ = "2025" };
            string line = s.ToCfgCMDString();
            var r = new SenorMDL();
            r.SetSenorCfg("5:" + line.Substring(line.IndexOf(':') + 1).TrimEnd('\n'));
            Assert.Equal("kN", r.DW);
            Assert.Equal("M", r.SCCJ);
            Assert.Equal("2025", r.ZSYXRQ);
        }
    }
}
