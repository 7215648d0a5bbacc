/*
 * Reads user, menu-right and program data and keeps each user's pivot layout, all through
 * dbfunc.Query with positional @p parameters. Single-value lookups go through QueryFirst, which
 * turns both "no row" and a database NULL into "". Callers therefore test for an empty string, not
 * null. rwOLAPLOG keeps at most one sys_olaplog row per user and program. It reads that row,
 * replaces it or deletes it.
 */
using System;
using System.Data;
using dblib;

namespace mainlib
{
    public class WcfOLAPLOG
    {
        public string Type { get; set; }
        public string LoginUserId { get; set; }
        public string Sel { get; set; }
        public string Area { get; set; }
        public string AreaIndex { get; set; }
    }

    public class mainfunc
    {
        public string ISDBNULLT(object value)
        {
            return value == null || value == DBNull.Value ? "" : value.ToString();
        }

        //第一筆第一欄, 無資料時為 ""
        private string QueryFirst(string sql, params object[] args)
        {
            DataTable dt = dbfunc.Query(sql, args);
            return dt.Rows.Count == 0 ? "" : ISDBNULLT(dt.Rows[0][0]);
        }

        //使用者的門市, 總部人員為 ""
        public string GetUserNO_STORE(string userId)
        {
            return QueryFirst("SELECT NO_STORE FROM sys_user WHERE USER_ID = @p0", userId);
        }

        public string GetUserNO_STORE_HQ(string userId)
        {
            return QueryFirst("SELECT NO_STORE_HQ FROM sys_user WHERE USER_ID = @p0", userId);
        }

        //使用者對此程式的選單權限筆數, 0 表示無權限
        public int CheckUserMenu(string userId, string sel)
        {
            // COUNT(*) with no GROUP BY gives exactly one row, so int.Parse always gets digits;
            // two matching menu rows return 2.
            return int.Parse(QueryFirst("SELECT COUNT(*) FROM sys_usermenu WHERE USER_ID = @p0 AND PROC_ID = @p1", userId, sel));
        }

        public cSYS_PROCDAT GetProcText(string sel)
        {
            cSYS_PROCDAT procdat = new cSYS_PROCDAT();
            procdat.PROC_TEXT = QueryFirst("SELECT PROC_TEXT FROM sys_procdat WHERE PROC_ID = @p0", sel);
            return procdat;
        }

        //OLAP 欄位狀態: r 讀取 (Area***AreaIndex), w 寫入, d 刪除
        public string rwOLAPLOG(WcfOLAPLOG olaplog)
        {
            if (olaplog.Type == "r")
            {
                DataTable dt = dbfunc.Query("SELECT AREA, AREA_INDEX FROM sys_olaplog WHERE USER_ID = @p0 AND SEL = @p1", olaplog.LoginUserId, olaplog.Sel);
                // A row with AREA x and AREA_INDEX y comes back as "x***y".
                return dt.Rows.Count == 0 ? "" : dt.Rows[0][0] + "***" + dt.Rows[0][1];
            }
            // Every type other than r deletes first. That way w replaces the saved row instead of
            // adding a second one, and d leaves no row behind.
            dbfunc.Query("DELETE FROM sys_olaplog WHERE USER_ID = @p0 AND SEL = @p1", olaplog.LoginUserId, olaplog.Sel);
            if (olaplog.Type == "w")
            {
                // VALUES has no column list, so the arguments must follow sys_olaplog's column
                // order: user, program, area, area index.
                dbfunc.Query("INSERT INTO sys_olaplog VALUES (@p0, @p1, @p2, @p3)", olaplog.LoginUserId, olaplog.Sel, olaplog.Area, olaplog.AreaIndex);
            }
            return "";
        }
    }
}
