/*
 * Holds static helpers for trace output, input checks (numbers, words, IPv4 addresses, ports) and
 * lenient number conversions. Most conversions catch failures and fall back to 0 or the default
 * text, while toDecimalKeXue and the exponent path of ChangeDataToDecimal let parse errors throw.
 * xsw means decimal places, with -1 meaning no rounding or formatting.
 */
using System;
using System.Text.RegularExpressions;
using System.Windows;

namespace DaltaRen
{
    public class StringHelper
    {

        public static void TraceLine(string msg, bool showDate = true)
        {
            if (showDate)
                msg = DateTime.Now.ToString("HH:mm:ss:ffff") + " " + msg;

            System.Diagnostics.Trace.WriteLine(msg);
        }

        /// <summary>
        /// 获取小数点数量
        /// </summary>
        /// <param name="str">需要判断的小数点字符串</param>
        /// <returns></returns>
        public static int GetDecimalCount(string str)
        {
            if (string.IsNullOrEmpty(str))
                return 0;

            // Takes the first dot followed by digits: "12.345" gives 3, "12." gives 0, and
            // "1.2.34" gives 1.
            Match match = Regex.Match(str, @"\.(\d+)");
            if (match.Success)
            {
                return match.Groups[1].Value.Length;
            }
            return 0;
        }
        public static bool IsNumeric(string value)
        {
            // Accepts an optional leading minus, digits and at most one dot, such as "-12.5", ".5"
            // or "12."; "+1" and "1e5" do not match.
            return Regex.IsMatch(value, @"^[-]?\d*[.]?\d*$");
        }

        /// <summary>检测是否符合(数字、字母)规则</summary> 
        public static bool IsWordOrNum(string value)
        {
            // Needs at least one ASCII letter, digit or space and nothing else.
            return Regex.IsMatch(value, @"^[A-Za-z0-9 ]+$");
        }

        public static bool IsCorrectIP(string ipString)
        {
            string pattern = @"^\d{1,3}\.\d{1,3}\.\d{1,3}\.\d{1,3}$";
            if (Regex.IsMatch(ipString, pattern))
            {
                string[] ipParts = ipString.Split('.');
                foreach (string part in ipParts)
                {
                    if (int.TryParse(part, out int ip))
                    {
                        if (ip < 0 || ip > 255)
                        {
                            return false;
                        }
                    }
                    else
                    {
                        return false;
                    }
                }
                return true;
            }
            else
            {
                return false;
            }
        }
        public static bool IsCorrectPort(string value)
        {
            if(string.IsNullOrWhiteSpace(value)) return false;

            // Needs 1 to 5 digits and no leading zero, and the value may not exceed 65535.
            return Regex.IsMatch(value, @"^[1-9][0-9]{0,4}$") && int.Parse(value) <= System.Net.IPEndPoint.MaxPort;
        }




        /// <summary>
        /// 数据转值，注：字符串内容数据类型不支持包含识别类型。
        /// </summary>
        /// <param name="d">double对象</param>
        /// <param name="xsw">小数位数，无需处理传入-1</param>
        /// <returns>string</returns>
        public static string toStringByDouble(double d, int xsw = -1)
        {
			try
			{
                // Places 0 to 7 use a fixed format that rounds, so 3.14159 with 2 gives "3.14";
                // any other count falls through to the plain text.
                if (xsw == -1) { return d.ToString(); } else
                if (xsw == 0) { return d.ToString("0"); } else
                if (xsw == 1) { return d.ToString("0.0"); } else
                if (xsw == 2) { return d.ToString("0.00"); } else
                if (xsw == 3) { return d.ToString("0.000"); } else
                if (xsw == 4) { return d.ToString("0.0000"); } else
                if (xsw == 5) { return d.ToString("0.00000"); } else
                if (xsw == 6) { return d.ToString("0.000000"); } else
                if (xsw == 7) { return d.ToString("0.0000000"); }
                return d.ToString();

            }
			catch
			{
				return d.ToString();
			}
        }

