/*
 * Renders the summary report and the Shequ development report into temp files through
 * EmailReport.CreateReport. The tab-separated text is then read back to check headers, sample rows
 * and line counts.
 */
namespace AccrualAccountingReport.Tests
{
    using Microsoft.Reporting.WinForms;
    using System.IO;
    using Xunit;

    public class ReportTests
    {
        [Fact]
        public void CreateReportWritesEachTableWithItsRows()
        {
            Db.SeedAndLoad();
            string sum = Path.GetTempFileName();
            string shequ = Path.GetTempFileName();
            new EmailReport().CreateReport("Excel", sum, "AccrualAccountingReport.RDLC.EmailReport_sum.rdlc", new[] { new ReportDataSource("AccrualIncomeDetail", AccrualIncomeFactory.GetData(string.Empty, Db.First.Month)) });
            new EmailReport().CreateReport("Excel", shequ, "AccrualAccountingReport.RDLC.BossLog.rdlc", new[] { new ReportDataSource("AccrualAccountingReport_BossLog", BossLogFactory.GetData(Db.Shequ)), new ReportDataSource("AccrualAccountingReport_Customer", CustomerFactory.GetData(Db.Shequ)), new ReportDataSource("AccrualAccountingReport_AccrualIncomeDetail", AccrualIncomeFactory.GetData(Db.Shequ, Db.First.Month)) });
            string[] lines = File.ReadAllLines(sum);
            Assert.Equal("Division\tCustomerId\tTimePoint\tIncomeType\tIncome\tPeriodKey", lines[0]);
            // This is the header plus six income rows: three for sq01 (100.00, 30, 70) and three
            // for sy01 (5, 7, 16.67).
            Assert.Equal(7, lines.Length);
            Assert.Contains(lines, l => l.StartsWith(Db.Shangye + "\tsy01\t") && l.EndsWith("\t当期平均使用费\t16.67\tP1"));
            lines = File.ReadAllLines(shequ);
            Assert.Equal("ServiceHall\tUserId\tUserType\tAcction\tAcctionType\tShouLiTime\tTodayNewUser\tTodayLossUser\tTodayBackUser\tMonthNewUser\tMonthLossUser\tMonthBackUser", lines[0]);
            Assert.Contains(lines, l => l.StartsWith("一厅\tsq01\t家庭\t受理\t新增\t") && l.EndsWith("\t1\t0\t0\t1\t0\t0"));
            // 320 is Rmb 300 plus BossRmb 20, for both Rmb and RealRmb, as RuleTests expects. 100
            // and 1 are the fee and PriceAdjust fixed by Db.Customer.
            Assert.Contains(lines, l => l.StartsWith("sq01\t宽带\t一厅\t在网\t") && l.Contains("\t300\t320\t320\t100\t1\t100\t100\t100\t0\t0\t"));
            Assert.Contains(lines, l => l.StartsWith("sq01\t") && l.EndsWith("\t初装费\t30"));
            // Each table contributes a header and its rows: 2 logs, 2 customers and 3 incomes for
            // Shequ.
            Assert.Equal(2 + 1 + 2 + 1 + 3 + 1, lines.Length);
        }
    }
}
