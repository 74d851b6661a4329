/*
 * Builds text commands for a connected sensor device and parses its text replies. Each send method
 * formats a "code:payload\n" line and passes it to the shared service's WriteData, returning that
 * call's bool result. The parse helpers split a reply at its first colon into a numeric type code
 * and a value part. Every sender uses whichever service was last set by the constructor or
 * SetService.
 */
using DaltaRen.Model;
using System;
using System.Threading.Tasks;

namespace DaltaRen
{
    public class DeviceControlHelper
    {
        /// <summary>
        /// 设备控制命令
        /// </summary>
        protected BaseService service;

        public DeviceControlHelper(BaseService s)
        {
            service = s;
        }

        /// <summary>
        /// 设置设备连接对象
        /// </summary>
        public void SetService(BaseService s)
        {
            // Later sends go to this service, because no send method caches the field.
            service = s;
        }

        /// <summary>
        /// 获取设备类型
        /// </summary>
        /// <returns></returns>
        public int GetDeviceCMDType(string data)
        {
            try
            {
                // Takes the text before the first colon as a 16-bit integer, so "12:abc" gives 12.
                // With no colon, IndexOf is -1 and Substring throws; that case, non-numeric text
                // and null all end in the catch.
                return Convert.ToInt16(data.Substring(0, data.IndexOf(":")));
            }
            catch
            {
                // 0 covers any reply whose prefix can't be parsed, so callers can't tell it apart
                // from a real code 0.
                return 0;
            }
        }

        /// <summary>
        /// 发送查找传感器命令
        /// </summary>
        public async Task<bool> SendFindSensorCmd()
        {
            return await service.WriteData(DeviceCMDType.GET_SEN + ":\n");
        }

        /// <summary>
        /// 发送选择传感器的命令
        /// </summary>
        /// <param name="id">选择的传感器ID，如果是null则默认为0</param>
        public async Task<bool> SelectSensorCmd(string id)
        {
            // Null or empty falls back to sensor "0", so this command always carries a payload.
            if (string.IsNullOrEmpty(id))//如果为空
                id = "0";
            return await service.WriteData(DeviceCMDType.SEL_SEN + ":" + id + "\n");
        }

        /// <summary>
        /// 发送开始测量命令
        /// </summary>
        public async Task<bool> StartSendMessageCmd()
        {
            return await service.WriteData(DeviceCMDType.STD_MEAS + ":\n");
        }

        /// <summary>
        /// 获取传感器
        /// </summary>
        public async Task<bool> GetSensorRATCmd(string id)
        {
            return await service.WriteData(DeviceCMDType.GET_SEN_RAT + ":" + id + "\n");
        }

        /// <summary>
        /// 删除指定传感器
        /// </summary>
        /// <returns></returns>
        public async Task<bool> DelSensorCmd(string id)
        {
            return await service.WriteData(DeviceCMDType.DEL_SEN + ":" + id + "\n");
        }

        /// <summary>
        /// 发送传感器基础数据
        /// </summary>
        /// <param name="mdl"></param>
        public async Task<bool> SaveSensorBaseCmd(SenorMDL mdl)
        {
            // The model builds the whole command line, so no code prefix or newline is added here.
            return await service.WriteData(mdl.ToBaseCMDStirng());
        }

        /// <summary>
        /// 发送服务器数据，把网络获取到的配置发送到蓝牙设备上
        /// </summary>
        /// <param name="settings">配置内容</param>
        public async Task<bool> SendSttings(string settings)
        {
            // The settings text is placed after the colon unchanged.
            return await service.WriteData(DeviceCMDType.SMART_FORCE_SETTING + ":" + settings + "\n");
        }

        /// <summary>
        /// 读取设置
        /// </summary>
        /// <returns></returns>
        public async Task<bool> ReadSttings()
        {
            return await service.WriteData(DeviceCMDType.SMART_FORCE_READ_SETTING + ":\n");
        }

        /// <summary>
        /// 发送校准开始命令
        /// </summary>
        public virtual async Task<bool> StartCalMessage()
        {
            return await service.WriteData(DeviceCMDType.CAL_MEAS + ":\n");//发送请求校准值
        }

