/*
 * Runs a pivot-grid report over sales data for a chosen date range and store. On the first load it
 * checks menu permission and either limits the store list to the user's own store or locks the
 * store combo. It then restores the user's saved pivot field layout through rwOLAPLOG with type
 * "r" and runs SqlDataSource2 for today's date. After each grid callback the layout is written
 * back as two JSON objects with type "w", and the reset button deletes it with type "d". The query
 * button validates the date range and reruns the select, and export streams the grid as XLS.
 */
using System;
using System.Data;
using System.IO;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Linq;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;

using dblib;
using mainlib;

using DevExpress.PivotGrid;
using DevExpress.Web.ASPxEditors;
using DevExpress.Web.ASPxPivotGrid;
using DevExpress.XtraPivotGrid;
using DevExpress.Web.ASPxPivotGrid.Export;
using DevExpress.XtraExport;
using DevExpress.Utils;
using DevExpress.XtraPrinting;


public partial class OLAP_RPT2 : System.Web.UI.Page
{
    /// <summary>
    /// Starts the typed search at the page root, so controls inside containers and templates are
    /// found too.
    /// </summary>
    public T FindControl<T>(string id) where T : Control
    {
        return FindControl<T>(Page, id);
    }
    /// <summary>
    /// Depth-first search that is case-insensitive on ID and returns null when nothing matches. A
    /// control of type T with a different ID is skipped along with its children, because only
    /// controls that are not T are recursed into.
    /// </summary>
    public static T FindControl<T>(Control startingControl, string id) where T : Control
    {
        T ctrl = null;
        int childControlCnt = startingControl.Controls.Count;
        if (childControlCnt > 0)
        {
            for (int i = 0; i < childControlCnt; i++)
            {
                Control activeControl = startingControl.Controls[i];

                // remove the if block if id need not be compared
                if (activeControl is T)
                {
                    ctrl = startingControl.Controls[i] as T;
                    if (string.Compare(id, ctrl.ID, true) == 0)
                        break;
                    else
                        ctrl = null;
                }
                else
                {
                    ctrl = FindControl<T>(activeControl, id);
                    if (ctrl != null)
                        break;
                }
            }

        }
        return ctrl;
    }

    //客戶端訊息框
    public void showAlert(string mesg)
    {
        //使AJAX的UpdatePanel能顯示訊息框
        ScriptManager.RegisterStartupScript(this, this.GetType(), "ALERT", "alert('" + mesg + "');", true);
    }

    /// <summary>
    /// Serializes each field's Area enum name keyed by field ID, e.g.
    /// {"fA":"RowArea","fB":"DataArea"}. The loop stops one short so the last entry can close the
    /// object without a trailing comma. With zero fields, indexing Fields[-1] throws.
    /// </summary>
    public string getPivotGridFieldsArea(ASPxPivotGrid gv)
    {
        string sJSON = "{";
        for (int i = 0; i < gv.Fields.Count - 1; i++)
        {
            DevExpress.Web.ASPxPivotGrid.PivotGridField myFields = gv.Fields[i];
            sJSON += "\"" + myFields.ID + "\":\"" + myFields.Area + "\",";
        }
        DevExpress.Web.ASPxPivotGrid.PivotGridField lastFields = gv.Fields[gv.Fields.Count - 1];
        sJSON += "\"" + lastFields.ID + "\":\"" + lastFields.Area + "\"}";

        return sJSON;
    }

    /// <summary>
    /// Same shape as the Area JSON, but each value is the field's AreaIndex as a quoted string,
    /// e.g. {"fA":"0","fB":"1"}.
    /// </summary>
    public string getPivotGridFieldsAreaIndex(ASPxPivotGrid gv)
    {
        string sJSON = "{";
        for (int i = 0; i < gv.Fields.Count - 1; i++)
        {
            DevExpress.Web.ASPxPivotGrid.PivotGridField myFields = gv.Fields[i];
            sJSON += "\"" + myFields.ID + "\":\"" + myFields.AreaIndex.ToString() + "\",";
        }
        DevExpress.Web.ASPxPivotGrid.PivotGridField lastFields = gv.Fields[gv.Fields.Count - 1];
        sJSON += "\"" + lastFields.ID + "\":\"" + lastFields.AreaIndex.ToString() + "\"}";

        return sJSON;
    }

