/*
 * Loads log rows for a time range into a static list and returns it whole or filtered by division.
 * CustomerFactory.Init must run before Init, because each row's UserId setter looks up the
 * customer cache. GetData needs Init to have run first.
 */
namespace AccrualAccountingReport
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Linq;

    public class BossLogFactory
    {
        private static List<BossLog> detailList;

        public static BossLog[] Init(DateTime begin, DateTime end)
        {
            FillDetail(begin, end);
            return detailList.ToArray();
        }

        /// <summary>
        /// A null or empty filter returns every log. Otherwise Division must equal filter exactly,
        /// so logs whose Division differs in case or is null are dropped.
        /// </summary>
        public static BossLog[] GetData(string filter)
        {
            if (string.IsNullOrEmpty(filter))
            {
                return detailList.ToArray();
            }
            List<BossLog> list = new List<BossLog>();
            foreach (BossLog log in detailList)
            {
                if (filter.Equals(log.Division))
                {
                    list.Add(log);
                }
            }
            return list.ToArray();
        }

        private static void FillDetail(DateTime begin, DateTime end)
        {
            try
            {
                detailList = new List<BossLog>();
                string sqlCmd = string.Format("select * from VBossLog where ShouLiTime >= '{0}' and ShouLiTime< '{1}'", begin, end);
                DataSet dataSet = Tools.GetDataSet(sqlCmd, "xxx");
                foreach (DataRow row in dataSet.Tables["xxx"].Rows)
                {
                    BossLog item = new BossLog();
                    // Lower-casing before the setter runs makes its lookup hit the lower-cased
                    // keys of the customer cache.
                    item.UserId = (row["UserId"] as string).ToLower();
                    item.Acction = row["acction"] as string;
                    item.AcctionType = row["acctiontype"] as string;
                    item.ServiceHall = row["servicehall"] as string;
                    item.ShouLiTime = (DateTime) row["ShouLiTime"];
                    detailList.Add(item);
                }
            }
            catch (Exception)
            {
                // Errors are rethrown rather than leaving a partial list.
                throw;
            }
        }
    }
}
