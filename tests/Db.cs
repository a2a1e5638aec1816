/*
 * Test parallelisation is switched off because every test resets and refills the same company and
 * head-office tables. Exec binds its arguments in order as @p0, @p1 and so on, and each insert
 * helper's SQL depends on that position. Seed builds a fixed scene of customers, incomes,
 * consumption rows and logs. SeedAndLoad then loads the factories from it.
 */
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace AccrualAccountingReport.Tests
{
    using Npgsql;
    using System;
    using System.Configuration;
    using System.Data;

    /// <summary>
    /// The test databases of App.config: Seed puts rows for both divisions, yesterday and on the
    /// first of yesterday's month, as EmailReport's run reads them.
    /// </summary>
    internal static class Db
    {
        public const string Shequ = "社区事业部";
        public const string Shangye = "商业事业部";
        public const string Company = "ConnectionString";
        public const string HeadOffice = "internet_constr";
        public static readonly DateTime Yesterday = DateTime.Today.AddDays(-1.0);
        /// <summary>
        /// Both values are fixed when Db is first used. When today is the 1st, Yesterday falls in
        /// the previous month and First is that month's 1st. When today is the 2nd, Yesterday and
        /// First are the same day, a case that RunTests handles.
        /// </summary>
        public static readonly DateTime First = new DateTime(Yesterday.Year, Yesterday.Month, 1);

        private static void Exec(string key, string sql, params object[] values)
        {
            using (NpgsqlConnection connection = new NpgsqlConnection(ConfigurationSettings.AppSettings[key]))
            using (NpgsqlCommand command = new NpgsqlCommand(sql, connection))
            {
                for (int i = 0; i < values.Length; i++)
                {
                    command.Parameters.AddWithValue("p" + i, values[i]);
                }
                connection.Open();
                command.ExecuteNonQuery();
            }
        }

        public static DataTable Query(string key, string sql)
        {
            DataTable table = new DataTable();
            using (NpgsqlDataAdapter adapter = new NpgsqlDataAdapter(sql, ConfigurationSettings.AppSettings[key]))
            {
                adapter.Fill(table);
            }
            return table;
        }

        public static void Reset()
        {
            // This empties every table the seed helpers write, in both databases, including
            // FactDayReport, which RunTests reads back after a run.
            Exec(Company, "truncate V_Customer_User, V_Account_Business, dbo.Account_Example, VBossLog");
            Exec(HeadOffice, "truncate FactDayReport");
        }

        public static void Customer(string id, string division, string state, decimal money, decimal rmb, decimal bossRmb)
        {
            // rmb is written to both RMB and RealRMB. The product, fee 100, hall, PriceAdjust 1
            // and ServiceEnd are fixed, and ReportTests expects those fixed values in its customer
            // row.
            Exec(Company, "insert into V_Customer_User (UserId, Type, ProductName, productMonthFee, ServiceHall, Money, RMB, RealRMB, PriceAdjust, BossRmb, ServiceEnd, effectiveStateType, Division) values (@p0, '家庭', '宽带', 100, '一厅', @p1, @p2, @p2, 1, @p3, '2027-01-01', @p4, @p5)", id, money, rmb, bossRmb, state, division);
        }

        public static void Income(string id, DateTime time, decimal money, string type)
        {
            // The insert has no column list, so the table's columns must be id, time, amount and
            // type, in that order.
            Exec(Company, "insert into V_Account_Business values (@p0, @p1, @p2, @p3)", id, time, money, type);
        }

        public static void Consumption(string id, DateTime time, decimal money, string type, string subClass)
        {
            // The fourth column is always P1, which is the PeriodKey that LoadTests expects on
            // consumption rows.
            Exec(Company, "insert into dbo.Account_Example values (@p0, @p1, @p2, @p3, 'P1', @p4)", id, time, money, type, subClass);
        }

        public static void Log(string id, string type, DateTime time)
        {
            Exec(Company, "insert into VBossLog values (@p0, '受理', @p1, '一厅', @p2)", id, type, time);
        }

        public static void Seed()
        {
            Reset();
            // Ten o'clock yesterday falls inside yesterday's day window.
            DateTime day = Yesterday.AddHours(10.0);
            Customer("SQ01", Shequ, "在网", 300M, 300M, 20M);
            Customer("SQ02", Shequ, "离网", 0M, 50M, 0M);
            Customer("SY01", Shangye, "在网", 3000M, 3000M, 0M);
            // The extra fraction tests rounding: LoadTests expects this back as 100.00.
            Income("SQ01", day, 100.004M, "使用费");
            Income("SQ01", day, 30M, "初装费");
            // This row counts in the month's figures but not in the day's, unless yesterday is the
            // 1st. In that case RunTests expects 100 + 70 = 170.00.
            Income("SQ01", First.AddHours(9.0), 70M, "使用费");
            Income("SY01", day, 5M, "手续费");
            Income("SY01", day, 7M, "其他费");
            Consumption("SY01", day, 16.67M, "当期平均使用费", "消费");
            Log("SQ01", "新增", day);
            Log("SQ02", "流失", day);
            Log("SY01", "回流", day);
            Log("SY01", "新增", First.AddHours(8.0));
        }

        /// <summary>
        /// Seeds, then loads the factories for yesterday's month, in the order of EmailReport's run.
        /// </summary>
        public static void SeedAndLoad()
        {
            Seed();
            // Customers must load first, because an AccrualIncomeDetail looks up its Customer as
            // soon as its CustomerId is set.
            CustomerFactory.Init();
            AccrualIncomeFactory.Init(First, First.AddMonths(1));
            BossLogFactory.Init(First, First.AddMonths(1));
        }
    }
}
