using DaltaRen;
using System.Threading.Tasks;
using Xunit;

namespace DaltaRen.Tests
{
    /// <summary>
    /// The SmartForceWindow page (WPF, not loadable here) sends these lines through
    /// DeviceControlHelper over the connected SerialService: settings, their read-back, the
    /// calibration stream, capture start and stop, and the ratio read of the calibration table.
    /// </summary>
    [Collection("DeviceState")]
    public class SmartForceCommandTests
    {
        [Fact]
        public async Task SettingsCaptureAndRatioReadReachTheInstrument()
        {
            using var pty = new PtyPair();
            var serial = SerialService.GetInstance();
            var helper = new DeviceControlHelper(serial);
            async Task Expect(Task<bool> send, string line)
            {
                Assert.True(await send);
                Assert.Equal(line, pty.Instrument.ReadLine());
            }
            try
            {
                // The page connects with "port:baud" and names the device after the model radio.
                var port = new SerialMDL(pty.ProgramEnd) { Baud = "115200", Device = "SmartForce" };
                Assert.True(await serial.Connect(port.Port + ":" + port.Baud));
                DeviceHelper.mCurDeviceName = port.Name;
                DeviceHelper.changeCmdForNewDev();

                await Expect(helper.SendSttings("3+2+115200+00"), "89:3+2+115200+00");
                await Expect(helper.ReadSttings(), "87:");
                await Expect(helper.StartCalMessage(), "12:");
                await Expect(helper.StartCaijiMessage(), "22:111+0");
                await Expect(helper.StopCaijiMessage(), "22:000+0");
                await Expect(helper.GetSensorRATCmd("7"), "5:7");
                await Expect(helper.StopCalMessage(), "110:");
            }
            finally
            {
                serial.DisConnect();
                DeviceHelper.mCurDeviceName = "Force-1";
                DeviceHelper.changeCmdForNewDev();
            }
        }
    }
}
