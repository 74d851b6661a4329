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
    }
}
