/*
 * Drives the OLAP_RPT2 page over HTTP as a browser would. Open signs a user in through SignIn.axd
 * and then GETs the page. Post sends back the hidden and text inputs of the last page, with some
 * fields overridden. Because Read stores each response in html, every Post builds on the page from
 * the call before it and must follow an Open. Redirects are not followed, so tests can check the
 * Location header. The handler keeps cookies by default, so the session set at sign-in carries
 * over to later requests.
 */
using System.Net;
using System.Text.RegularExpressions;
using Xunit;

// Uses the page on the running site (./run.sh test) as a browser does, on tests/data.sql.
public class OLAP_RPT2Tests
{
    const string PageUrl = "z_prog/OLAP_RPT2.aspx?Sel=OLAP_RPT2";
    /// <summary>
    /// Store 0001's totals for today in the default layout; the tests look for it just before the
    /// end of the table.
    /// </summary>
    const string TodayRow = "<tr><td>0001</td><td>2</td><td>100</td></tr>";
    static readonly string Today = Day(0), Yesterday = Day(-1);
    readonly HttpClient client = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false }) { BaseAddress = new Uri("http://127.0.0.1:8080/") };
    string html = "";

    static string Day(int days) => DateTime.Today.AddDays(days).ToString("yyyy-MM-dd");

    async Task<HttpResponseMessage> Open(string user)
    {
        // The sign-in response is not read, so html keeps the previous page until the GET below
        // replaces it.
        await client.GetAsync("SignIn.axd?id=" + user + "&ReturnUrl=/");
        return await Read(client.GetAsync(PageUrl));
    }

    // The form's hidden and text fields, then the given name/value pairs.
    Task<HttpResponseMessage> Post(params string[] fields)
    {
        var form = new Dictionary<string, string>();
        // Only input tags that begin with type are matched. Each one's name and decoded value are
        // copied, which sends hidden state such as __VIEWSTATE back to the page.
        foreach (Match m in Regex.Matches(html, "<input type=\"(hidden|text)\"[^>]*>"))
            form[Attr(m.Value, "name")] = WebUtility.HtmlDecode(Attr(m.Value, "value"));
        // Arguments come as name/value pairs; a pair overrides a scraped field, so Post("deBEGDT",
        // Yesterday) replaces the shown begin date.
        for (int i = 0; i < fields.Length; i += 2) form[fields[i]] = fields[i + 1];
        return Read(client.PostAsync(PageUrl, new FormUrlEncodedContent(form)));
    }

    /// <summary>
    /// Gives "" when the attribute is missing, since a failed match has an empty group.
    /// </summary>
    static string Attr(string tag, string name) => Regex.Match(tag, name + "=\"([^\"]*)\"").Groups[1].Value;

    async Task<HttpResponseMessage> Read(Task<HttpResponseMessage> request)
    {
        var response = await request;
        html = await response.Content.ReadAsStringAsync();
        return response;
    }

    [Fact]
    public async Task StoreUserSeesTheirStoreToday()
    {
        await Open("s1");
        Assert.Contains("<option selected=\"selected\" value=\"0001\">", html);
        Assert.DoesNotContain("value=\"0002\"", html);
        // Both date boxes, whose names begin with "de", default to today.
        Assert.Equal(2, Regex.Matches(html, $"value=\"{Today}\" name=\"de").Count);
        Assert.Contains(TodayRow + "</table>", html);
    }

    [Fact]
    public async Task HeadOfficeUserSeesAllStoresWithTheStoreBoxDisabled()
    {
        await Open("hq");
        Assert.Contains("disabled=\"disabled\" id=\"cbNO_STORE\" title=\"請從OLAP報表中店別來選取門市\"", html);
        // Head office users also see store 0002's row after 0001's.
        Assert.Contains(TodayRow + "<tr><td>0002</td><td>5</td><td>250</td></tr>", html);
    }

    [Fact]
    public async Task UserWithoutTheMenuRightIsRedirected()
    {
        var response = await Open("nr");
        Assert.Equal("/z_prog/MainPage.aspx?Sel=OLAP_RPT2", response.Headers.Location?.OriginalString);
    }

    [Fact]
    public async Task QueryShowsTheSalesOfTheRange()
    {
        await Open("s1");
        await Post("deBEGDT", Yesterday, "btnQUERY", "查詢");
        Assert.Contains("<tr><td>0001</td><td>3</td><td>30</td><td>2</td><td>100</td></tr>", html);
    }

    [Theory]
    [InlineData(0, -1, "查詢區間 日期迄天 不可小於 日期起天")]
    [InlineData(-366, 0, "查詢區間 不可超過365天")]
    public async Task QueryOutOfRangeAlertsAndSetsTheEndDateBack(int begin, int end, string alert)
    {
        await Open("s1");
        await Post("deBEGDT", Day(begin), "deENDDT", Day(end), "btnQUERY", "查詢");
        Assert.Contains("alert('" + alert + "')", html);
        // After the alert, the end date box holds the begin date.
        Assert.Contains($"value=\"{Day(begin)}\" name=\"deENDDT\"", html);
    }

    [Fact]
    public async Task ExportWritesTheQueriedPivotAsXls()
    {
        await Open("s1");
        await Post("deBEGDT", Yesterday, "btnQUERY", "查詢");
        var response = await Post("btnEXPORT", "匯出");
        byte[] xls = await response.Content.ReadAsByteArrayAsync();
        Assert.Equal("OLAP銷售分析.xls", response.Content.Headers.ContentDisposition?.FileNameStar);
        Assert.Equal(new byte[] { 0xD0, 0xCF, 0x11, 0xE0 }, xls[..4]);
        // Numeric cells are stored as 8-byte doubles, so finding 30.0's bytes shows that
        // yesterday's amount of 30 was written as a number.
        Assert.True(xls.AsSpan().IndexOf(BitConverter.GetBytes(30.0)) > 0);
    }

    [Fact]
    public async Task MovedFieldsStayInTheirNewAreasOnTheNextVisit()
    {
        await Open("l1");
        // Acts like clicking a header link: ASPxPivotGrid1 gets "field ID:area" and moves that
        // field into the area.
        await Post("__EVENTTARGET", "ASPxPivotGrid1", "__EVENTARGUMENT", "fieldNO_ITEM:RowArea");
        await Post("__EVENTTARGET", "ASPxPivotGrid1", "__EVENTARGUMENT", "fieldDT_SALE:FilterArea");
        // A fresh GET carries no view state, so the moved layout must come from what the page
        // saved on the server.
        await Open("l1");
        Assert.Contains("<tr><td>NO_STORE | NO_ITEM</td><td>QTY</td><td>AMT</td></tr><tr><td>0001 | A01</td><td>2</td><td>100</td></tr>", html);
    }

    [Fact]
    public async Task ResetDeletesTheSavedLayout()
    {
        await Open("l2");
        await Post("__EVENTTARGET", "ASPxPivotGrid1", "__EVENTARGUMENT", "fieldNO_ITEM:RowArea");
        // Reset redirects to the main page with Sel=OLAP. Reopening the page then shows the
        // default layout's today row again.
        var response = await Post("reloadOLAP", "重設OLAP");
        Assert.Equal("/z_prog/MainPage.aspx?Sel=OLAP", response.Headers.Location?.OriginalString);
        await Open("l2");
        Assert.Contains(TodayRow + "</table>", html);
    }
}