        /// <summary>
        /// 数据转值，注：字符串内容数据类型不支持包含识别类型。
        /// </summary>
        /// <param name="d">decimal对象</param>
        /// <param name="xsw">小数位数，无需处理传入-1</param>
        /// <returns>string</returns>
        public static string toStringByDecimal(decimal d, int xsw = -1)
        {
			try
			{
                if (xsw == -1) { return d.ToString(); }else
                if (xsw == 0) { return d.ToString("0"); }

                // The format is built from xsw: 3 gives "0.000", so 1.23456m becomes "1.235".
                string xswStr = "0.";
                for (int i = 0; i < xsw; i++)
                    xswStr += "0";
                return  d.ToString(xswStr);

            }
            catch
			{
				return d.ToString();
			}
        }

        /// <summary>
        /// 转Decimal
        /// </summary>
        /// <param name="o">要决定转换的值</param>
        /// <param name="xsw">小数点后几位，无需则别传或传-1</param>
        /// <returns>返回Decimal类型数据</returns>
        public static decimal toDecimal(object o, int xsw = -1)
        {
            try
            {
                decimal v = Convert.ToDecimal(o);
                if (xsw != -1)
                {
                    // Math.Round on decimal rounds halves to even, so 2.345 with 2 places gives
                    // 2.34; a place count outside 0 to 28 throws and lands in the catch, yielding
                    // 0.
                    v = System.Math.Round(v, xsw);
                }
                return v;
            }
            catch
            {
                return decimal.Zero;
            }
        }

        /// <summary>
        /// 专用浮字符小类型转换 "1.00" -> 1.00
        /// </summary>
        /// <param name="str">字符串小数类型</param>
        /// <returns></returns>
        public static decimal toDecimalKeXue(string str)
        {

            // 判断字符串中是否含有 "E" 或 "e"，表示可能是科学计数法格式
            if (str.Contains("E") || str.Contains("e"))
            {
                // Float style accepts sign, decimal point and exponent, so "1.5E3" gives 1500.
                // Nothing here is caught, so unparseable text throws to the caller.
                return decimal.Parse(str, System.Globalization.NumberStyles.Float);
            }
            else
            {
                // 字符串不是科学计数法格式，直接转换为 decimal
                return Convert.ToDecimal(str);
            }
        }

        /// <summary>
        /// 转整型
        /// </summary>
        /// <param name="o">要决定转换的值</param>
        /// <returns>返回int类型数据；转换失败返回0</returns>
        public static int toInt(object o)
        {
            try
            {
                // Strings must be whole numbers, so "12.5" fails and yields 0, while a double 12.5
                // converts to 12, since halves round to even.
                return Convert.ToInt32(o);
            }
            catch
            {
                return 0;
            }
        }
        /// <summary>
        /// 转double
        /// </summary>
        /// <param name="o">要决定转换的值</param>
        /// <param name="xsw">小数点后几位，无需则别传或传-1</param>
        /// <returns>返回double类型数据</returns>
        public static double toDouble(object o, int xsw = -1)
        {
            try
            {
                double v = Convert.ToDouble(o);
                if (xsw != -1)
                {
                    // A place count outside 0 to 15 throws and is caught, returning 0.
                    v = System.Math.Round(v, xsw);
                }
                return v;
            }
            catch
            {
                return 0.0;
            }
        }
        public static decimal ChangeDataToDecimal(string strData)
        {
            decimal result = 0.0m;
            // An exponent in either case is parsed as a float; other input is converted directly,
            // and text that cannot be converted returns 0.
            if (strData.Contains("E") || strData.Contains("e"))
            {
                // "2.5e-3" gives 0.0025 here; a malformed exponent string throws rather than
                // reaching the fallback.
                result = decimal.Parse(strData, System.Globalization.NumberStyles.Float);
            }
            else
            {
                result = toDecimal(strData);
            }
            return result;
        }
        
        
        /// <summary>
        /// Writes the packet as trace lines of 16 hex bytes each, labelled with name and a running
        /// line number.
        /// </summary>
        public static void printBuffer(string name, ref byte[] Packet, uint datalen)
        {
            string str = "";
            int linNum = 0;
            uint i = 0;
            foreach (byte b in Packet)
            {
                str += " 0x" + b.ToString("X2");
                if (i % 16 == 15)
                {
                    TraceLine(name + " L" + linNum.ToString() + str);
                    str = "";
                    linNum += 1;
                }
                i += 1;
                if (i > datalen)
                {
                    break;
                }
            }
            if (str.Length > 0)
            {
                TraceLine(name + " L" + linNum.ToString() + str);
            }
        }
    }
}
