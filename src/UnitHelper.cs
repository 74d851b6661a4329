using System;
using System.Windows.Controls;

namespace DaltaRen
{
    /// <summary>
    /// Unit families, unit codes and the display conversion the pages share. Codes 1-6 are the
    /// force units (N, kN, MN, kgf, tf, gf) and 11-17 the torque units (Nm, kNm, Nmm, kgm, kgcm,
    /// lbin, lbft), as the unit buttons of SmartForceWindow number them.
    /// GetUnitVal, getUnitState and getUnitsFromUnit name no WPF type; the button methods do.
    /// </summary>
    public static class UnitHelper
    {
        private static readonly string[] ForceUnits = { "N", "kN", "MN", "kgf", "tf", "gf" };
        private static readonly string[] TorqueUnits = { "Nm", "kNm", "Nmm", "kgm", "kgcm", "lbin", "lbft" };
        // The sensor's own units: those GetUnitVal converts from (ForceUltraWindow.xaml's unit buttons).
        private static readonly string[] BaseUnits = { "N", "kN", "MN", "Nm", "kNm", "Nmm" };

        /// <summary>
        /// Formats v, held in the sensor unit baseUnit with xsw decimals, in the unit of code
        /// unitState. Dividing by a power of ten adds decimals and multiplying removes them, never
        /// below 0; g is the gravity used for the kgf-based units (0 means 9.8). An unknown base
        /// unit or code gives v.ToString().
        /// </summary>
        public static string GetUnitVal(int xsw, string baseUnit, int unitState, double gravity, double vv)
        {
            decimal g = gravity == 0 ? 9.8m : Convert.ToDecimal(gravity);
            int digits = xsw;
            decimal decVal;
            if (vv > (double)decimal.MaxValue) decVal = decimal.MaxValue;
            else if (vv < (double)decimal.MinValue) decVal = decimal.MinValue;
            else decVal = Convert.ToDecimal(vv);
            string result = vv.ToString();
            string dw = baseUnit.ToUpper();
            if (dw == "N")
            {
                switch (unitState)
                {
                    case 1:
                        result = StringHelper.toStringByDecimal(decVal, digits);
                        break;
                    case 2:
                        // Dividing by 1000 adds three decimals so that precision is kept. For
                        // example, 12.34 N with 2 digits shows as 0.01234.
                        digits += 3;
                        result = StringHelper.toStringByDecimal(decVal / 1000m, digits);
                        break;
                    case 3:
                        digits += 6;
                        result = StringHelper.toStringByDecimal(decVal / 1000m / 1000m, digits);
                        break;
                    case 4:
                        digits++;
                        result = StringHelper.toStringByDecimal(decVal / g, digits);
                        break;
                    case 5:
                        digits += 4;
                        result = StringHelper.toStringByDecimal(decVal / g / 1000m, digits);
                        break;
                    case 6:
                        // Multiplying by 1000 removes three decimals, clamped at 0. Dividing by g
                        // adds one. For example, 2 digits becomes max(2+1-3, 0) = 0.
                        digits = Math.Max(digits + 1 - 3, 0);
                        result = StringHelper.toStringByDecimal(decVal / g * 1000m, digits);
                        break;
                }
            }
            else if (dw == "KN")
            {
                switch (unitState)
                {
                    case 1:
                        digits = Math.Max(digits - 3, 0);
                        result = StringHelper.toStringByDecimal(decVal * 1000m, digits);
                        break;
                    case 2:
                        result = StringHelper.toStringByDecimal(decVal, digits);
                        break;
                    case 3:
                        digits += 3;
                        result = StringHelper.toStringByDecimal(decVal / 1000m, digits);
                        break;
                    case 4:
                        digits = Math.Max(digits - 3 + 1, 0);
                        result = StringHelper.toStringByDecimal(decVal * 1000m / g, digits);
                        break;
                    case 5:
                        digits++;
                        result = StringHelper.toStringByDecimal(decVal * 1000m / g / 1000m, digits);
                        break;
                    case 6:
                        digits = Math.Max(digits + 1 - 3 - 3, 0);
                        result = StringHelper.toStringByDecimal(decVal * 1000m * 1000m / g, digits);
                        break;
                }
            }
            else if (dw == "MN")
            {
                switch (unitState)
                {
                    case 1:
                        digits = Math.Max(digits - 6, 0);
                        result = StringHelper.toStringByDecimal(decVal * 1000m * 1000m, digits);
                        break;
                    case 2:
                        digits = Math.Max(digits - 3, 0);
                        result = StringHelper.toStringByDecimal(decVal * 1000m, digits);
                        break;
                    case 3:
                        result = StringHelper.toStringByDecimal(decVal, digits);
                        break;
                    case 4:
                        digits = Math.Max(digits - 6 + 1, 0);
                        result = StringHelper.toStringByDecimal(decVal * 1000m * 1000m / g, digits);
                        break;
                    case 5:
                        digits = Math.Max(digits - 3 + 1, 0);
                        result = StringHelper.toStringByDecimal(decVal * 1000m * 1000m / g / 1000m, digits);
                        break;
                    case 6:
                        digits = Math.Max(digits - 6 + 1 - 3, 0);
                        result = StringHelper.toStringByDecimal(decVal * 1000m * 1000m * 1000m / g, digits);
                        break;
                }
            }
            else if (dw == "NM")
            {
                switch (unitState)
                {
                    case 11:
                        result = StringHelper.toStringByDecimal(decVal, digits);
                        break;
                    case 12:
                        digits += 3;
                        result = StringHelper.toStringByDecimal(decVal / 1000m, digits);
                        break;
                    case 13:
                        digits = Math.Max(digits - 3, 0);
                        result = StringHelper.toStringByDecimal(decVal * 1000m, digits);
                        break;
                    case 14:
                        digits++;
                        result = StringHelper.toStringByDecimal(decVal / g, digits);
                        break;
                    case 15:
                        digits = Math.Max(digits - 2 + 1, 0);
                        result = StringHelper.toStringByDecimal(decVal * 100m / g, digits);
                        break;
                    case 16:
                        digits = Math.Max(digits - 2 + 1, 0);
                        // 86.7962 and 7.2330 are fixed multipliers applied before dividing by g.
                        // Each keeps its own decimal adjustment.
                        result = StringHelper.toStringByDecimal(decVal * 86.7962m / g, digits);
                        break;
                    case 17:
                        result = StringHelper.toStringByDecimal(decVal * 7.2330m / g, digits);
                        break;
                }
            }
            else if (dw == "KNM")
            {
                switch (unitState)
                {
                    case 11:
                        digits = Math.Max(digits - 3, 0);
                        result = StringHelper.toStringByDecimal(decVal * 1000m, digits);
                        break;
                    case 12:
                        result = StringHelper.toStringByDecimal(decVal, digits);
                        break;
                    case 13:
                        digits = Math.Max(digits - 6, 0);
                        result = StringHelper.toStringByDecimal(decVal * 1000m * 1000m, digits);
                        break;
                    case 14:
                        digits = Math.Max(digits - 3 + 1, 0);
                        result = StringHelper.toStringByDecimal(decVal * 1000m / g, digits);
                        break;
                    case 15:
                        digits = Math.Max(digits - 5 + 1, 0);
                        result = StringHelper.toStringByDecimal(decVal * 100m * 1000m / g, digits);
                        break;
                    case 16:
                        digits = Math.Max(digits - 5 + 1, 0);
                        result = StringHelper.toStringByDecimal(decVal * 86.7962m * 1000m / g, digits);
                        break;
                    case 17:
                        digits = Math.Max(digits - 3, 0);
                        result = StringHelper.toStringByDecimal(decVal * 7.2330m * 1000m / g, digits);
                        break;
                }
            }
            else if (dw == "NMM")
            {
                switch (unitState)
                {
                    case 11:
                        digits += 3;
                        result = StringHelper.toStringByDecimal(decVal / 1000m, digits);
                        break;
                    case 12:
                        digits += 6;
                        result = StringHelper.toStringByDecimal(decVal / 1000m / 1000m, digits);
                        break;
                    case 13:
                        result = StringHelper.toStringByDecimal(decVal, digits);
                        break;
                    case 14:
                        digits = digits + 1 + 3;
                        result = StringHelper.toStringByDecimal(decVal / g / 1000m, digits);
                        break;
                    case 15:
                        digits = Math.Max(digits - 2 + 1 + 3, 0);
                        result = StringHelper.toStringByDecimal(decVal * 100m / g / 1000m, digits);
                        break;
                    case 16:
                        digits = Math.Max(digits - 2 + 1 + 3, 0);
                        result = StringHelper.toStringByDecimal(decVal * 86.7962m / g / 1000m, digits);
                        break;
                    case 17:
                        digits += 3;
                        result = StringHelper.toStringByDecimal(decVal * 7.2330m / g / 1000m, digits);
                        break;
                }
            }
            return result;
        }

