using System;
using System.Collections.Concurrent;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

using NPOI.XSSF.Model;

namespace DaltaRen
{
    /// <summary>
    /// SmartForceWindow.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class SmartForceWindow : Page
    {
        /// <summary>
        /// One reading paired with the time it was taken, as kept by the measurement page.
        /// </summary>
        public struct packData
        {
            public double data;
            public DateTime dt;
        }

        /// <summary>
        /// The tab shown, kept in formState; showPanel compares it with 1, 2 and 3.
        /// </summary>
        private static class MainFormState
        {
            public const int Normal = 1, Curve = 2, Label = 3, SensorSetting = 4;
        }

        /// <summary>
        /// What the password box was opened for, kept in passwordState (the delete and calibrate
        /// buttons set 1 and 3).
        /// </summary>
        private static class CheckPasswordState
        {
            public const int SenorDel = 1, SenorEnd = 2, TableEnd = 3;
        }
    }
}
