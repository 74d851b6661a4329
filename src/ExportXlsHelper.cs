using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using DaltaRen.Model;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;

namespace DaltaRen
{
    /// <summary>
    /// Writes the calibration (标定) files and the verification (检定) records and certificates from
    /// the Excel templates under Template/, and keeps the template each page has chosen.
    /// Calibration file, sheet 0: a label cell named in SenorMDL.dic holds its value in the cell to
    /// its right (B2 model, E2 serial number, B3 range, E3 date, B4 unit, E4 decimals, B19 gravity);
    /// a column header named in SenorMDL.dic_list holds the points below it (rows 7 on, A to E).
    /// Record templates, sheet 0: "{NAME}" is replaced by the header field NAME, "{NAME_n}" by field
    /// NAME of table row n (from 1). Sheet 1 holds "{KEY}value" cells that the pages import into
    /// their fields and that Get3CHJianMJ / Get3CHJianJCDList / Get3CHJianYJLList read (MJ, D1-D10, JDYJ).
    /// The paths the pages join to BaseDir, the working directory at start, start with a separator; the
    /// template and list files are full paths, as they are kept in the settings.
    /// </summary>
    public static class ExportXlsHelper
    {
        private static readonly string Sep = Path.DirectorySeparatorChar.ToString();
        public static readonly string BaseDir = Environment.CurrentDirectory;
        private static readonly string TemplateRoot = Sep + "Template" + Sep;

        public static readonly string JianTemplateRoot = TemplateRoot;
        public static readonly string JianTemplateFile = BaseDir + TemplateRoot + "JianTemplate.xls";
        public static readonly string JianBZListFile = BaseDir + TemplateRoot + "JianBZList.txt";
        private static readonly string ZhengTemplateFile = BaseDir + TemplateRoot + "ZhengTemplate.xls";
        private static readonly string BiaoTemplateFile = BaseDir + TemplateRoot + "BiaoTemplate.xls";

        private static readonly string CHJianTemplateRoot = TemplateRoot + "3CH" + Sep;

        public static readonly string UsbJianTemplateRoot = TemplateRoot + "Usb" + Sep;
        public static readonly string UsbJianTemplateFile = BaseDir + UsbJianTemplateRoot + "JianTemplate.xls";
        public static readonly string USBBZListFile = BaseDir + UsbJianTemplateRoot + "BZList.txt";
        public static readonly string UsbBiaoTemplateExportPath = UsbJianTemplateRoot + "Biao" + Sep;
        public static readonly string UsbFreqBiaoPath = UsbJianTemplateRoot + "Freq" + Sep;

        public static readonly string ForceProSJianTemplateRoot = TemplateRoot + "ForceProS" + Sep;
        public static readonly string ForceProSJianTemplateFile = BaseDir + ForceProSJianTemplateRoot + "JianTemplate.xls";
        public static readonly string ForceProSBZListFile = BaseDir + ForceProSJianTemplateRoot + "BZList.txt";
        public static readonly string ForceProSBiaoTemplateExportPath = ForceProSJianTemplateRoot + "Biao" + Sep;
        public static readonly string ForceProSFreqBiaoPath = ForceProSJianTemplateRoot + "Freq" + Sep;

        public static readonly string ForceUltraBiaoTemplateExportPath = TemplateRoot + "ForceUltra" + Sep + "Biao" + Sep;

        private static string jianTemplate = JianTemplateFile;
        private static string zhengTemplate = ZhengTemplateFile;
        private static string chJianTemplate = BaseDir + CHJianTemplateRoot + "JianTemplate.xls";
        private static string chZhengTemplate = BaseDir + CHJianTemplateRoot + "ZhengTemplate.xls";
        // The USB and ForceProS pages share ExportUsbJianData, each with its own record template; the
        // page's folder holds its chart image xhl_test.png.
        private static string usbJianTemplate = UsbJianTemplateFile;
        private static string forceProSJianTemplate = ForceProSJianTemplateFile;

        private static readonly Regex Field = new Regex(@"\{(\w+)\}");

        static ExportXlsHelper()
        {
            // The pages list these folders with DirectoryInfo.GetFiles, which needs them to exist.
            foreach (string dir in new[] { UsbBiaoTemplateExportPath, UsbFreqBiaoPath, ForceProSBiaoTemplateExportPath,
                ForceProSFreqBiaoPath, ForceUltraBiaoTemplateExportPath })
                Directory.CreateDirectory(BaseDir + dir);
        }

