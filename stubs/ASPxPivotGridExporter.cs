// Stand-in for DevExpress's ASPxPivotGridExporter (not served by any registry): writes its grid's pivot table as XLS through NPOI.
using System;
using System.Collections.Generic;
using System.IO;
using System.Web;
using System.Web.UI;
using DevExpress.Utils;
using DevExpress.Web.ASPxPivotGrid;
using DevExpress.XtraPrinting;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;

namespace DevExpress.XtraPrinting
{
    public class PivotGridOptionsPrint
    {
        public bool PrintHeadersOnEveryPage { get; set; }
        public DefaultBoolean PrintFilterHeaders { get; set; }
        public DefaultBoolean PrintColumnHeaders { get; set; }
        public DefaultBoolean PrintRowHeaders { get; set; }
        public DefaultBoolean PrintDataHeaders { get; set; }
    }
}

namespace DevExpress.XtraExport
{
    public static class XlsExport
    {
        public static void Write(List<object[]> table, Stream stream)
        {
            HSSFWorkbook book = new HSSFWorkbook();
            ISheet sheet = book.CreateSheet("Sheet1");
            for (int i = 0; i < table.Count; i++)
            {
                IRow row = sheet.CreateRow(i);
                for (int j = 0; j < table[i].Length; j++)
                {
                    if (table[i][j] is decimal) row.CreateCell(j).SetCellValue((double)(decimal)table[i][j]);
                    else row.CreateCell(j).SetCellValue(Convert.ToString(table[i][j]));
                }
            }
            book.Write(stream);
        }
    }
}

namespace DevExpress.Web.ASPxPivotGrid.Export
{
    public class ASPxPivotGridExporter : Control
    {
        /// <summary>
        /// OptionsPrint is kept but never read in this stub, whereas DevExpress's exporter uses
        /// these print options to choose which headers go into the export.
        /// </summary>
        private PivotGridOptionsPrint optionsPrint = new PivotGridOptionsPrint();

        public string ASPxPivotGridID { get; set; }

        public PivotGridOptionsPrint OptionsPrint { get { return optionsPrint; } }

        public void ExportXlsToResponse(string fileName, bool saveAs)
        {
            ASPxPivotGrid grid = (ASPxPivotGrid)NamingContainer.FindControl(ASPxPivotGridID);
            grid.DataBind();
            HttpResponse response = Page.Response;
            response.Clear();
            response.ContentType = "application/vnd.ms-excel";
            response.AddHeader("Content-Disposition", (saveAs ? "attachment" : "inline") + "; filename*=UTF-8''" + Uri.EscapeDataString(fileName + ".xls"));
            DevExpress.XtraExport.XlsExport.Write(grid.Table, response.OutputStream);
            response.End();
        }
    }
}
