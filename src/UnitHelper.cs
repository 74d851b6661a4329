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
        // Per unit of ForceUnits / TorqueUnits: how many of it make one N or Nm (before the division by
        // gravity of the units from kgf and kgm on), and the power of ten of its size, which moves the
        // decimals. 86.7962 (lbin) and 7.2330 (lbft) count as powers -2 and -1.
        private static readonly decimal[] ForcePer = { 1m, 0.001m, 0.000001m, 1m, 0.001m, 1000m };
        private static readonly int[] ForceExp = { 0, 3, 6, 0, 3, -3 };
        private static readonly decimal[] TorquePer = { 1m, 0.001m, 1000m, 1m, 100m, 86.7962m, 7.2330m };
        private static readonly int[] TorqueExp = { 0, 3, -3, 0, -2, -2, -1 };
        private const int FirstGravityUnit = 3;

        /// <summary>
        /// Formats value, held in the sensor unit baseUnit with xsw decimals, in the unit of code
        /// unitState. Dividing by a power of ten adds decimals and multiplying removes them, never
        /// below 0, and dividing by gravity adds one: 12.34 N with 2 digits shows as 0.01234 kN, and
        /// in gf with max(2+1-3, 0) = 0 digits. g is the gravity used for the kgf-based units (0 means
        /// 9.8). A base unit other than N, kN, MN, Nm, kNm and Nmm, or a code outside its family,
        /// gives value.ToString().
        /// </summary>
        public static string GetUnitVal(int xsw, string baseUnit, int unitState, double gravity, double value)
        {
            decimal g = gravity == 0 ? 9.8m : Convert.ToDecimal(gravity);
            decimal decVal;
            if (value > (double)decimal.MaxValue) decVal = decimal.MaxValue;
            else if (value < (double)decimal.MinValue) decVal = decimal.MinValue;
            else decVal = Convert.ToDecimal(value);

            decimal[] per = ForcePer;
            int[] exp = ForceExp;
            int from = IndexOf(ForceUnits, baseUnit), to = unitState - 1;
            if (from < 0)
            {
                per = TorquePer;
                exp = TorqueExp;
                from = IndexOf(TorqueUnits, baseUnit);
                to = unitState - 11;
            }
            if (from < 0 || from >= FirstGravityUnit || to < 0 || to >= per.Length)
                return value.ToString();

            decimal val = decVal / per[from] * per[to];
            int digits = xsw + exp[to] - exp[from];
            if (to >= FirstGravityUnit)
            {
                val /= g;
                digits++;
            }
            return StringHelper.toStringByDecimal(val, Math.Max(digits, 0));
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
