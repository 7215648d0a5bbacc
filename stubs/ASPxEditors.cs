// Stand-in for DevExpress's ASPxEditors (not served by any registry): a combo box and a date edit on plain ASP.NET controls.
using System;
using System.Web.UI.WebControls;

namespace DevExpress.Web.ASPxEditors
{
    /// <summary>
    /// ReadOnly is only stored in this stub, while DevExpress makes the editor read-only.
    /// </summary>
    public class ASPxComboBox : DropDownList
    {
        public string ValueField { get { return DataValueField; } set { DataValueField = value; } }
        public bool ReadOnly { get; set; }

        public override bool SupportsDisabledAttribute { get { return true; } }
    }

    public class ASPxDateEdit : TextBox
    {
        public DateTime Date { get { return Convert.ToDateTime(Text); } set { Text = value.ToString("yyyy-MM-dd"); } }
    }
}

namespace DevExpress.Utils
{
    public enum DefaultBoolean { True, False, Default }
}
