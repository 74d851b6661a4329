using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Security.Cryptography;
using NPOI.HSSF.UserModel;
using HSSFWorkbook = NPOI.HSSF.UserModel.HSSFWorkbook;
using NPOI.SS.Formula.Functions;
using ScottPlot;
using System.Windows.Threading;
using System.Drawing.Printing;
using UserControl = System.Windows.Controls.UserControl;
using NPOI.HPSF;
using System.Numerics;
using ScottPlot.Plottables;

namespace DaltaRen
{
    /// <summary>
    /// UsbWindow.xaml 的交互逻辑
    /// </summary>
    public partial class UsbWindow : Page
    {
        //标定配置数据结构
        struct BiaoDingData
        {
            /// <summary>
            /// Parameters map in order a, l, k, b to A, L, K, B, so callers must pass the angle
            /// first and the sampled AD value last.
            /// </summary>
            public BiaoDingData(double a, double l, double k, double b)
            {
                A = a;
                L = l;
                K = k;
                B = b;
            }
            public double A;//采集角度
            public double L;//采集标点数
            public double K;//力
            public double B;//实采点AD
        }
        /// <summary>
        /// PVData is a class, so list entries share the same MeasureModel reference and index pairs
        /// each reading with its position.
        /// </summary>
        private class PVData
        {
            public int index;
            /// <summary>
            /// 测力数据源
            /// </summary>
            public MeasureModel data;
        }

        /// <summary>
        /// AnalysisP is a struct, so a copy taken from a collection must be stored back for a
        /// change to stick.
        /// </summary>
        struct AnalysisP
        {
            public AnalysisP(int pt, double d)
            {
                pType = pt;
                data = d;
            }
            public int pType;
            public double data;
        }

        /// <summary>
        /// Copying packData copies only the data array reference, so copies share the same samples.
        /// </summary>
        public struct packData
        {
            public int[] data;
            public DateTime dt;
        }

        /// <summary>
        /// Turning-point types of AnalysisP.pType and the analysis lists.
        /// </summary>
        static class pValleyFlag
        {
            public const int peak = 0;
            public const int valley = 1;
        }

        /// <summary>
        /// Collection runs, by the index of comboxFunType: 1 collects automatically until
        /// collectTime or collectCycle is reached, 2 until it is stopped.
        /// </summary>
        enum TestType
        {
            AUTO_COLLECT = 1,
            MANUAL_COLLECT = 2
        }

        /// <summary>
        /// Analysis after a capture, by the index of comboxFunType: 0 dynamic measurement, 1 cyclic
        /// force, 2 its variability, 3 the cycle counter.
        /// </summary>
        enum RunModeState
        {
            RUN_DONGTAI = 0,
            RUN_SLOW = 1,
            RUN_PINLV = 2,
            RUN_WEICHUAN = 3
        }

        /// <summary>
        /// Value shown, by the index of comboxDataType: 0 the instant value, 1 the rolling average.
        /// </summary>
        enum DataShowType
        {
            DATASHOW_HMI = 1
        }
    }
}
