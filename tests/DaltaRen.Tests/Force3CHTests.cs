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
    public class Force3CHTests
    {
        /// <summary>
        /// The Force3CH page's verification table: its check points and area come from the second
        /// sheet of the 3CH record template (bJianSelectExportxls_Event, the automatic run walks
        /// them), and the record is written from the same template (bJianRecordExportxls_Event).
        /// </summary>
        [Fact]
        public void CheckPointsAreaAndRecordGoThroughThe3CHTemplate()
        {
            string template = Path.Combine(Environment.CurrentDirectory, "Template", "3CH", "JianTemplate.xls");
            string record = Path.Combine(Path.GetTempPath(), "3ch" + Guid.NewGuid().ToString("N") + ".xls");
            byte[] shipped = File.ReadAllBytes(template);
            try
            {
                // The shipped template leaves the values empty: no points, no area; it lists the
                // standards of the page's 检定依据 box.
                Assert.Empty(ExportXlsHelper.Get3CHJianJCDList());
                Assert.Equal(0, ExportXlsHelper.Get3CHJianMJ());
                Assert.Equal(new List<string> { "JJG 455-2000 工作测力仪", "JJG 144-2007 标准测力仪" }, ExportXlsHelper.Get3CHJianYJLList());

                // The user fills them in: an empty point is skipped, the order is kept.
                HSSFWorkbook wk;
                using (var fs = File.OpenRead(template)) wk = new HSSFWorkbook(fs);
                ISheet p = wk.GetSheetAt(1);
                p.GetRow(0).GetCell(0).SetCellValue("{MJ}5");
                p.GetRow(1).GetCell(0).SetCellValue("{D1}20");
                p.GetRow(3).GetCell(0).SetCellValue("{D3}40.5");
                using (var fs = File.Create(template)) wk.Write(fs);

                Assert.Equal(5, ExportXlsHelper.Get3CHJianMJ());
                Assert.Equal(new List<double> { 20, 40.5 }, ExportXlsHelper.Get3CHJianJCDList());

                var rows = new List<JDData> { new JDData { JDD = "20", LLZH = "10", YQSZ1 = "9.9", JPZ = "9.95", XDWC = "0.5", CFXWC = "1%" } };
                Assert.True(ExportXlsHelper.Export3CHJianData(new ExportDataMDL { CCBH = "3-1", MainSenorMJ = "5" }, rows, false, record));
                ISheet s;
                using (var fs = File.OpenRead(record)) s = new HSSFWorkbook(fs).GetSheetAt(0);
                Assert.Equal("3-1", s.GetRow(3).GetCell(1).ToString());
                Assert.Equal("5", s.GetRow(11).GetCell(3).ToString());
                Assert.Equal(new[] { "20", "10", "9.9", "", "", "9.95", "0.5", "1%" },
                    Array.ConvertAll(new[] { 0, 1, 2, 3, 4, 5, 6, 7 }, c => s.GetRow(14).GetCell(c).ToString()));
                Assert.Equal("", s.GetRow(15).GetCell(0).ToString());
            }
            finally
            {
                File.WriteAllBytes(template, shipped);
                File.Delete(record);
            }
        }
    }
}
