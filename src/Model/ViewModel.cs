/*
 * Holds the bindable model objects for a device-facing UI: grid rows of paired index/max/min/amp
 * text, network endpoints, Bluetooth device entries that wrap a DeviceInformation, and sensor
 * records that convert to and from '+'-separated command text. GridData, NetMDL and DeviceMDL
 * raise PropertyChanged through a protected helper that takes the property name as a string, so
 * each name passed must match the property exactly for bindings to refresh. The sensor parsers
 * check a two-character prefix, split the rest on '+', and read fields by position. Positions past
 * the end of the data become empty strings. The To...String methods write fields back in a fixed
 * order after a DeviceCMDType constant and a colon, and end with a newline. DeviceMDL reads
 * connection state live from its DeviceInformation and raises notifications after Update.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Security.Policy;
using Windows.Devices.Enumeration;

namespace DaltaRen.Model
{
    /// <summary>
    /// Two parallel groups of four text values (Index, Max, Min, Amp with suffix 1 or 2). Every
    /// setter stores the value and then notifies, even when the value is unchanged.
    /// </summary>
    public class GridData : INotifyPropertyChanged
    {
        private String index1;
        public String Index1
        {
            get => index1;
            set
            {
                index1 = value;
                OnPropertyChanged("Index1");
            }
        }

        private String max1;
        public String Max1
        {
            get => max1;
            set
            {
                max1 = value;
                OnPropertyChanged("Max1");
            }
        }

        private String min1;
        public String Min1
        {
            get => min1;
            set
            {
                min1 = value;
                OnPropertyChanged("Min1");
            }
        }
        private String amp1;
        public String Amp1
        {
            get => amp1;
            set
            {
                amp1 = value;
                OnPropertyChanged("Amp1");
            }
        }

        private String index2;
        public String Index2
        {
            get => index2;
            set
            {
                index2 = value;
                OnPropertyChanged("Index2");
            }
        }

        private String max2;
        public String Max2
        {
            get => max2;
            set
            {
                max2 = value;
                OnPropertyChanged("Max2");
            }
        }

        private String min2;
        public String Min2
        {
            get => min2;
            set
            {
                min2 = value;
                OnPropertyChanged("Min2");
            }
        }

        private String amp2;
        public String Amp2
        {
            get => amp2;
            set
            {
                amp2 = value;
                OnPropertyChanged("Amp2");
            }
        }
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(String name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

    }
    /// <summary>
    /// Only IsCheck notifies. Changing IP or Port after construction does not refresh bindings, and
    /// that includes Name, which just returns IP.
    /// </summary>
    public class NetMDL : INotifyPropertyChanged
    {
        public NetMDL(string ip, string port)
        {
            Port = port;
            IP = ip;
        }

        public string Name => IP;
        public string Port { get; set; }

        public string IP { get; set; }

        private bool isCheck = false;
        public bool IsCheck
        {
            get => isCheck;
            set
            {
                isCheck = value;
                OnPropertyChanged("IsCheck");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(String name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }
    public class DeviceMDL : INotifyPropertyChanged
    {
        /// <summary>
        /// The wrapped DeviceInformation is kept by reference, and every derived property reads it
        /// on each access, so later Update calls show through without copying.
        /// </summary>
        public DeviceMDL(DeviceInformation deviceInfoIn)
        {
            DeviceInformation = deviceInfoIn;
        }

        public DeviceInformation DeviceInformation { get; private set; }
        public string Id => DeviceInformation.Id;

        private bool appConnected = false;
        /// <summary>
        /// DeviceConnectName is computed from this flag, so the setter raises a notification for it
        /// too. Otherwise a bound label would keep its old text.
        /// </summary>
        public bool AppConnected
        {
            get => appConnected;
            set
            {
                appConnected = value;
                OnPropertyChanged("AppConnected");
                OnPropertyChanged("DeviceConnectName");
            }
        }
        public string Name => DeviceInformation.Name;

        public bool IsPaired => DeviceInformation.Pairing.IsPaired;

        /// <summary>
        /// The indexer throws if the key is absent from Properties. A present but null value casts
        /// to a null bool? and GetValueOrDefault turns it into false.
        /// </summary>
        public bool IsConnected => ((bool?)DeviceInformation.Properties["System.Devices.Aep.IsConnected"]).GetValueOrDefault();

        public bool IsConnectable => ((bool?)DeviceInformation.Properties["System.Devices.Aep.Bluetooth.Le.IsConnectable"]).GetValueOrDefault();
        private bool isCheck = false;
        public bool IsCheck
        {
            get => isCheck;
            set
            {
                isCheck = value;
                OnPropertyChanged("IsCheck");
            }
        }

        /// <summary>
        /// Returns a fixed display text only when the app-side flag and the live IsConnected
        /// property are both true; otherwise it returns an empty string. For example, if
        /// AppConnected is true but the device reports not connected, the result is "".
        /// </summary>
        public string DeviceConnectName
        {
            get
            {
                if (AppConnected && IsConnected) return "已连接";
                else return "";
            }
        }

        public IReadOnlyDictionary<string, object> Properties => DeviceInformation.Properties;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Merges the update into the wrapped DeviceInformation first, so the notifications that
        /// follow make bindings read the new values. While connected it refreshes only the name,
        /// info and connection text. Otherwise it raises every bound property, including IsCheck,
        /// which the update does not change.
        /// </summary>
        public void Update(DeviceInformationUpdate deviceInfoUpdate)
        {
            DeviceInformation.Update(deviceInfoUpdate);

            if (IsConnected)
            {
                OnPropertyChanged("Name");
                OnPropertyChanged("DeviceInformation");
                OnPropertyChanged("DeviceConnectName");
                OnPropertyChanged("AppConnected");
            }
            else
            {
                OnPropertyChanged("Id");
                OnPropertyChanged("Name");
                OnPropertyChanged("DeviceInformation");
                OnPropertyChanged("IsPaired");
                OnPropertyChanged("IsConnected");
                OnPropertyChanged("Properties");
                OnPropertyChanged("IsConnectable");
                OnPropertyChanged("IsCheck");
                OnPropertyChanged("DeviceConnectName");
                OnPropertyChanged("AppConnected");
            }

        }

        protected void OnPropertyChanged(String name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }

    public class SenorCfgMDL: INotifyPropertyChanged
    {
        /// <summary>
        /// Returns null unless the text starts with "2:". It then maps '+'-separated fields to
        /// properties by position, index 0 to 13. A null txt throws at StartsWith. For example,
        /// "2:a++c" gives WTF "a", YQMC "", YQXHGG "c", and every later field "". A field value
        /// containing '+' would shift all later fields by one.
        /// </summary>
        public static SenorCfgMDL InitSenorCfgMDL(string txt)
        {
            if (!txt.StartsWith("2:")) return null;
            string dataStr = txt.Substring(2);
            string[] datas = dataStr.Split('+');
            var model = new SenorCfgMDL();
            model.WTF = getVal(datas, 0);
            model.YQMC = getVal(datas, 1);
            model.YQXHGG = getVal(datas, 2);
            model.CCBH = getVal(datas, 3);
            model.ZSQH = getVal(datas, 4);
            model.BZQMC = getVal(datas, 5);
            model.BZQXHGG = getVal(datas, 6);
            model.WD = getVal(datas, 7);
            model.SD = getVal(datas, 8);
            model.JDY = getVal(datas, 9);
            model.FHY = getVal(datas, 10);
            model.JDRQ = getVal(datas, 11);
            model.JDDD = getVal(datas, 12);
            model.JDYJ = getVal(datas, 13);

            return model;
        }

        /// <summary>
        /// Writes the same fourteen fields in the order the parser reads them, joined by thirteen
        /// '+' separators and ending with "\n". Null properties come out as empty text.
        /// </summary>
        public string ToCMDString()
        {
            string str = "";
            str = DeviceCMDType.SAV_SEN_CFG + ":";
            str = str + this.WTF + "+";
            str = str + this.YQMC + "+";
            str = str + this.YQXHGG + "+";
            str = str + this.CCBH + "+";
            str = str + this.ZSQH + "+";
            str = str + this.BZQMC + "+";
            str = str + this.BZQXHGG + "+";
            str = str + this.WD + "+";
            str = str + this.SD + "+";
            str = str + this.JDY + "+";
            str = str + this.FHY + "+";
            str = str + this.JDRQ + "+";
            str = str + this.JDDD + "+";
            str = str + this.JDYJ;
            str += "\n";

            return str;
        }

        /// <summary>
        /// Guards only the upper bound, so short input fills with "" instead of throwing. Callers
        /// pass indexes from zero upward.
        /// </summary>
        private static string getVal(string[] vals, int i)
        {
            if (i >= vals.Length) return "";
            else return vals[i];
        }

        public string Id { get; set; }
        public string WTF { get; set; }
        public string YQMC { get; set; }
        public string YQXHGG { get; set; }
        public string CCBH { get; set; }
        public string ZSQH { get; set; }
        public string BZQMC { get; set; }
        public string BZQXHGG { get; set; }
        public string WD { get; set; }
        public string SD { get; set; }
        public string JDY { get; set; }
        public string FHY { get; set; }
        public string JDRQ { get; set; }
        public string JDDD { get; set; }
        public string JDYJ { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;
    }


    public class SenorMDL : INotifyPropertyChanged
    {
        /// <summary>
        /// The values in dic name properties of this class, keyed by display labels. initDic fills
        /// both maps with Add, which throws on a repeated key, so it must run at most once per
        /// instance. The constructor does not call it.
        /// </summary>
        public Dictionary<string, string> dic = new Dictionary<string, string>();
        public Dictionary<string, string> dic_list = new Dictionary<string, string>();

        public virtual void initDic()
        {
            dic.Add("标准器型号", "XH");
            dic.Add("测量范围", "LC");
            dic.Add("标准器编号", "BH");
            dic.Add("标定日期", "BCBDRQ");
            dic.Add("小数位", "XSW");
            dic.Add("单位", "DW");
            dic.Add("重力加速度", "ZLXS");

            dic_list.Add("标定点", "BDD");
            dic_list.Add("仪器示值1", "YQSZ1");
            dic_list.Add("仪器示值2", "YQSZ2");
            dic_list.Add("仪器示值3", "YQSZ3");
            dic_list.Add("平均值", "JPZ");
        }



        public SenorMDL()
        {
            // Created eagerly so CFG is non-null unless a caller assigns null.
            CFG = new SenorCfgMDL();
        }

        /// <summary>
        /// Reads twelve positional fields from "2:" text and ignores any other prefix. Missing
        /// trailing fields overwrite the existing values with "". This field order is the one
        /// ToBaseCMDStirng writes.
        /// </summary>
        public virtual void InitSenorMDL(string txt, Dictionary<string, string> dic)
        {
            if (!txt.StartsWith("2:")) return;
            string dataStr = txt.Substring(2);
            string[] datas = dataStr.Split('+');


            int j = 0;
            Id = getVal(datas, j++);
            XH = getVal(datas, j++);
            BH = getVal(datas, j++);
            ZLXS = getVal(datas, j++);
            LC = getVal(datas, j++);
            DW = getVal(datas, j++);
            XSW = getVal(datas, j++);
            BCBDRQ = getVal(datas, j++);
            SCCJ = getVal(datas, j++);
            JSZB = getVal(datas, j++);
            ZSH = getVal(datas, j++);
            ZSYXRQ = getVal(datas, j++);
        }

        /// <summary>
        /// Reads fourteen positional fields from "5:" text, in the order ToCfgCMDString writes. Id,
        /// JDRQ and BCBDRQ are not touched and keep their previous values.
        /// </summary>
        public virtual void SetSenorCfg(string txt)
        {
            if (!txt.StartsWith("5:")) return;
            string dataStr = txt.Substring(2);
            string[] datas = dataStr.Split('+');


            var j = 0;

            XH = getVal(datas, j++);
            BH = getVal(datas, j++);
            ZLXS = getVal(datas, j++);
            LC = getVal(datas, j++);
            DW = getVal(datas, j++);
            SCCJ = getVal(datas, j++);
            JSZB = getVal(datas, j++);
            BDXSAY = getVal(datas, j++);
            BDXSBY = getVal(datas, j++);
            BDXSAL = getVal(datas, j++);
            BDXSBL = getVal(datas, j++);
            XSW = getVal(datas, j++);
            ZSH = getVal(datas, j++);
            ZSYXRQ = getVal(datas, j++);
        }
        /// <summary>
        /// Writes sixteen fields, fifteen '+' separators and a trailing newline. It places JDRQ
        /// fourth and includes the four BDXS values, so its layout differs from both parse methods.
        /// </summary>
        public virtual string ToCMDString()
        {
            string str = "";
            str = DeviceCMDType.SAV_SEN_BASE + ":";
            str = str + this.Id + "+";
            str = str + this.XH + "+";
            str = str + this.BH + "+";
            str = str + this.JDRQ + "+";
            str = str + this.ZLXS + "+";
            str = str + this.LC + "+";
            str = str + this.DW + "+";
            str = str + this.SCCJ + "+";
            str = str + this.JSZB + "+";
            str = str + this.BDXSAY + "+";
            str = str + this.BDXSBY + "+";
            str = str + this.BDXSAL + "+";
            str = str + this.BDXSBL + "+";
            str = str + this.XSW + "+";
            str = str + this.ZSH + "+";
            str += this.ZSYXRQ;
            str += "\n";

            return str;
        }

        /// <summary>
        /// Uses the same prefix constant as ToCMDString but writes only the twelve fields that
        /// InitSenorMDL reads, in the same order.
        /// </summary>
        public virtual string ToBaseCMDStirng()
        {
            string str = "";
            str = DeviceCMDType.SAV_SEN_BASE + ":";
            str = str + this.Id + "+";
            str = str + this.XH + "+";
            str = str + this.BH + "+";
            str = str + this.ZLXS + "+";
            str = str + this.LC + "+";
            str = str + this.DW + "+";
            str = str + this.XSW + "+";
            str = str + this.BCBDRQ + "+";

            str = str + this.SCCJ + "+";
            str = str + this.JSZB + "+";
            str = str + this.ZSH + "+";
            str += this.ZSYXRQ;
            str += "\n";

            return str;
        }

        /// <summary>
        /// Omits Id and starts directly with XH, matching the field layout that SetSenorCfg parses.
        /// </summary>
        public virtual string ToCfgCMDString()
        {
            string str = "";
            str = DeviceCMDType.SAV_SEN_CFG + ":";
            str = str + this.XH + "+";
            str = str + this.BH + "+";
            str = str + this.ZLXS + "+";
            str = str + this.LC + "+";
            str = str + this.DW + "+";
            str = str + this.SCCJ + "+";
            str = str + this.JSZB + "+";
            str = str + this.BDXSAY + "+";
            str = str + this.BDXSBY + "+";
            str = str + this.BDXSAL + "+";
            str = str + this.BDXSBL + "+";
            str = str + this.XSW + "+";
            str = str + this.ZSH + "+";
            str += this.ZSYXRQ;
            str += "\n";

            return str;
        }


        protected string getVal(string[] vals, int i)
        {
            if (i >= vals.Length) return "";
            else return vals[i];
        }

        public SenorCfgMDL CFG { get; set; }

        public string Id { get; set; }
        public string XH { get; set; }
        public string BH { get; set; }
        public string ZLXS { get; set; }
        public string JDRQ { get; set; }
        public string LC { get; set; }
        public string DW { get; set; }
        public string SCCJ { get; set; }
        public string JSZB { get; set; }
        public string BDXSAY { get; set; }
        public string BDXSBY { get; set; }
        public string BDXSAL { get; set; }
        public string BDXSBL { get; set; }
        public string XSW { get; set; }
        public string ZSH { get; set; }
        public string ZSYXRQ { get; set; }
        public string BCBDRQ { get; set; }

        /// <summary>
        /// Combines the two identifiers for display. For example, XH "A1" with BH "007" gives
        /// "A1(007)", and two null values give "()".
        /// </summary>
        public string Name
        {
            get
            {
                return XH + "(" + BH + ")";
            }
        }


        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(String name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }
}
