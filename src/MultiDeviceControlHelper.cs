/*
 * Builds text commands for the three-channel device and sends each through the inherited service's
 * WriteData, returning its bool result; every command is a DeviceCMDType value, a colon, optional
 * arguments and a newline.
 */
using System;
using System.Threading.Tasks;

namespace DaltaRen
{
    public class MultiDeviceControlHelper : DeviceControlHelper
    {
        public MultiDeviceControlHelper(BaseService s) :base(s) 
        {
        }

        //Select 3 Force Sensor
        public async Task<bool> SelectMultSensorCmd(string[] ids)
        {
            string idstr = "";

            // Exactly ids[0] to ids[2] are read, so an array shorter than three throws; each id is
            // written twice, e.g. {"1","2","3"} gives "1+1+2+2+3+3".
            for (int i = 0; i < 3; i++)
            {
                if (i != 0)
                    idstr += "+";

                idstr = idstr +  ids[i] + "+" +  ids[i];
            }

            return await service.WriteData(DeviceCMDType.FORCE_3H_SELSET + ":" + idstr + "\n");
        }

        public async Task<bool> SelectConcentricitySensorCmd()
        {
            // The sensor pair is fixed in the string rather than passed in like
            // SelectMultSensorCmd's ids.
            return await service.WriteData(DeviceCMDType.CONCENTRICITY_SELSET + ":91+92\n");
        }

        public async Task<bool> StartMultForceTest()
        {
            return await service.WriteData(DeviceCMDType.FOECE_3H_MEAS + ":\n");
        }

        public async Task<bool> StartSensivityTest()
        {
            return await service.WriteData(DeviceCMDType.SENSITIVITY_3H_MEAS + ":\n");
        }

        public async Task<bool> StartCentricityTest()
        {
            return await service.WriteData(DeviceCMDType.CONCENTRICITY_MEAS + ":\n");
        }

        /// <summary>
        /// Replaces the base stop with the NOT_MEAS command, tracing the call first.
        /// </summary>
        public override async Task<bool> StopCalMessage()
        {
            System.Diagnostics.Trace.WriteLine("3CH StopCalMessage");

            return await service.WriteData((DeviceCMDType.NOT_MEAS) + ":\n");
        }

        public async Task<bool> SetCHZero(int ch)
        {
            return await service.WriteData((DeviceCMDType.CLEAR_CH1_ZERO + ch) + ":\n");
        }

    }
}
