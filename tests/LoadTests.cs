/*
 * These tests check how the three factories load and split database rows: by division, by load
 * window and month, and by which consumption rows count. One test checks that a failing customer
 * load is raised. Each test seeds the shared tables itself. Rows turns a result into one sorted,
 * comma-joined string so that assertions don't depend on load order.
 */
namespace AccrualAccountingReport.Tests
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Xunit;

    public class LoadTests
    {
        internal static string Rows<T>(IEnumerable<T> items, Func<T, string> row)
        {
            // Ordinal order makes the expected strings predictable. For example, "sq01 使用费 100.00"
            // sorts before "sq01 使用费 70" because '1' < '7', and both sort before 初装费 because 使 has
            // the lower code unit.
            return string.Join(",", items.Select(row).OrderBy(s => s, StringComparer.Ordinal));
        }

        [Fact]
        public void FactoriesSplitEachSourceByDivision()
        {
            Db.SeedAndLoad();
            // The seeded ids are upper-case, but lower-case ids are expected back.
            Assert.Equal("sq01,sq02", Rows(CustomerFactory.GetData(Db.Shequ), c => c.CustomerId));
            Assert.Equal("sy01", Rows(CustomerFactory.GetData(Db.Shangye), c => c.CustomerId));
            Assert.Equal("sq01 使用费 100.00,sq01 使用费 70,sq01 初装费 30", Rows(AccrualIncomeFactory.GetData(Db.Shequ, Db.First.Month), d => d.CustomerId + " " + d.IncomeType + " " + d.Income));
            // Income rows end in a space because their PeriodKey is empty or null. Only the
            // consumption row carries P1.
            Assert.Equal("sy01 其他费 7 ,sy01 当期平均使用费 16.67 P1,sy01 手续费 5 ", Rows(AccrualIncomeFactory.GetData(Db.Shangye, Db.First.Month), d => d.CustomerId + " " + d.IncomeType + " " + d.Income + " " + d.PeriodKey));
            Assert.Equal("sq01 新增,sq02 流失", Rows(BossLogFactory.GetData(Db.Shequ), l => l.UserId + " " + l.AcctionType));
            Assert.Equal("sy01 回流,sy01 新增", Rows(BossLogFactory.GetData(Db.Shangye), l => l.UserId + " " + l.AcctionType));
        }

        [Fact]
        public void UnknownIdsOtherMonthsAndOtherConsumptionFallOut()
        {
            // A fixed day in month 11, with the load window covering months 10 and 11, keeps this
            // test off the real calendar.
            DateTime nov = new DateTime(2026, 11, 5);
            Db.Reset();
            Db.Customer("SQ01", Db.Shequ, "在网", 0M, 0M, 0M);
            Db.Income("ZZ99", nov, 1M, "使用费");
            // This row is five days earlier, in month 10. It loads but should drop out of GetData
            // for month 11.
            Db.Income("SQ01", nov.AddDays(-5.0), 2M, "使用费");
            // Of the three consumption rows, the RSB type and the 充值 subclass are expected to fall
            // out, leaving only the 5.
            Db.Consumption("SQ01", nov, 3M, "RSB", "消费");
            Db.Consumption("SQ01", nov, 4M, "使用费", "充值");
            Db.Consumption("SQ01", nov, 5M, "使用费", "消费");
            Db.Log("ZZ99", "新增", nov);
            CustomerFactory.Init();
            AccrualIncomeFactory.Init(new DateTime(2026, 10, 1), new DateTime(2026, 12, 1));
            BossLogFactory.Init(new DateTime(2026, 10, 1), new DateTime(2026, 12, 1));
            Assert.Same(Customer.NullCustomer, CustomerFactory.Get("zz99"));
            // An empty division keeps every row, including zz99's, which has no customer.
            // Filtering by Shequ drops it.
            Assert.Equal("sq01 5,zz99 1", Rows(AccrualIncomeFactory.GetData(string.Empty, 11), d => d.CustomerId + " " + d.Income));
            Assert.Equal("sq01 5", Rows(AccrualIncomeFactory.GetData(Db.Shequ, 11), d => d.CustomerId + " " + d.Income));
            Assert.Single(BossLogFactory.GetData(string.Empty));
            Assert.Empty(BossLogFactory.GetData(Db.Shequ));
        }

        [Fact]
        public void AFailedCustomerLoadIsRaised()
        {
            Db.Reset();
            Db.Customer("SQ01", Db.Shequ, "在网", 0M, 0M, 0M);
            // These two ids differ only in case. Init is expected to let the resulting
            // ArgumentException escape rather than swallow it.
            Db.Customer("sq01", Db.Shequ, "在网", 0M, 0M, 0M);
            Assert.Throws<ArgumentException>(() => CustomerFactory.Init());
        }

        [Fact]
        public void TodayFiguresCountOnlyYesterday()
        {
            Db.Reset();
            CustomerFactory.Init();
            Func<string, DateTime, BossLog> log = (type, time) => new BossLog { UserId = "sq01", AcctionType = type, ShouLiTime = time };
            // The day window starts at yesterday's midnight and stops before today's. A log one
            // second earlier or at today's midnight misses it, though the month count still takes
            // today.
            Assert.Equal(1, log("新增", Db.Yesterday).TodayNewUser);
            Assert.Equal(0, log("新增", Db.Yesterday.AddSeconds(-1.0)).TodayNewUser);
            Assert.Equal(0, log("新增", DateTime.Today).TodayNewUser);
            Assert.Equal(1, log("新增", DateTime.Today).MonthNewUser);
            Assert.Equal(0, log("流失", Db.Yesterday).TodayNewUser);
            Assert.Equal(1, log("流失", Db.Yesterday).TodayLossUser);
            Assert.Equal(1, log("回流", Db.Yesterday).TodayBackUser);
        }
    }
}
