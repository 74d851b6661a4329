using DaltaRen.Models;
using Microsoft.Win32;
using NPOI.HPSF;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using NPOI.Util;
using ScottPlot;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Ports;
using System.Media;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace DaltaRen
{
    public partial class UsbWindow : Page
    {
        #region 基础数据

        private Thread threadUSBRead;//该线程用于USB进行数据读写

        private static CH375DLL.mPCH375_NOTIFY_ROUTINE NOTIFY_ROUTINE;//事件响应返回值

        /// <summary>
        /// The three timestamps start at the time the page is created, so the first interval
        /// measured from any of them counts from page creation.
        /// </summary>
        private DateTime preTime = System.DateTime.Now;
        private DateTime preFlashTime = System.DateTime.Now;
        private DateTime preDt = System.DateTime.Now;
        private const int ChartMaxValNum = 1000;
        //标定记录查询列表

        private System.IO.FileInfo[] biaoFiles = null;

        public UsbWindow()
        {
            // InitializeComponent builds the controls declared in the XAML, so no named control of
            // this page can be used before this call.
            InitializeComponent();
        }

        #endregion

        #region 采集数据相关 包括实时曲线和实时数值显示

        private DateTime catchBeginTime = System.DateTime.Now;

        private int catchTimeCounter = 0;

        private BaseService serialService;

        private ScottChart Chart;

        /// <summary>
        /// Stays null until an array of lists is assigned; check for null before indexing.
        /// </summary>
        List<PVData>[] PVMarkPointList = null;

        #endregion

        #region 将接收到数据分析数据数

        private Thread processCountThread = null;

        #endregion

        #region FFT分析相关

        private Thread FFTThread = null;

        private string exportDataFileName = "";

        #endregion
    }
}