        #region 模板选择

        public static void SetJianTemplate(string file) { jianTemplate = file; }

        public static void SetUSBJianTemplate(string file)
        {
            usbJianTemplate = file;
        }

        public static void SetForceProSJianTemplate(string file)
        {
            forceProSJianTemplate = file;
        }

        /// <summary>
        /// Lets the user pick a record template in root and keeps it for that root's page. Returns the
        /// kept template, which stays the old one when the dialog is cancelled.
        /// </summary>
        public static string SelectJianTemplate(string root = null)
        {
            root = root ?? JianTemplateRoot;
            string file = AskOpenFile(BaseDir + root);
            if (root == UsbJianTemplateRoot)
            {
                if (file != null) SetUSBJianTemplate(file);
                return usbJianTemplate;
            }
            if (root == ForceProSJianTemplateRoot)
            {
                if (file != null) SetForceProSJianTemplate(file);
                return forceProSJianTemplate;
            }
            if (file != null) SetJianTemplate(file);
            return jianTemplate;
        }

        public static void SelectZhengTemplate()
        {
            string file = AskOpenFile(BaseDir + JianTemplateRoot);
            if (file != null) zhengTemplate = file;
        }

        public static bool Select3CHJianTemplate()
        {
            string file = AskOpenFile(BaseDir + CHJianTemplateRoot);
            if (file == null) return false;
            chJianTemplate = file;
            return true;
        }

        public static bool Select3CHZhengTemplate()
        {
            string file = AskOpenFile(BaseDir + CHJianTemplateRoot);
            if (file == null) return false;
            chZhengTemplate = file;
            return true;
        }

        /// <summary>The "{MJ}" value of the chosen 3CH record template, 0 when it has none.</summary>
        public static double Get3CHJianMJ()
        {
            List<string> vals = ReadParams(chJianTemplate, "MJ");
            return vals.Count > 0 ? StringHelper.toDouble(vals[0]) : 0;
        }

        /// <summary>The check points "{D1}" to "{D10}" of the chosen 3CH record template, in order.</summary>
        public static List<double> Get3CHJianJCDList()
        {
            List<double> list = new List<double>();
            for (int i = 1; i <= 10; i++)
            {
                List<string> vals = ReadParams(chJianTemplate, "D" + i);
                if (vals.Count > 0 && vals[0].Length > 0) list.Add(StringHelper.toDouble(vals[0]));
            }
            return list;
        }

        /// <summary>The verification standards ("{JDYJ}") of the chosen 3CH record template.</summary>
        public static List<string> Get3CHJianYJLList()
        {
            return ReadParams(chJianTemplate, "JDYJ");
        }

        private static List<string> ReadParams(string file, string key)
        {
            List<string> vals = new List<string>();
            IWorkbook wk = OpenWorkbook(file);
            if (wk == null || wk.NumberOfSheets < 2) return vals;
            string prefix = "{" + key + "}";
            foreach (ICell cell in Cells(wk.GetSheetAt(1)))
            {
                string text = cell.ToString();
                if (text.StartsWith(prefix)) vals.Add(text.Substring(prefix.Length));
            }
            return vals;
        }

        #endregion

        #region 导出

        public static void ExportBiaoData(SenorMDL mdl, List<BDData> datas, string exportPath, bool showMsg)
        {
            string dir = BaseDir + (exportPath ?? "");
            Directory.CreateDirectory(dir);
            string file = AskSaveFile(dir, mdl.XH + "_" + mdl.BH + ".xls");
            if (file != null) Done(ExportBiaoData(mdl, datas, file), showMsg);
        }

        /// <summary>Writes the calibration file to file from the calibration template; false when the template is missing.</summary>
        internal static bool ExportBiaoData(SenorMDL mdl, List<BDData> datas, string file)
        {
            IWorkbook wk = OpenWorkbook(BiaoTemplateFile);
            if (wk == null) return false;
            ISheet sheet = wk.GetSheetAt(0);
            foreach (ICell cell in Cells(sheet))
            {
                string label = cell.ToString();
                if (mdl.dic.TryGetValue(label, out string prop))
                {
                    SetText(sheet, cell.RowIndex, cell.ColumnIndex + 1, Prop(mdl, prop));
                }
                else if (mdl.dic_list.TryGetValue(label, out prop))
                {
                    for (int i = 0; i < datas.Count; i++)
                        SetText(sheet, cell.RowIndex + 1 + i, cell.ColumnIndex, Prop(datas[i], prop));
                }
            }
            Save(wk, file);
            return true;
        }