        /// <summary>
        /// 独立输出请求校准命令
        /// </summary>
        public virtual async Task<bool> StartCaijiMessage()
        {
            // Payload "111+0" starts output, and StopCaijiMessage sends "000+0" under the same
            // code.
            return await service.WriteData(DeviceCMDType.SMART_CAIJI + ":111+0\n");//发送请求校准值
        }

        /// <summary>
        /// 独立输出请求停止命令
        /// </summary>
        public virtual async Task<bool> StopCaijiMessage()
        {
            return await service.WriteData(DeviceCMDType.SMART_CAIJI + ":000+0\n");
        }

        /// <summary>
        /// 发送传感器的配置信息
        /// </summary>
        public async Task<bool> SaveSensorCfgCMD(SenorCfgMDL mdl)
        {
            return await service.WriteData(mdl.ToCMDString());
        }

        /// <summary>
        /// 发送传感器的配置信息
        /// </summary>
        public async Task<bool> SaveSensorRatioCmd(string K)
        {
            return await service.WriteData(DeviceCMDType.SAV_RATIO + ":" + K + "\n");
        }

        /// <summary>
        /// 发送置零命令
        /// </summary>
        public virtual async Task<bool> SetZeroCMD()
        {
            return await service.WriteData(DeviceCMDType.SET_ZERO + ":\n");
        }

        /// <summary>
        /// 发送置角度命令
        /// </summary>
        public virtual async Task<bool> SetZeroAngelCMD()
        {
            return await service.WriteData(DeviceCMDType.SET_ZERO_ANGEL + ":\n");
        }

        /// <summary>
        /// 发送停止校准命令
        /// </summary>
        public virtual async Task<bool> StopCalMessage()
        {
            return await service.WriteData(DeviceCMDType.NOT_MEAS + ":\n");
        }

        /// <summary>
        /// 发送设置最大值模式命令
        /// </summary>
        public virtual async Task<bool> SendMaxMode(int mode)
        {
            // The mode is written in decimal between the fixed code and "+0", so mode 2 sends
            // "305:2+0\n".
            return await service.WriteData("305:" + mode + "+0\n");
        }

        /// <summary>
        /// 发送设置斜波命令
        /// </summary>
        public virtual async Task<bool> SendRunMode(bool mode)
        {
            // true becomes "1" and false becomes "0", so true sends "377:1+0\n".
            var modeStr = mode == true ? "1" : "0";
            modeStr = "377:" + modeStr + "+0\n";
            return await service.WriteData(modeStr);
        }

        /// <summary>
        /// 获取字符串的布尔值
        /// </summary>
        public bool GetBoolData(string data)
        {
            // Uses the text after the first colon. With no colon, IndexOf+1 is 0 and the whole
            // string is compared.
            var str = data.Substring(data.IndexOf(":") + 1);
            // The comparison is case-sensitive, so only exactly "true" yields true and "True"
            // gives false.
            return str == "true";
        }

        /// <summary>
        /// 获取字符串中的数值数据
        /// </summary>
        public double GetValData(string data)
        {
            try
            {
                var str = data.Substring(data.IndexOf(":") + 1);
                // The value is parsed with the current culture, so "7:3.5" gives 3.5. A missing or
                // unparseable value returns 0 from the catch.
                return Convert.ToDouble(str);
            }
            catch
            {
                return 0;
            }
        }

        /// <summary>
        /// 获取字符串中的数值数据
        /// </summary>
        public string GetValDataString(string data)
        {
            try
            {
                // No parsing happens here, so only null data reaches the catch and yields an empty
                // string.
                return data.Substring(data.IndexOf(":") + 1);
            }
            catch
            {
                return "";
            }
        }

        /// <summary>
        /// 获取传感器ID
        /// </summary>
        public string GetSenorId(string data)
        {
            // Uses the same split as GetValDataString but has no catch, so a null reply throws to
            // the caller.
            return data.Substring(data.IndexOf(":") + 1);
        }
    }
}