        /// <summary>
        /// The code of a unit name (case ignored), or 0 for a name that is no unit.
        /// </summary>
        public static int getUnitState(string unit)
        {
            int i = IndexOf(ForceUnits, unit);
            if (i >= 0) return i + 1;
            i = IndexOf(TorqueUnits, unit);
            if (i >= 0) return i + 11;
            return 0;
        }

        /// <summary>
        /// The units of the family unit belongs to (force or torque), or null for an unknown unit.
        /// </summary>
        public static string[] getUnitsFromUnit(string unit)
        {
            if (IndexOf(ForceUnits, unit) >= 0) return (string[])ForceUnits.Clone();
            if (IndexOf(TorqueUnits, unit) >= 0) return (string[])TorqueUnits.Clone();
            return null;
        }

        private static int IndexOf(string[] units, string unit)
        {
            return Array.FindIndex(units, u => string.Equals(u, unit, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Fills panel with one radio button per sensor unit, named namePrefix + unit and grouped
        /// by the prefix; the first is checked.
        /// </summary>
        public static void addUnitButton(Panel panel, string namePrefix)
        {
            panel.Children.Clear();
            foreach (string unit in BaseUnits)
            {
                RadioButton rb = new RadioButton();
                rb.Name = namePrefix + unit;
                rb.Content = unit;
                rb.GroupName = namePrefix;
                rb.Margin = new System.Windows.Thickness(4);
                rb.VerticalAlignment = System.Windows.VerticalAlignment.Center;
                panel.Children.Add(rb);
            }
            if (panel.Children.Count > 0) ((RadioButton)panel.Children[0]).IsChecked = true;
        }

        /// <summary>
        /// Checks the radio button of panel that shows unit, whatever its name prefix.
        /// </summary>
        public static void checkUnitButton(Panel panel, string unit)
        {
            foreach (object o in panel.Children)
            {
                if (o is RadioButton rb && string.Equals(rb.Content as string, unit, StringComparison.OrdinalIgnoreCase))
                {
                    rb.IsChecked = true;
                    return;
                }
            }
        }

        /// <summary>
        /// The unit of the checked radio button of panel, or "" when none is checked.
        /// </summary>
        public static string getSelUnit(Panel panel)
        {
            foreach (object o in panel.Children)
            {
                if (o is RadioButton rb && rb.IsChecked == true) return rb.Content as string;
            }
            return "";
        }
    }
}
