/*
 * Writes xls files through ExportXlsHelper into a fresh temporary folder and reads them back with
 * NPOI HSSF. It then checks that the cells hold what the pages read back. Some tests point
 * ExportXlsHelper's static template fields at a missing file, so Dispose puts the defaults back
 * after every test. xUnit builds one instance per test, so each test gets its own folder and its
 * own clean-up.
 */
using System;
using System.Collections.Generic;
using System.IO;
using DaltaRen;
using DaltaRen.Model;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using Xunit;

namespace DaltaRen.Tests
{
    // ExportXlsHelper keeps the chosen templates in static fields, so its tests stay in one class.
    public class ExcelTests : IDisposable
    {
        /// <summary>
        /// The GUID makes the folder name new for every instance, so tests never share output
        /// files.
        /// </summary>
        private readonly string dir = Path.Combine(Path.GetTempPath(), "xls" + Guid.NewGuid().ToString("N"));

        public ExcelTests() { Directory.CreateDirectory(dir); }

        public void Dispose()
        {
            // Without this reset, a missing template set by one test would make later tests in the
            // class fail, whatever order they run in.
            ExportXlsHelper.SetJianTemplate(ExportXlsHelper.JianTemplateFile);
            ExportXlsHelper.SetUSBJianTemplate(ExportXlsHelper.UsbJianTemplateFile);
            // A recursive delete, because the list test creates a subfolder.
            Directory.Delete(dir, true);
        }

        private static ISheet Sheet(string file, int index)
        {
            // HSSFWorkbook reads the whole file into memory, so the sheet stays usable after the
            // stream is closed.
            using (var fs = File.OpenRead(file)) return new HSSFWorkbook(fs).GetSheetAt(index);
        }

        /// <summary>
        /// Throws if the row or cell is absent, which fails the test at that point. An empty but
        /// present cell gives "".
        /// </summary>
        private static string Cell(ISheet s, int r, int c) => s.GetRow(r).GetCell(c).ToString();

        // The value right of a label cell, as a record template lays its header out.
        private static string After(ISheet s, string label)
        {
            // Rows never written come back null and are skipped through the empty list. The first
            // matching label in row order wins, and null is returned when none matches.
            for (int r = 0; r <= s.LastRowNum; r++)
                foreach (ICell c in s.GetRow(r)?.Cells ?? new List<ICell>())
                    if (c.ToString() == label) return Cell(s, r, c.ColumnIndex + 1);
            return null;
        }

        [Fact]
        public void CalibrationFileHoldsTheCellsThePagesReadBack()
        {
            var mdl = new SenorMDL { XH = "F100", BH = "S-7", LC = "100", DW = "kN", XSW = "3", ZLXS = "9.79", BCBDRQ = "2024年01月02日" };
            mdl.initDic();
            var rows = new List<BDData>();
            // Eleven rows are passed but only the first ten are checked, at sheet rows 6 to 15.
            for (int i = 0; i < 11; i++)
                rows.Add(new BDData { BDD = (i * 10).ToString(), YQSZ1 = "a" + i, YQSZ2 = "b" + i, YQSZ3 = "c" + i, JPZ = "avg" + i });
            string file = Path.Combine(dir, "biao.xls");

            Assert.True(ExportXlsHelper.ExportBiaoData(mdl, rows, file));

            ISheet s = Sheet(file, 0);
            // Header values sit at fixed cells: XH at row 1 column 1, BH at row 1 column 4, LC at
            // row 2, DW and XSW on row 3, and ZLXS at row 18.
            Assert.Equal("F100", Cell(s, 1, 1));
            Assert.Equal("S-7", Cell(s, 1, 4));
            Assert.Equal("100", Cell(s, 2, 1));
            Assert.Equal("kN", Cell(s, 3, 1));
            Assert.Equal("3", Cell(s, 3, 4));
            Assert.Equal("9.79", Cell(s, 18, 1));
            for (int i = 0; i < 10; i++)
            {
                // Row 6+i holds BDD in column 0, YQSZ2 in column 2 and JPZ in column 4.
                Assert.Equal((i * 10).ToString(), Cell(s, 6 + i, 0));
                Assert.Equal("b" + i, Cell(s, 6 + i, 2));
                Assert.Equal("avg" + i, Cell(s, 6 + i, 4));
            }
        }

