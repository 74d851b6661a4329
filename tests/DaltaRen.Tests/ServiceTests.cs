/*
 * Integration tests connect the SerialService singleton to one end of a socat pseudo-terminal pair
 * and assert the exact text line that each helper command writes. The tests show that command
 * codes depend on DeviceHelper.mCurDeviceName once changeCmdForNewDev runs, so each test connects,
 * sets the name, calls changeCmdForNewDev, and only then sends. The singleton and the device name
 * are shared static state, so the device tests sit in one xUnit collection and restore "Force-1"
 * in finally. Reply parsing is tested separately, without a port.
 */
using DaltaRen;
using DaltaRen.Model;
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Ports;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

namespace DaltaRen.Tests
{
    /// <summary>
    /// A pseudo-terminal pair made by socat: the program's SerialService opens one end, the test
    /// plays the instrument on the other and reads the lines it receives. Only the connect and
    /// write paths of SerialService run here: its receive handler calls MessageBox (WPF) in its
    /// catch, so the instrument end sends nothing.
    /// </summary>
    internal sealed class PtyPair : IDisposable
    {
        private readonly Process socat;
        /// <summary>
        /// A unique temp directory per pair keeps the link paths from clashing.
        /// </summary>
        private readonly string dir = Path.Combine(Path.GetTempPath(), "pty" + Guid.NewGuid().ToString("N"));
        public readonly string ProgramEnd;
        public readonly SerialPort Instrument;

        public PtyPair()
        {
            Directory.CreateDirectory(dir);
            string a = Path.Combine(dir, "program"), b = Path.Combine(dir, "instrument");
            // The raw setting with echo=0 passes bytes through unchanged and echoes nothing back,
            // and each link= option places a symlink to one pty at a or b.
            socat = Process.Start(new ProcessStartInfo("socat", $"pty,raw,echo=0,link={a} pty,raw,echo=0,link={b}"));
            // Polls up to 100 × 50 ms, about 5 s, for both links to appear.
            for (int i = 0; i < 100 && !(File.Exists(a) && File.Exists(b)); i++)
                Thread.Sleep(50);
            // The resolved pty device path is handed to the program rather than the symlink.
            ProgramEnd = new FileInfo(a).ResolveLinkTarget(true).FullName;
            // NewLine "\n" makes ReadLine split on line feeds, and the 5 s timeout makes a missing
            // line fail the test instead of hanging it.
            Instrument = new SerialPort(new FileInfo(b).ResolveLinkTarget(true).FullName, 115200) { NewLine = "\n", ReadTimeout = 5000 };
            Instrument.Open();
        }

        public void Dispose()
        {
            // Cleanup runs in this order: close the port, stop socat and wait for it, then remove
            // the directory holding the links.
            Instrument.Close();
            socat.Kill();
            socat.WaitForExit();
            Directory.Delete(dir, true);
        }
    }

    /// <summary>
    /// Shares a collection with SmartForceCommandTests, so tests that touch the singleton and the
    /// static device name never run in parallel.
    /// </summary>
    [Collection("DeviceState")]
    public class SerialDeviceControlTests
    {
        /// <summary>
        /// The send must report true, and the next line read must match exactly; ReadLine strips
        /// the line feed.
        /// </summary>
        private static async Task Expect(PtyPair pty, Task<bool> send, string line)
        {
            Assert.True(await send);
            Assert.Equal(line, pty.Instrument.ReadLine());
        }

