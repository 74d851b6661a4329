/*
 * Nested types for the partial ForceProSWindow page: integer page-state constants, a four-value
 * calibration record, and holders that tag samples as peak or valley, plus an index array paired
 * with a timestamp.
 */
using ScottPlot.Plottable;
using System;
using System.Windows.Controls;

namespace DaltaRen
{
    //定标
    public partial class ForceProSWindow : Page
    {
        // 页面状态，与 formState 的整数值比较
        static class FormState
        {
            /// <summary>
            /// Only values 1 and 3 are defined here, so any other formState value matches neither
            /// constant.
            /// </summary>
            public const int NORMAL = 1;
            public const int LITTLE_PARAMEN = 3;
        }

        private struct BiaoDingData
        {
            public double A;//A为直线斜率
            public double L;
            public double K;
            public double B;

            /// <summary>
            /// Arguments are positional, so callers must pass them in the order A, L, K, B.
            /// </summary>
            public BiaoDingData(double a, double l, double k, double b)
            {
                A = a;
                L = l;
                K = k;
                B = b;
            }
        }

        private class PVData
        {
            public int index;//波峰波谷索引，波峰为0、波谷为1
            public MeasureModel data;
        }

        private struct AnalysisP
        {
            public int pType;//0为波峰 1为波谷
            public double data;

            public AnalysisP(int pt, double d) { pType = pt; data = d; }
        }

        public struct packData
        {
            public int[] data;//峰值索引值 0为波峰 1为波谷
            /// <summary>
            /// Timestamp stored alongside the index array.
            /// </summary>
            public DateTime dt;
        }
    }
}