        [Fact]
        public void RecordAndCertificateAreFilledFromTheirTemplates()
        {
            var mdl = new ExportDataMDL { CCBH = "C-1", YQMC = "测力仪", DW = "kN", MainSenorMJ = "5" };
            var rows = new List<JDData> { new JDData { JDD = "20", YQSZ1 = "20.1", CFXWC = "0.2" }, new JDData { JDD = "40" } };
            string record = Path.Combine(dir, "jian.xls");
            string cert = Path.Combine(dir, "zheng.xls");

            // The same data goes through the record template (false) and the certificate template
            // (true).
            Assert.True(ExportXlsHelper.ExportJianData(mdl, rows, false, record));
            Assert.True(ExportXlsHelper.ExportJianData(mdl, rows, true, cert));

            ISheet s = Sheet(record, 0);
            Assert.Equal("C-1", After(s, "出厂编号"));
            Assert.Equal("测力仪", After(s, "仪器名称"));
            // The check-point header takes the unit from DW, giving 检定点(kN).
            Assert.Equal("检定点(kN)", Cell(s, 13, 0));
            Assert.Equal("20.1", After(s, "20"));
            // The point 40 has no reading, so the cell beside it exists but is empty.
            Assert.Equal("", After(s, "40"));
            // No brace is left anywhere on the first sheet, so every placeholder was replaced,
            // including those without data.
            for (int r = 0; r <= s.LastRowNum; r++)
                foreach (ICell c in s.GetRow(r)?.Cells ?? new List<ICell>())
                    Assert.DoesNotContain("{", c.ToString());
            // The imported "{KEY}value" cells of the second sheet stay as they were.
            Assert.Equal("{LX}W", Cell(Sheet(record, 1), 20, 0));
            // The certificate opens with its own title, which shows that the true flag chose the
            // other template.
            Assert.Equal("检定证书", Cell(Sheet(cert, 0), 0, 0));
        }

        [Fact]
        public void UsbRecordTakesOnlyRecordedRuns()
        {
            var grid = new double[2, 11, 3];
            grid[0, 0, 0] = 12.5;
            // Run 1 holds 99 but is flagged as unrecorded below, and the test expects row 23
            // column 5 to stay empty.
            grid[1, 0, 0] = 99;
            var rows = new List<USBJDData> { new USBJDData { JDD = "10", YQSZ11 = "10.2", PLZ2 = "0.1" } };
            string file = Path.Combine(dir, "usb.xls");

            Assert.True(ExportXlsHelper.ExportUsbJianData(new ExportUsbDataMDL { CCBH = "U-1" }, rows, grid,
                new[] { true, false }, new double[] { 1, 2, 3, 4, -1, 6, 7, 8 }, file));

            ISheet s = Sheet(file, 0);
            Assert.Equal("U-1", After(s, "出厂编号"));
            Assert.Equal("10.2", After(s, "10"));
            // The total is grid[0,0,0], 12.5. It is compared through ToString so the current
            // culture's decimal mark matches.
            Assert.Equal(12.5.ToString(), After(s, "总值"));
            Assert.Equal("", Cell(s, 23, 5));
            // The fifth of the eight values, -1, appears beside 峰值误差.
            Assert.Equal("-1", After(s, "峰值误差"));
        }

        [Fact]
        public void ForceProSRecordTakesItsOwnTemplateAndChartAfterTheUsbPageSetsItsTemplate()
        {
            // The USB template is pointed at a missing file, so this passes only if the ForceProS
            // export (final true) uses its own template.
            ExportXlsHelper.SetUSBJianTemplate(Path.Combine(dir, "none.xls"));
            // The chart is looked up under the working directory plus ForceProSJianTemplateRoot,
            // and the test writes a small PNG under this name there.
            string image = Environment.CurrentDirectory + ExportXlsHelper.ForceProSJianTemplateRoot + "xhl_test.png";
            File.WriteAllBytes(image, Convert.FromBase64String(
                "iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mNkYPhfDwAChwGA60e6kgAAAABJRU5ErkJggg=="));
            string file = Path.Combine(dir, "pros.xls");
            // The image is removed even if the export throws, leaving the template folder as it
            // was.
            try
            {
                Assert.True(ExportXlsHelper.ExportUsbJianData(new ExportUsbDataMDL { CCBH = "P-1" }, new List<USBJDData>(),
                    new double[2, 11, 3], new[] { true, false }, new double[8], file, true));
            }
            finally { File.Delete(image); }

            Assert.Equal("P-1", After(Sheet(file, 0), "出厂编号"));
            // Exactly one picture in the workbook, so the chart was embedded.
            using (var fs = File.OpenRead(file)) Assert.Single(new HSSFWorkbook(fs).GetAllPictures());
        }

        [Fact]
        public void MissingTemplateWritesNothing()
        {
            // With the record template missing, the export returns false and creates no output
            // file.
            ExportXlsHelper.SetJianTemplate(Path.Combine(dir, "none.xls"));
            string file = Path.Combine(dir, "out.xls");
            Assert.False(ExportXlsHelper.ExportJianData(new ExportDataMDL(), new List<JDData>(), false, file));
            Assert.False(File.Exists(file));
        }

        [Fact]
        public void StandardListRoundTripsAndAMissingListIsEmpty()
        {
            // The subfolder does not exist yet: reading gives an empty list, and saving has to
            // create it.
            string file = Path.Combine(dir, "sub", "BZList.txt");
            Assert.Empty(ExportXlsHelper.GetBZList(file));

            ExportXlsHelper.SaveBZList(file, new List<string> { "JJG-1", "规程 2" });
            // Entries come back whole and in order, including the one with a space.
            Assert.Equal(new[] { "JJG-1", "规程 2" }, ExportXlsHelper.GetBZList(file));
        }
    }
}