    /// <summary>
    /// Expects the area JSON and the index JSON joined by "***". Returns an empty string on success
    /// or the exception text on failure. A missing separator throws at split_data[1], which is
    /// outside the try.
    /// </summary>
    public string setPivotGridFieldsArea(ref ASPxPivotGrid gv, string jsonArea)
    {
        string sJsonError = "";

        string[] split_data = jsonArea.Split(new string[] { "***" }, StringSplitOptions.None);
        string jsonA = split_data[0];
        string jsonB = split_data[1];
        try
        {
            var o1 = Newtonsoft.Json.Linq.JObject.Parse(jsonA);
            string[] propertyName1 = o1.Properties().Select(item => item.Name).ToArray();  //取出Json Properties Name
            string[] propertyArea1 = o1.Properties().Select(item => item.Value.ToString()).ToArray();  //取出Json Properties Value

            if (propertyArea1 != null)
            {
                for (int i = 0; i < o1.Count; i++)
                {
                    string fieldID = propertyName1[i];
                    // Any double quotes are stripped so the value compares directly against the
                    // area names below.
                    string fieldPosition = propertyArea1[i].Replace("\"", "");

                    for (int j = 0; j < gv.Fields.Count; j++)
                    {
                        DevExpress.Web.ASPxPivotGrid.PivotGridField myFields = gv.Fields[j];

                        if (myFields.ID == fieldID)
                        {
                            // An unrecognised area name leaves the field where it was. Field IDs
                            // absent from the JSON are also left untouched.
                            if (fieldPosition == "ColumnArea")
                            {
                                myFields.Area = DevExpress.XtraPivotGrid.PivotArea.ColumnArea;
                            }
                            else if (fieldPosition == "RowArea")
                            {
                                myFields.Area = DevExpress.XtraPivotGrid.PivotArea.RowArea;
                            }
                            else if (fieldPosition == "FilterArea")
                            {
                                myFields.Area = DevExpress.XtraPivotGrid.PivotArea.FilterArea;
                            }
                            else if (fieldPosition == "DataArea")
                            {
                                myFields.Area = DevExpress.XtraPivotGrid.PivotArea.DataArea;
                            }
                         
                        }
                    }
                }
            }

            // Indexes are applied in a second pass, after every field's area is set, so each index
            // is taken as a position within the field's final area.
            var o2 = Newtonsoft.Json.Linq.JObject.Parse(jsonB);
            string[] propertyName2 = o2.Properties().Select(item => item.Name).ToArray();  //取出Json Properties Name
            string[] propertyArea2 = o2.Properties().Select(item => item.Value.ToString()).ToArray();  //取出Json Properties Value

            if (propertyArea2 != null)
            {
                for (int i = 0; i < o2.Count; i++)
                {
                    string fieldID = propertyName2[i];
                    string fieldPosition = propertyArea2[i].Replace("\"", "");

                    for (int j = 0; j < gv.Fields.Count; j++)
                    {
                        DevExpress.Web.ASPxPivotGrid.PivotGridField myFields = gv.Fields[j];

                        if (myFields.ID == fieldID)
                        {
                            // A non-numeric index throws here and lands in the catch. Fields
                            // updated before that point keep their new values.
                            myFields.AreaIndex = int.Parse(fieldPosition);
                        }

                    }
                }
            }


        }
        catch (Exception ex)
        {
            sJsonError = ex.ToString();
        }

        return sJsonError;
    }

    /// <summary>
    /// Reuses the existing NO_STORE parameter when present. This way repeated calls across
    /// postbacks update its value instead of adding a duplicate, and the Where expression always
    /// refers to it.
    /// </summary>
    private void setStoreFilter(string noStore)
    {
        Parameter storeParam = edsPOS_storedat.WhereParameters["NO_STORE"];
        if (storeParam == null)
        {
            edsPOS_storedat.WhereParameters.Add("NO_STORE", TypeCode.String, noStore);
        }
        else
        {
            storeParam.DefaultValue = noStore;
        }
        edsPOS_storedat.Where = "it.NO_STORE = @NO_STORE";
    }


