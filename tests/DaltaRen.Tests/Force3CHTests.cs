using System;
using System.Collections.Generic;
using System.IO;
using DaltaRen;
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
        /// them).
        /// </summary>
        [Fact]
        public void CheckPointsAreaAndStandardsComeFromThe3CHTemplate()
        {
            string template = Path.Combine(Environment.CurrentDirectory, "Template", "3CH", "JianTemplate.xls");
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
            }
            finally
            {
                File.WriteAllBytes(template, shipped);
            }
        }
    }
}
