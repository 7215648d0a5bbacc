<%@ Page Language="C#" AutoEventWireup="true" CodeFile="OLAP_RPT2.aspx.cs" Inherits="OLAP_RPT2" %>
<!DOCTYPE html>
<html>
<head runat="server"><meta charset="utf-8" /><title>OLAP銷售分析</title></head>
<body>
<form id="form1" runat="server">
<asp:ScriptManager ID="ScriptManager1" runat="server" />
<ef:EntityDataSource ID="edsPOS_storedat" runat="server" ConnectionString="<%$ ConnectionStrings:POS %>" ProviderName="<%$ ConnectionStrings:POS.ProviderName %>" EntitySetName="storedat" />
門市 <dx:ASPxComboBox ID="cbNO_STORE" runat="server" DataSourceID="edsPOS_storedat" ValueField="NO_STORE" />
日期 <dx:ASPxDateEdit ID="deBEGDT" runat="server" /> ~ <dx:ASPxDateEdit ID="deENDDT" runat="server" />
<asp:Button ID="btnQUERY" runat="server" Text="查詢" OnClick="btnQUERY_Click" />
<asp:Button ID="btnEXPORT" runat="server" Text="匯出" OnClick="btnEXPORT_Click" />
<asp:Button ID="reloadOLAP" runat="server" Text="重設OLAP" OnClick="reloadOLAP_Click" />
<asp:SqlDataSource ID="SqlDataSource2" runat="server" ConnectionString="<%$ ConnectionStrings:POS %>" ProviderName="<%$ ConnectionStrings:POS.ProviderName %>"
    SelectCommand="SELECT NO_STORE, CAST(DT_SALE AS text) AS DT_SALE, NO_ITEM, QTY, AMT FROM pos_sales WHERE DT_SALE BETWEEN CAST(@BEG_DT AS date) AND CAST(@END_DT AS date) AND (@STORE_NO = '9999' OR NO_STORE = @STORE_NO)">
    <SelectParameters><asp:Parameter Name="BEG_DT" /><asp:Parameter Name="END_DT" /><asp:Parameter Name="STORE_NO" /></SelectParameters>
</asp:SqlDataSource>
<dx:ASPxPivotGrid ID="ASPxPivotGrid1" runat="server" DataSourceID="SqlDataSource2" OnAfterPerformCallback="ASPxPivotGrid1_AfterPerformCallback">
    <Fields>
        <dx:PivotGridField ID="fieldNO_STORE" FieldName="NO_STORE" Area="RowArea" AreaIndex="0" />
        <dx:PivotGridField ID="fieldDT_SALE" FieldName="DT_SALE" Area="ColumnArea" AreaIndex="0" />
        <dx:PivotGridField ID="fieldNO_ITEM" FieldName="NO_ITEM" Area="FilterArea" AreaIndex="0" />
        <dx:PivotGridField ID="fieldQTY" FieldName="QTY" Area="DataArea" AreaIndex="0" />
        <dx:PivotGridField ID="fieldAMT" FieldName="AMT" Area="DataArea" AreaIndex="1" />
    </Fields>
</dx:ASPxPivotGrid>
<dx:ASPxPivotGridExporter ID="ASPxPivotGridExporter1" runat="server" ASPxPivotGridID="ASPxPivotGrid1" />
</form>
</body>
</html>
