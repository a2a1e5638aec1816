/*
 * Loads income detail rows for a date range from two queries into one static list, and hands out
 * new arrays from that list, either whole or filtered by division and month. Init must run before
 * either GetData overload, because detailList stays null until FillDetail creates it. Each Init
 * replaces the list rather than adding to it. Rows from V_Account_Business get no PeriodKey, while
 * rows from Account_Example take Xid as their PeriodKey.
 */
namespace AccrualAccountingReport
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Linq;

    public class AccrualIncomeFactory
    {
        private static List<AccrualIncomeDetail> detailList;

        public static void Init(DateTime begin, DateTime end)
        {
            FillDetail(begin, end);
        }

        public static AccrualIncomeDetail[] GetData()
        {
            return detailList.ToArray();
        }

        /// <summary>
        /// An empty or null filter matches every division; otherwise Division must equal filter
        /// exactly (ordinal, case-sensitive), so a detail with a null Division is dropped. The
        /// month test ignores the year.
        /// </summary>
        public static AccrualIncomeDetail[] GetData(string filter, int month)
        {
            List<AccrualIncomeDetail> list = new List<AccrualIncomeDetail>();
            foreach (AccrualIncomeDetail detail in detailList)
            {
                if (detail.Month == month)
                {
                    if (!string.IsNullOrEmpty(filter) && !filter.Equals(detail.Division))
                    {
                        continue;
                    }
                    list.Add(detail);
                }
            }
            return list.ToArray();
        }

        private static void FillDetail(DateTime begin, DateTime end)
        {
            try
            {
                detailList = new List<AccrualIncomeDetail>();
                string sqlCmd = string.Format("select * from V_Account_Business where RecordTime >= '{0}' and RecordTime< '{1}'", begin, end);
                DataSet dataSet = Tools.GetDataSet(sqlCmd, "xxx");
                foreach (DataRow row in dataSet.Tables["xxx"].Rows)
                {
                    AccrualIncomeDetail item = new AccrualIncomeDetail();
                    // Lower-casing puts ids in the same form as the keys CustomerFactory builds. A
                    // DBNull id makes the as-cast yield null, so ToLower throws and the whole load
                    // fails.
                    item.CustomerId = (row["CustomerId"] as string).ToLower();
                    item.TimePoint = (DateTime) row["RecordTime"];
                    // decimal.Round to two places uses banker's rounding, so 1.005 gives 1.00 and
                    // 1.015 gives 1.02.
                    item.Income = decimal.Round(decimal.Parse(row["Money"].ToString()), 2);
                    item.IncomeType = row["MoneyType"] as string;
                    detailList.Add(item);
                }
                // Only rows whose SubClass is N'消费' and whose MoneyType is not 'RSB' are read, and
                // SubBook is renamed to CustomerId so the same column names fill each item.
                sqlCmd = string.Format("SELECT  SubBook AS CustomerId, RecordTime, Money, MoneyType,Xid FROM dbo.Account_Example WHERE  (RecordTime >= '{0}') and (RecordTime< '{1}') and (SubClass = N'消费') AND (MoneyType <> 'RSB') ", begin, end);
                dataSet = Tools.GetDataSet(sqlCmd, "xxx");
                foreach (DataRow row in dataSet.Tables["xxx"].Rows)
                {
                    AccrualIncomeDetail item = new AccrualIncomeDetail();
                    item.CustomerId = (row["CustomerId"] as string).ToLower();
                    item.TimePoint = (DateTime) row["RecordTime"];
                    item.Income = decimal.Round(decimal.Parse(row["Money"].ToString()), 2);
                    item.IncomeType = row["MoneyType"] as string;
                    item.PeriodKey = row["Xid"] as string;
                    detailList.Add(item);
                }
            }
            catch (Exception)
            {
                // A failure is rethrown, so no report is built from a partly filled list.
                throw;
            }
        }
    }
}