        public static void ExportJianData(ExportDataMDL mdl, List<JDData> datas, bool isZheng)
        {
            string file = AskSaveFile(BaseDir + JianTemplateRoot, mdl.CCBH + ".xls");
            if (file != null) Done(ExportJianData(mdl, datas, isZheng, file), true);
        }

        internal static bool ExportJianData(ExportDataMDL mdl, List<JDData> datas, bool isZheng, string file)
        {
            return FillTemplate(isZheng ? zhengTemplate : jianTemplate, file, name => RecordField(mdl, datas, name));
        }

        public static void Export3CHJianData(ExportDataMDL mdl, List<JDData> datas, bool isZheng)
        {
            string file = AskSaveFile(BaseDir + CHJianTemplateRoot, mdl.CCBH + ".xls");
            if (file != null) Done(Export3CHJianData(mdl, datas, isZheng, file), true);
        }

        internal static bool Export3CHJianData(ExportDataMDL mdl, List<JDData> datas, bool isZheng, string file)
        {
            return FillTemplate(isZheng ? chZhengTemplate : chJianTemplate, file, name => RecordField(mdl, datas, name));
        }

        /// <summary>
        /// Besides the header and row fields, "{GRID_r_i_j}" takes recordGridData[r, i, j] of a recorded
        /// run r, "{XHL_k}" xhldata[k], and the cell "{IMG}" anchors the chart image of the first run.
        /// forceProS takes the ForceProS page's template and folder instead of the USB page's.
        /// </summary>
        public static void ExportUsbJianData(ExportUsbDataMDL mdl, List<USBJDData> datas, double[,,] recordGridData,
            bool[] isDataRecord, double[] xhldata, bool forceProS = false)
        {
            string file = AskSaveFile(BaseDir + (forceProS ? ForceProSJianTemplateRoot : UsbJianTemplateRoot), mdl.CCBH + ".xls");
            if (file != null) Done(ExportUsbJianData(mdl, datas, recordGridData, isDataRecord, xhldata, file, forceProS), true);
        }

        internal static bool ExportUsbJianData(ExportUsbDataMDL mdl, List<USBJDData> datas, double[,,] recordGridData,
            bool[] isDataRecord, double[] xhldata, string file, bool forceProS = false)
        {
            string image = BaseDir + (forceProS ? ForceProSJianTemplateRoot : UsbJianTemplateRoot) + "xhl_test.png";
            return FillTemplate(forceProS ? forceProSJianTemplate : usbJianTemplate, file, name =>
            {
                string[] parts = name.Split('_');
                if (parts[0] == "GRID" && parts.Length == 4)
                {
                    int r = StringHelper.toInt(parts[1]), i = StringHelper.toInt(parts[2]), j = StringHelper.toInt(parts[3]);
                    if (r < recordGridData.GetLength(0) && r < isDataRecord.Length && i < recordGridData.GetLength(1) && j < recordGridData.GetLength(2))
                        return isDataRecord[r] ? recordGridData[r, i, j].ToString() : "";
                }
                if (parts[0] == "XHL" && parts.Length == 2 && StringHelper.toInt(parts[1]) < xhldata.Length)
                    return xhldata[StringHelper.toInt(parts[1])].ToString();
                return RecordField(mdl, datas, name);
            }, isDataRecord.Length > 0 && isDataRecord[0] && File.Exists(image) ? image : null);
        }

        /// <summary>
        /// Opens template, replaces the fields of its first sheet through lookup (null leaves a field
        /// as it is), puts image at the "{IMG}" cell and saves the result to file.
        /// </summary>
        private static bool FillTemplate(string template, string file, Func<string, string> lookup, string image = null)
        {
            IWorkbook wk = OpenWorkbook(template);
            if (wk == null) return false;
            ISheet sheet = wk.GetSheetAt(0);
            foreach (ICell cell in Cells(sheet))
            {
                string text = cell.ToString();
                if (text == "{IMG}")
                {
                    cell.SetCellValue("");
                    if (image != null)
                    {
                        int pic = wk.AddPicture(File.ReadAllBytes(image), PictureType.PNG);
                        IClientAnchor anchor = wk.GetCreationHelper().CreateClientAnchor();
                        anchor.Col1 = cell.ColumnIndex;
                        anchor.Row1 = cell.RowIndex;
                        anchor.Col2 = cell.ColumnIndex + 8;
                        anchor.Row2 = cell.RowIndex + 20;
                        sheet.CreateDrawingPatriarch().CreatePicture(anchor, pic);
                    }
                    continue;
                }
                string filled = Field.Replace(text, m => lookup(m.Groups[1].Value) ?? m.Value);
                if (filled != text) cell.SetCellValue(filled);
            }
            Save(wk, file);
            return true;
        }

