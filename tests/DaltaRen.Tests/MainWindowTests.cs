using Xunit;

namespace DaltaRen.Tests
{
    // DeviceHelper and DeviceCMDType are static.
    [Collection("DeviceState")]
    public class MainWindowTests
    {
        // MainWindow's serial connect: the model radio sets SerialMDL.Device, and the port's Name
        // becomes DeviceHelper.mCurDeviceName before changeCmdForNewDev.
        [Fact]
        public void SerialModelChosenOnConnectSelectsTheCodesAndRatio()
        {
            var port = new SerialMDL("COM3") { Baud = "115200", Device = "ForceAC" };
            try
            {
                DeviceHelper.mCurDeviceName = port.Name;
                DeviceHelper.changeCmdForNewDev();
                Assert.Equal(79, DeviceCMDType.STD_MEAS);
                Assert.Equal(0.0000002956, DeviceHelper.getDeviceRatio());
            }
            finally
            {
                DeviceHelper.mCurDeviceName = "Force-1";
                DeviceHelper.changeCmdForNewDev();
            }
        }
    }
}
