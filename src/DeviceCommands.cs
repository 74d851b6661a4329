/*
 * Holds a timestamped reading type, a table of integer command codes for a microcontroller, and a
 * helper that derives per-device numeric settings from the current device name. DeviceHelper reads
 * the static mCurDeviceName, takes the text before the first '-', and looks that prefix up in a
 * table to get a data-bit count, an accuracy step and a ratio. When the prefix is not in the
 * table, it falls back to fixed values. changeCmdForNewDev rewrites some of the mutable command
 * codes based on the same prefix, so mCurDeviceName must be set before calling it. Any code that
 * reads those codes afterwards sees the rewritten values.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Navigation;
using System.Collections.Generic;
using Point = System.Windows.Point;

namespace DaltaRen
{
    /// <summary>
    /// MeasureModel
    /// </summary>
    public class MeasureModel
    {
        public DateTime DateTime
        {
            get;
            set;
        }
        public Double Value
        {
            get;
            set;
        }
    }

    /// <summary>
    /// microcontroller CMD Module
    /// </summary>
    public static class DeviceCMDType
    {
        /// <summary>
        /// The codes are mutable static fields rather than constants because changeCmdForNewDev
        /// reassigns some of them at run time. Several names share a value, for example ALL_MEAS
        /// and IMPACT_ANGLE_MES are both 77, so a code cannot be mapped back to a single name.
        /// </summary>
        public static int NONE = 0;
        public static int NOT_MEAS = 1;
        public static int GET_SEN = 2;
        public static int DEL_SEN = 3;
        public static int SEL_SEN = 4;
        public static int GET_SEN_RAT = 5;
        public static int GET_SEN_DATA = 6;
        public static int STD_MEAS = 7;
        public static int SAV_RATIO = 8;
        public static int SAV_SEN_BASE = 9;
        public static int SAV_SEN_CFG = 10;
        public static int SAV_SEN_DATA = 11;
        public static int CAL_MEAS = 12;
        public static int BAT_LEV = 13;
        public static int ACK_RATIO_SAV = 14;
        public static int ACK_SEN_BAS_SAV = 15;
        public static int ACK_SEN_CFG_SAV = 16;

        public static int DEBUG_INFO = 17;
        public static int SET_ZERO = 18;
        public static int ALL_MEAS = 77;

        public static int NOT_ALL_MEAS = 119;

        public static int CLEAR_ALL_ZERO = 189;
        public static int DIS_MEAS = 71;
        public static int DIS_STD_MEAS = 75;
        public static int NOT_DIS_MEAS = 111;
        public static int SAV_DIS_CFG = 8555;
        public static int READ_DIS_CFG = 5123;
        public static int SAV_DIS_DATA = 9666;
        public static int READ_DIS_DATA = 6123;
        public static int CLEAR_DIS_ZERO = 181;

        public static int SPEED_MEAS = 72;
        public static int NOT_SPEED_MEAS = 112;
        public static int CLEAR_SPEED_ZERO = 182;

        public static int TIM_MEAS = 73;
        public static int NOT_TIM_MEAS = 113;
        public static int SAV_TIM_CFG = 8777;
        public static int READ_TIM_CFG = 5456;
        public static int CLEAR_TIM_ZERO = 183;

        public static int LOADRATE_MEAS = 78;
        public static int NOT_LOADRATE_MEAS = 118;

        public static int ROTATING_MEAS = 76;
        public static int NOT_ROTATING_MEAS = 114;

        public static int FOECE_3H_MEAS = 33;
        public static int SENSITIVITY_3H_MEAS = 34;

        public static int CONCENTRICITY_MEAS = 35;
        public static int CONCENTRICITY_SELSET = 48;

        public static int FORCE_3H_SELSET = 49;

        public static int CLEAR_CH1_ZERO = 186;
        public static int CLEAR_CH2_ZERO = 187;
        public static int CLEAR_CH3_ZERO = 188;
        public static int CLEAR_3CH_ZERO = 189;

        public static int IMPACT_ANGLE_MES = 77;
        public static int IMPACT_ANGLE_STOP = 117;
        public static int IMPACT_COUNT_MES = 76;
        public static int IMPACT_COUNT_STOP = 116;

        public static int IMPACT_TIMING_MES = 186;

        public static int SMART_FORCE_TMP = 21;
        public static int SMART_FORCE_READ_SETTING = 87;
        public static int SMART_FORCE_SETTING = 89;
        public static int SMART_CAIJI = 22;

        public static int CAL_MEAS2 = 122; //去皮模式

        //角度传感器
        public static int SET_ZERO_ANGEL = 181;

        //高速数据
        public static int HIGH_SPEED_DATA = 22;
    }


    /// <summary>
    /// Per-device-type settings (dataBit, dataAcc, ratio) that DeviceHelper returns through its
    /// getters.
    /// </summary>
    class DataAcc
    {
        public int dataBit;
        public double dataAcc;
        public double ratio;
        public DataAcc(int bit, double acc, double rat)
        {
            this.dataBit = bit;
            this.dataAcc = acc;
            this.ratio = rat;
        }
    }
    public class DeviceHelper
    {
        /// <summary>
        /// Keyed by the prefix from getDeviceType, with exact, case-sensitive matching, so "Force"
        /// and "ForceSE" are separate entries. In every entry dataAcc equals 10 to the power of
        /// minus dataBit: 5 pairs with 0.00001 and 6 with 0.000001.
        /// </summary>
        private static readonly Dictionary<string, DataAcc> deviceAcc = new Dictionary<string, DataAcc>
            {                
                { "ForceSE", new DataAcc(5, 0.00001, 0.000002956) },
                { "Force6", new DataAcc(5, 0.00001, 0.000002956) },
                { "Force8", new DataAcc(5, 0.00001, 0.000002956) },
                { "ForceA", new DataAcc(5, 0.00001, 0.000002956) },
                { "ForceC", new DataAcc(5, 0.00001, 0.000002956) },
                { "Force", new DataAcc(6, 0.000001, 0.000002956) },
                { "ForceP", new DataAcc(6, 0.000001, 0.000002956) },
                { "ForceM", new DataAcc(6, 0.000001, 0.000002956) },
                { "ForceE", new DataAcc(6, 0.000001, 0.000002956) },
                
                { "ForceG", new DataAcc(6, 0.000001, 0.000002956) },
                { "ForceK", new DataAcc(6, 0.000001, 0.000002956) },
                { "ForceR", new DataAcc(6, 0.000001, 0.000002956) },
                { "ForceAC", new DataAcc(6, 0.000001, 0.0000002956) },
                { "ForceX", new DataAcc(6, 0.000001, 0.0000002956) },

                { "ForceT", new DataAcc(6, 0.000001, 0.0000002956) },
                { "ForceV", new DataAcc(6, 0.000001, 0.0000002956) },

                { "Torque", new DataAcc(6, 0.000001, 0.000002956) },
                { "TorqueSE", new DataAcc(5, 0.00001, 0.000002956) },
                { "TorqueM", new DataAcc(6, 0.000001, 0.000002956) }
            };

        /// <summary>
        /// Shared static state that every getter reads, so they all reflect the last name assigned
        /// here; null makes getDeviceType fall back to "Force".
        /// </summary>
        public static string mCurDeviceName;
        /// <summary>
        /// Example: a name of "ForceSE-01" gives the prefix "ForceSE", so this returns 5, while an
        /// unlisted prefix such as "Gauge" returns 6.
        /// </summary>
        public static int getDeviceDataBit()
        {
            string devType = getDeviceType();
            if (deviceAcc.ContainsKey(devType))
            {
                return deviceAcc[devType].dataBit;
            }
            else
            {
                //DO NOT UPDATE CODE HERE
                //PLEASE UPDATE deviceAcc TABLE
                return 6;
            }
        }
        /// <summary>
        /// Uses the same lookup as getDeviceDataBit; an unlisted prefix gets 0.0000001, which is
        /// finer than any step in the table.
        /// </summary>
        public static double getDeviceDataAcc()
        {
            string devType = getDeviceType();
            if (deviceAcc.ContainsKey(devType))
            {
                return deviceAcc[devType].dataAcc;
            }
            else
            {
                //DO NOT UPDATE CODE HERE
                //PLEASE UPDATE deviceAcc TABLE
                return 0.0000001;
            }
        }
        /// <summary>
        /// An unlisted prefix gets 0.000002956, the same ratio as the "Force" entry.
        /// </summary>
        public static double getDeviceRatio()
        {
            string devType = getDeviceType();
            if (deviceAcc.ContainsKey(devType))
            {
                return deviceAcc[devType].ratio;
            }
            else
            {
                //DO NOT UPDATE CODE HERE
                //PLEASE UPDATE deviceAcc TABLE
                return 0.000002956;
            }
        }

        /// <summary>
        /// Returns the text before the first '-', or the whole name when it contains no '-'.
        /// </summary>
        public static string getDeviceType()
        {
            if (mCurDeviceName != null)
            {
                string[] splitName = mCurDeviceName.Split('-');
                // Split always returns at least one element, so for a non-null name this check
                // passes and the first piece is returned.
                if (splitName.Count() > 0)
                    return splitName[0];
            }

            // A null name gives "Force", which is in the table, so the getters then return 6,
            // 0.000001 and 0.000002956.
            return "Force";
        }

        /// <summary>
        /// The changes are global and persist until the next call, so call this after every
        /// assignment to mCurDeviceName.
        /// </summary>
        public static void changeCmdForNewDev()
        {
            //解决好多新设备和原来的设备同一个命令编号， 临时方法
            string strDevType = getDeviceType();

            // The comparison is exact, so "ForceSE" or "Force8" takes the else branch while only
            // "Force" and "Force6" restore the default codes.
            if (strDevType.Equals("Force") || strDevType.Equals("Force6"))
            {
                DeviceCMDType.NOT_MEAS = 1;
                DeviceCMDType.GET_SEN = 2;
                DeviceCMDType.DEL_SEN = 3;
                DeviceCMDType.SEL_SEN = 4;
                DeviceCMDType.GET_SEN_RAT = 5;
                DeviceCMDType.STD_MEAS = 7;
                DeviceCMDType.SAV_RATIO = 8;
                DeviceCMDType.SAV_SEN_BASE = 9;
            }
            else
            {
                // Only five codes are overwritten here. GET_SEN, SEL_SEN and GET_SEN_RAT keep
                // whatever values they already had, which are the declared 2, 4 and 5 unless
                // changed elsewhere.
                DeviceCMDType.NOT_MEAS = 110;
                DeviceCMDType.DEL_SEN = 19876;
                DeviceCMDType.STD_MEAS = 79;
                DeviceCMDType.SAV_RATIO = 8234;
                DeviceCMDType.SAV_SEN_BASE = 9567;
            }
        }

    }
}
