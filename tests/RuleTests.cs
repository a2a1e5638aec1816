/*
 * These tests check Customer's derived money columns and KPIFactory's figures on objects built in
 * memory. The database is only touched to empty the customers.
 */
namespace AccrualAccountingReport.Tests
{
    using System;
    using Xunit;

    public class RuleTests
    {
        [Fact]
        public void MonthColumnsShareRmbWhileMoneyCoversTheAdjustedFee()
        {
            Customer customer = new Customer { Money = 300, Rmb = 100, ProductMonthFee = 100, PriceAdjust = 1 };
            // A fee of 100 × 1 lets Money 300 cover three months, so Rmb 100 splits into 33.33 for
            // each of those and 0 after them.
            Assert.Equal(new[] { 33.33, 33.33, 33.33, 0 }, new[] { customer.M1, customer.M2, customer.M3, customer.M4 });
            customer = new Customer { Money = 300, Rmb = 300, ProductMonthFee = 100, PriceAdjust = 1.5 };
            // PriceAdjust 1.5 makes the monthly fee 150, so 300 covers two months of 150.
            Assert.Equal(new[] { 150.0, 150.0, 0 }, new[] { customer.M1, customer.M2, customer.M3 });
            Assert.Equal(0, new Customer { Money = 0, Rmb = 100, ProductMonthFee = 100, PriceAdjust = 1 }.M1);
            // These two cases put the cut-off at 2400, which is 24 months at 100: 3000 leaves 600
            // and 2400 leaves 0.
            Assert.Equal(600.00, new Customer { Money = 3000, Rmb = 3000, ProductMonthFee = 100, PriceAdjust = 1 }.Mx);
            Assert.Equal(0, new Customer { Money = 2400, Rmb = 2400, ProductMonthFee = 100, PriceAdjust = 1 }.Mx);
        }

        [Fact]
        public void BossRmbAddsToRmbWhenSupportedAndToRealRmb()
        {
            // BossRmb is expected to add to both values: 100 + 10 = 110 and 90 + 10 = 100.
            Customer customer = new Customer { Rmb = 100, RealRmb = 90, BossRmb = 10 };
            Assert.Equal(110, customer.Rmb);
            Assert.Equal(100, customer.RealRmb);
        }

        [Fact]
        public void DayFiguresCountOnlyTheConstructorsDay()
        {
            Db.Reset();
            // Customers are emptied so that the sq01 rows resolve with no seeded customer.
            CustomerFactory.Init();
            DateTime day = new DateTime(2026, 11, 5, 10, 0, 0);
            Func<string, DateTime, BossLog> log = (type, time) => new BossLog { UserId = "sq01", AcctionType = type, ShouLiTime = time };
            Func<string, decimal, DateTime, AccrualIncomeDetail> income = (type, money, time) => new AccrualIncomeDetail { CustomerId = "sq01", IncomeType = type, Income = money, TimePoint = time };
            BossLog[] logs = { log("新增", day), log("新增", day.AddDays(1.0)), log("新增", day.AddMonths(-1)), log("流失", day), log("回流", day) };
            AccrualIncomeDetail[] incomes = { income("使用费", 1M, day), income("使用费", 2M, day.AddDays(1.0)), income("初装费", 4M, day), income("其他费", 8M, day), income("手续费", 16M, day), income("当期平均使用费", 32M, day), income("充值", 64M, day) };
            Customer[] customers = { new Customer { EffectiveState = "在网", Rmb = 1.5 }, new Customer { EffectiveState = "在网", Rmb = 2 }, new Customer { EffectiveState = "离网" }, new Customer { EffectiveState = "欠费" } };
            KPIFactory kpi = new KPIFactory(logs, incomes, customers, 11, 5);
            // Only rows on the constructor's day count. The next day's 2 and the 64 under 充值 never
            // show; 8 and 16 combine to 24, and 3.5 is 1.5 + 2 from the two 在网 customers.
            Assert.Equal("1 1 1 1 4 24 32 3.5 2 1", kpi.ToString());
            // The month count includes the next day's 新增 but not the previous month's, which gives
            // 2.
            Assert.Equal(2, kpi.SumNewUserNumber);
        }
    }
}