        /// <summary>
        /// "NAME" is the header field NAME, "NAME_n" field NAME of row n (from 1; "" past the rows);
        /// null when neither has such a field.
        /// </summary>
        private static string RecordField<T>(object head, List<T> rows, string name)
        {
            int sep = name.LastIndexOf('_');
            if (sep > 0 && int.TryParse(name.Substring(sep + 1), out int n) && typeof(T).GetProperty(name.Substring(0, sep)) != null)
                return n >= 1 && n <= rows.Count ? Prop(rows[n - 1], name.Substring(0, sep)) ?? "" : "";
            return head.GetType().GetProperty(name) != null ? Prop(head, name) ?? "" : null;
        }

        private static string Prop(object o, string name)
        {
            return o.GetType().GetProperty(name)?.GetValue(o)?.ToString();
        }

        #endregion

        #region 标准器列表

        /// <summary>The entries of a list file, one a line; empty when the file is missing.</summary>
        public static List<string> GetBZList(string file)
        {
            List<string> list = new List<string>();
            if (!File.Exists(file)) return list;
            foreach (string line in File.ReadAllLines(file, Encoding.UTF8))
                if (line.Trim().Length > 0) list.Add(line.Trim());
            return list;
        }

        public static void SaveBZList(string file, List<string> list)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            File.WriteAllLines(file, list, Encoding.UTF8);
        }

        #endregion

        #region 文件

        private static IWorkbook OpenWorkbook(string file)
        {
            if (string.IsNullOrEmpty(file) || !File.Exists(file)) return null;
            using (FileStream fs = new FileStream(file, FileMode.Open, FileAccess.Read))
                return WorkbookFactory.Create(fs);
        }

        private static void Save(IWorkbook wk, string file)
        {
            using (FileStream fs = new FileStream(file, FileMode.Create, FileAccess.Write))
                wk.Write(fs);
        }

        private static IEnumerable<ICell> Cells(ISheet sheet)
        {
            List<ICell> cells = new List<ICell>();
            for (int r = sheet.FirstRowNum; r <= sheet.LastRowNum; r++)
            {
                IRow row = sheet.GetRow(r);
                if (row == null) continue;
                foreach (ICell c in row.Cells) cells.Add(c);
            }
            return cells;
        }

        private static void SetText(ISheet sheet, int r, int c, string text)
        {
            IRow row = sheet.GetRow(r) ?? sheet.CreateRow(r);
            (row.GetCell(c) ?? row.CreateCell(c)).SetCellValue(text ?? "");
        }

        private static void Done(bool ok, bool showMsg)
        {
            if (!ok) ShowMessage("模板文件不存在");
            else if (showMsg) ShowMessage("导出成功");
        }

        #endregion

        #region 对话框 (WPF)

        /// <summary>The file picked in dir, or null when cancelled.</summary>
        private static string AskOpenFile(string dir)
        {
            Microsoft.Win32.OpenFileDialog dialog = new Microsoft.Win32.OpenFileDialog();
            dialog.Title = "请选择模板";
            dialog.Filter = "Excel(*.xls)|*.xls";
            dialog.InitialDirectory = dir;
            return dialog.ShowDialog() == true ? dialog.FileName : null;
        }

        private static string AskSaveFile(string dir, string name)
        {
            Microsoft.Win32.SaveFileDialog dialog = new Microsoft.Win32.SaveFileDialog();
            dialog.Title = "请选择保存位置";
            dialog.Filter = "Excel(*.xls)|*.xls";
            dialog.InitialDirectory = dir;
            dialog.FileName = name;
            return dialog.ShowDialog() == true ? dialog.FileName : null;
        }

        private static void ShowMessage(string msg)
        {
            System.Windows.MessageBox.Show(msg);
        }

        #endregion
    }
}