    protected void Page_Load(object sender, EventArgs e)
    {
        mainfunc mf = new mainfunc();
        // A user with no store code gets an empty string here. That decides both the store filter
        // and the "9999" query value below.
        string strNO_STORE = mf.GetUserNO_STORE(Session["LoginUserId"].ToString());

        if (!Page.IsPostBack)
        {
            // A zero result from CheckUserMenu means the user has no access to this menu entry, so
            // they are sent back to the main page.
            if (mf.CheckUserMenu(Session["LoginUserId"].ToString(), Request.QueryString["Sel"]) == 0)
            {
                Response.Redirect("MainPage.aspx?Sel=OLAP_RPT2");
            }
            else
            {
                bool bReadOnly = false;
                // Users tied to a store see only that store. Other users get the combo disabled,
                // with a tooltip telling them to pick the store inside the OLAP grid.
                if (strNO_STORE.Length > 0)
                {
                    setStoreFilter(strNO_STORE);
                }
                else
                {
                    strNO_STORE = mf.GetUserNO_STORE_HQ(Session["LoginUserId"].ToString());
                    bReadOnly = true;
                }

                ASPxComboBox combo = FindControl<ASPxComboBox>("cbNO_STORE");
                if (combo != null)
                {
                    combo.SelectedIndex = 0;
                    if (bReadOnly == true)
                    {
                        combo.ReadOnly = true;
                        combo.ToolTip = "請從OLAP報表中店別來選取門市";
                        combo.Enabled = false;
                    }
                }
                combo.DataBind();

                deBEGDT.Date = DateTime.Now;
                deENDDT.Date = DateTime.Now;


                ASPxPivotGrid gv1 = FindControl<ASPxPivotGrid>("ASPxPivotGrid1");
                if (gv1 != null)
                {
                    WcfOLAPLOG wcfOLAPLOG = new WcfOLAPLOG();
                    wcfOLAPLOG.Type = "r";
                    wcfOLAPLOG.LoginUserId = Session["LoginUserId"].ToString();
                    wcfOLAPLOG.Sel = Path.GetFileNameWithoutExtension(Request.QueryString["Sel"]);
                    wcfOLAPLOG.Area = "";
                    wcfOLAPLOG.AreaIndex = "";

                    string sJSON = mf.rwOLAPLOG(wcfOLAPLOG);

                    // An empty result means no saved layout, so the grid keeps the layout from its
                    // markup. Any error string returned is ignored.
                    if (sJSON.Trim().Length > 0) setPivotGridFieldsArea(ref gv1, sJSON);

                }

                // The browser confirm returns false on cancel, which stops the postback, so the
                // reset handler runs only after the user agrees.
                reloadOLAP.Attributes.Add("onclick", "javascript:return confirm('確定要重設OLAP狀態嗎？');");

                SqlDataSource2.SelectParameters.Clear();
                SqlDataSource2.SelectParameters.Add("BEG_DT", deBEGDT.Text);
                SqlDataSource2.SelectParameters.Add("END_DT", deENDDT.Text);
                // The combo text is split on ';' and its first part is the store code, e.g. "A01;
                // Main" gives "A01".
                string[] arr = combo.Text.Split(';');
                strNO_STORE = arr[0].Trim();


                // Users without a store code query with "9999" rather than a specific store.
                if (mf.GetUserNO_STORE(Session["LoginUserId"].ToString()).Length == 0)
                {
                    SqlDataSource2.SelectParameters.Add("STORE_NO", "9999");
                }
                else
                {
                    SqlDataSource2.SelectParameters.Add("STORE_NO", strNO_STORE);
                }

                SqlDataSource2.Select(DataSourceSelectArguments.Empty);
            }
        }
        else
        {
            // Page_Load runs before click handlers, so the store filter is reapplied on every
            // postback before any event uses the data source.
            if (strNO_STORE.Length > 0)
            {
                setStoreFilter(strNO_STORE);
            }
            else
            {
                strNO_STORE = mf.GetUserNO_STORE_HQ(Session["LoginUserId"].ToString());
            }
        }
    }

    protected void btnQUERY_Click(object sender, EventArgs e)
    {
        mainfunc mf = new mainfunc();

        // Convert.ToDateTime throws if either editor text cannot be parsed.
        DateTime dtBeg = Convert.ToDateTime(deBEGDT.Text);
        DateTime dtEnd = Convert.ToDateTime(deENDDT.Text);
        TimeSpan tsTotal = dtEnd - dtBeg;

        // TimeSpan.Days counts whole days, so a later begin date gives a negative value. On
        // rejection the end date is reset to the begin date before the alert.
        if (tsTotal.Days < 0)
        {
            deENDDT.Date = deBEGDT.Date;
            showAlert("查詢區間 日期迄天 不可小於 日期起天");
            return;
        }

        // Example: 1 Jan to 31 Dec of a non-leap year is 364 days and passes, while 1 Jan to 2 Jan
        // of the next year is 366 days and is rejected.
        if (tsTotal.Days > 365)
        {
            deENDDT.Date = deBEGDT.Date;
            showAlert("查詢區間 不可超過365天");
            return;
        }


        // Clearing first keeps repeated queries from adding second parameters with the same names.
        SqlDataSource2.SelectParameters.Clear();
        SqlDataSource2.SelectParameters.Add("BEG_DT", deBEGDT.Text);
        SqlDataSource2.SelectParameters.Add("END_DT", deENDDT.Text);

        string[] arr = cbNO_STORE.Text.Split(';');
        string strNO_STORE = arr[0].Trim();

        if (mf.GetUserNO_STORE(Session["LoginUserId"].ToString()).Length == 0)
        {
            SqlDataSource2.SelectParameters.Add("STORE_NO", "9999");
        }
        else
        {
            SqlDataSource2.SelectParameters.Add("STORE_NO", strNO_STORE);
        }
        SqlDataSource2.Select(DataSourceSelectArguments.Empty);

        // Reapplies the same store filter that Page_Load set, using a fresh lookup of the user's
        // store code.
        string strNO_STORE2 = mf.GetUserNO_STORE(Session["LoginUserId"].ToString());
        if (strNO_STORE2.Length > 0)
        {
            setStoreFilter(strNO_STORE2);
        }
        else
        {
            strNO_STORE2 = mf.GetUserNO_STORE_HQ(Session["LoginUserId"].ToString());
        }
    }

