// Stand-in for DevExpress's ASPxPivotGrid (not served by any registry): a plain pivot table of sums whose
// field headers move a field to another area by a postback; the fields' areas are kept in the view state.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using DevExpress.XtraPivotGrid;

namespace DevExpress.XtraPivotGrid
{
    public enum PivotArea { RowArea, ColumnArea, FilterArea, DataArea }
}

namespace DevExpress.Web.ASPxPivotGrid
{
    public class PivotGridField
    {
        public string ID { get; set; }
        public string FieldName { get; set; }
        public PivotArea Area { get; set; }
        public int AreaIndex { get; set; }
    }

    [ParseChildren(true)]
    public class ASPxPivotGrid : DataBoundControl, IPostBackEventHandler
    {
        private List<PivotGridField> fields = new List<PivotGridField>();
        internal List<object[]> Table = new List<object[]>();

        [PersistenceMode(PersistenceMode.InnerProperty)]
        public List<PivotGridField> Fields { get { return fields; } }

        public event EventHandler AfterPerformCallback;

        internal List<PivotGridField> InArea(PivotArea area)
        {
            return fields.Where(f => f.Area == area).OrderBy(f => f.AreaIndex).ToList();
        }

        protected override void PerformDataBinding(IEnumerable data)
        {
            Table = DevExpress.PivotGrid.PivotTable.Build(this, data);
        }

        //"欄位ID:區域": 將欄位移至該區域的最後
        public void RaisePostBackEvent(string eventArgument)
        {
            string[] arg = eventArgument.Split(':');
            PivotGridField field = fields.First(f => f.ID == arg[0]);
            field.Area = (PivotArea)Enum.Parse(typeof(PivotArea), arg[1]);
            field.AreaIndex = InArea(field.Area).Where(f => f != field).Select(f => f.AreaIndex + 1).DefaultIfEmpty(0).Max();
            if (AfterPerformCallback != null) AfterPerformCallback(this, EventArgs.Empty);
        }

        protected override object SaveViewState()
        {
            ViewState["Fields"] = fields.SelectMany(f => new[] { (int)f.Area, f.AreaIndex }).ToArray();
            return base.SaveViewState();
        }

        protected override void LoadViewState(object savedState)
        {
            base.LoadViewState(savedState);
            int[] saved = (int[])ViewState["Fields"];
            for (int i = 0; i < fields.Count; i++)
            {
                fields[i].Area = (PivotArea)saved[2 * i];
                fields[i].AreaIndex = saved[2 * i + 1];
            }
        }

        protected override void OnPreRender(EventArgs e)
        {
            RequiresDataBinding = true;
            base.OnPreRender(e);
        }

        protected override void Render(HtmlTextWriter writer)
        {
            PivotArea[] areas = (PivotArea[])Enum.GetValues(typeof(PivotArea));
            foreach (PivotArea area in areas)
            {
                writer.Write("<div>" + area + ":");
                foreach (PivotGridField f in InArea(area))
                {
                    writer.Write(" <b>" + f.FieldName + "</b>");
                    foreach (PivotArea to in areas.Where(a => a != area))
                        writer.Write(" <a href=\"" + Page.ClientScript.GetPostBackClientHyperlink(this, f.ID + ":" + to) + "\">&rarr;" + to + "</a>");
                }
                writer.Write("</div>");
            }
            writer.Write("<table border=\"1\">");
            foreach (object[] row in Table)
                writer.Write("<tr><td>" + string.Join("</td><td>", row.Select(HttpUtility.HtmlEncode)) + "</td></tr>");
            writer.Write("</table>");
        }
    }
}

namespace DevExpress.PivotGrid
{
    using DevExpress.Web.ASPxPivotGrid;

    //資料區欄位依列欄位與欄欄位的值加總 (文字欄位則計數)
    public static class PivotTable
    {
        public static List<object[]> Build(ASPxPivotGrid grid, IEnumerable data)
        {
            // Row and column keys sort as joined strings here, so numbers and dates order as text.
            // DevExpress sorts each field by its values.
            List<PivotGridField> rows = grid.InArea(PivotArea.RowArea), cols = grid.InArea(PivotArea.ColumnArea), values = grid.InArea(PivotArea.DataArea);
            Func<object, List<PivotGridField>, string> key = (item, fs) => string.Join(" | ", fs.Select(f => DataBinder.Eval(item, f.FieldName)));
            var sums = new Dictionary<string, decimal>();
            SortedSet<string> rowKeys = new SortedSet<string>(), colKeys = new SortedSet<string>();
            foreach (object item in data)
            {
                string r = key(item, rows), c = key(item, cols);
                rowKeys.Add(r);
                colKeys.Add(c);
                foreach (PivotGridField v in values)
                {
                    decimal sum;
                    string cell = r + "\t" + c + " " + v.FieldName;
                    object value = DataBinder.Eval(item, v.FieldName);
                    sums.TryGetValue(cell, out sum);
                    sums[cell] = sum + (value is string ? 1 : Convert.ToDecimal(value));
                }
            }
            List<string> heads = colKeys.SelectMany(c => values.Select(v => c + " " + v.FieldName)).ToList();
            List<object[]> table = new List<object[]> { new object[] { string.Join(" | ", rows.Select(f => f.FieldName)) }.Concat(heads.Select(h => h.Trim())).ToArray() };
            foreach (string r in rowKeys)
                table.Add(new object[] { r }.Concat(heads.Select(h => sums.ContainsKey(r + "\t" + h) ? (object)sums[r + "\t" + h] : null)).ToArray());
            return table;
        }
    }
}