        [Fact]
        public async Task PageCommandsReachTheInstrumentAsLinesWithTheCodesOfItsModel()
        {
            using var pty = new PtyPair();
            var serial = SerialService.GetInstance();
            var helper = new DeviceControlHelper(serial);
            try
            {
                // Connect takes "path:baud".
                Assert.True(await serial.Connect(pty.ProgramEnd + ":115200"));
                Assert.Equal(DeviceConnStatus.Connected, serial.GetConnectStatus());

                DeviceHelper.mCurDeviceName = "Force-12";
                // Force-12 maps to the older codes, for example 1 to stop and 7 to start.
                DeviceHelper.changeCmdForNewDev();
                await Expect(pty, helper.StopCalMessage(), "1:");
                await Expect(pty, helper.SendFindSensorCmd(), "2:");
                // A null selection is sent as 0.
                await Expect(pty, helper.SelectSensorCmd(null), "4:0");
                await Expect(pty, helper.StartSendMessageCmd(), "7:");
                await Expect(pty, helper.SetZeroCMD(), "18:");
                await Expect(pty, helper.SaveSensorRatioCmd("1.5+2.5"), "8:1.5+2.5");
                var senor = new SenorMDL { Id = "3", XH = "A1", BH = "07", ZLXS = "9.8", LC = "100", DW = "kN", XSW = "2" };
                // The expected line is the model's own base command without its trailing newline.
                await Expect(pty, helper.SaveSensorBaseCmd(senor), senor.ToBaseCMDStirng().TrimEnd('\n'));
                Assert.StartsWith("9:3+A1+07+", senor.ToBaseCMDStirng());

                // Newer models use other codes for the same commands.
                DeviceHelper.mCurDeviceName = "ForceX-3";
                DeviceHelper.changeCmdForNewDev();
                await Expect(pty, helper.StopCalMessage(), "110:");
                await Expect(pty, helper.StartSendMessageCmd(), "79:");
                await Expect(pty, helper.DelSensorCmd("5"), "19876:5");
                await Expect(pty, helper.SaveSensorRatioCmd("1.5"), "8234:1.5");
                await Expect(pty, helper.SaveSensorBaseCmd(senor), senor.ToBaseCMDStirng().TrimEnd('\n'));
                Assert.StartsWith("9567:3+", senor.ToBaseCMDStirng());

                serial.DisConnect();
                Assert.Equal(DeviceConnStatus.Disconnected, serial.GetConnectStatus());
                // Once disconnected, sends return false.
                Assert.False(await helper.SetZeroCMD());
            }
            finally
            {
                // Disconnects and restores Force-1's codes so later tests in the collection start
                // from the same state.
                serial.DisConnect();
                DeviceHelper.mCurDeviceName = "Force-1";
                DeviceHelper.changeCmdForNewDev();
            }
        }

        [Fact]
        public async Task ThreeChannelCommandsReachTheInstrument()
        {
            using var pty = new PtyPair();
            var serial = SerialService.GetInstance();
            var helper = new MultiDeviceControlHelper(serial);
            try
            {
                Assert.True(await serial.Connect(pty.ProgramEnd + ":115200"));
                // Each of the three ids is sent twice, joined by '+'.
                await Expect(pty, helper.SelectMultSensorCmd(new[] { "4", "5", "6" }), "49:4+4+5+5+6+6");
                await Expect(pty, helper.SelectConcentricitySensorCmd(), "48:91+92");
                await Expect(pty, helper.StartMultForceTest(), "33:");
                await Expect(pty, helper.StartCentricityTest(), "35:");
                // Channel 0 gives 186 and channel 3 gives 189.
                await Expect(pty, helper.SetCHZero(0), "186:");
                await Expect(pty, helper.SetCHZero(3), "189:");
                await Expect(pty, helper.StopCalMessage(), "1:");
            }
            finally
            {
                serial.DisConnect();
            }
        }

        [Fact]
        public async Task ConnectFailsOnAMissingPortOrABadBaud()
        {
            var serial = SerialService.GetInstance();
            // A missing port and a non-numeric baud both return false instead of throwing, and the
            // status stays Disconnected.
            Assert.False(await serial.Connect("/dev/no-such-port:115200"));
            Assert.False(await serial.Connect("/dev/tty:fast"));
            Assert.Equal(DeviceConnStatus.Disconnected, serial.GetConnectStatus());
        }
    }

    public class DeviceReplyParsingTests
    {
        /// <summary>
        /// Parsing never touches the port, so a null service is enough.
        /// </summary>
        private readonly DeviceControlHelper helper = new DeviceControlHelper(null);

        [Fact]
        public void ReplyCodeIsTheNumberBeforeTheColonOrZero()
        {
            Assert.Equal(301, helper.GetDeviceCMDType("301:12.5"));
            Assert.Equal(0, helper.GetDeviceCMDType("12.5"));
            // A non-numeric code, a missing colon and the out-of-range 40000 all give 0.
            Assert.Equal(0, helper.GetDeviceCMDType("x:1"));
            Assert.Equal(0, helper.GetDeviceCMDType("40000:1"));
        }

        [Fact]
        public void ReplyValuesAreReadAfterTheColon()
        {
            Assert.Equal(-12.5, helper.GetValData("7:-12.5"));
            // "1.2+3" is not a single number, so it gives 0, as does an empty value. Without a
            // colon, the whole string is parsed.
            Assert.Equal(0, helper.GetValData("7:1.2+3"));
            Assert.Equal(0, helper.GetValData("7:"));
            Assert.Equal(3.5, helper.GetValData("3.5"));
            Assert.True(helper.GetBoolData("15:true"));
            // Only the exact lowercase "true" reads as true.
            Assert.False(helper.GetBoolData("15:True"));
            Assert.False(helper.GetBoolData("15:false"));
            // The string form returns the raw text after the colon.
            Assert.Equal("1.5+2", helper.GetValDataString("5:1.5+2"));
        }
    }
}