    /// <summary>
    /// The exporter's print options are set so filter, column, row and data headers appear in the
    /// workbook, repeated on every page.
    /// </summary>
    protected void Export(bool saveAs)
    {
        
        mainfunc mf = new mainfunc();

        ASPxPivotGridExporter1.OptionsPrint.PrintHeadersOnEveryPage = true;
        ASPxPivotGridExporter1.OptionsPrint.PrintFilterHeaders = DefaultBoolean.True;
        ASPxPivotGridExporter1.OptionsPrint.PrintColumnHeaders = DefaultBoolean.True;
        ASPxPivotGridExporter1.OptionsPrint.PrintRowHeaders = DefaultBoolean.True;
        ASPxPivotGridExporter1.OptionsPrint.PrintDataHeaders = DefaultBoolean.True;

        string fileName = string.Empty;
        // The file name comes from the PROC_TEXT for this page's Sel value and stays empty when
        // that text is empty.
        cSYS_PROCDAT procdat = mf.GetProcText(mf.ISDBNULLT(Request.QueryString["Sel"]));
        if (procdat.PROC_TEXT.Length > 0)
        {
            fileName = procdat.PROC_TEXT;
        }

        ASPxPivotGridExporter1.ExportXlsToResponse(fileName, saveAs);
    }
    protected void btnEXPORT_Click(object sender, EventArgs e)
    {
        // Passes false for saveAs to ExportXlsToResponse.
        Export(false);
    }

    /// <summary>
    /// Runs after every grid callback, such as dragging a field, and saves the current Area and
    /// AreaIndex JSON for this user and page. The read path in Page_Load expects the stored layout
    /// back as these two objects joined by "***".
    /// </summary>
    protected void ASPxPivotGrid1_AfterPerformCallback(object sender, EventArgs e)
    {
        mainfunc mf = new mainfunc();

        ASPxPivotGrid gv1 = FindControl<ASPxPivotGrid>("ASPxPivotGrid1");
        if (gv1 != null)
        {
            WcfOLAPLOG wcfOLAPLOG = new WcfOLAPLOG();
            wcfOLAPLOG.Type = "w";
            wcfOLAPLOG.LoginUserId = Session["LoginUserId"].ToString();
            wcfOLAPLOG.Sel = Path.GetFileNameWithoutExtension(Request.QueryString["Sel"]);
            wcfOLAPLOG.Area = getPivotGridFieldsArea(gv1);
            wcfOLAPLOG.AreaIndex = getPivotGridFieldsAreaIndex(gv1);

            mf.rwOLAPLOG(wcfOLAPLOG);
        }
    }
    /// <summary>
    /// Deletes the saved layout for this user and page, then redirects. The next load of the report
    /// then finds no layout and falls back to the markup defaults.
    /// </summary>
    protected void reloadOLAP_Click(object sender, EventArgs e)
    {
        mainfunc mf = new mainfunc();

        WcfOLAPLOG wcfOLAPLOG = new WcfOLAPLOG();
        wcfOLAPLOG.Type = "d";
        wcfOLAPLOG.LoginUserId = Session["LoginUserId"].ToString();
        wcfOLAPLOG.Sel = Path.GetFileNameWithoutExtension(Request.QueryString["Sel"]);
        wcfOLAPLOG.Area = "";
        wcfOLAPLOG.AreaIndex = "";

        mf.rwOLAPLOG(wcfOLAPLOG);

        Response.Redirect("MainPage.aspx?Sel=OLAP");
    }

    private int COSNT_SUCCEED;
    private int COSNT_FAILURE = 1;

}
