/*
 * Runs Program.Main end to end against a fresh seed. A new temp folder is the current directory,
 * so the report files land there, and console output is captured. The test then checks the closing
 * message, the three xls files named with yesterday's date, and the two FactDayReport rows.
 */
namespace AccrualAccountingReport.Tests
{
    using System;
    using System.Data;
    using System.IO;
    using System.Linq;
    using Xunit;

    public class RunTests
    {
        [Fact]
        public void MainRendersMailsAndReportsTheDay()
        {
            Db.Seed();
            string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(folder);
            string current = Environment.CurrentDirectory;
            TextWriter stdout = Console.Out;
            StringWriter output = new StringWriter();
            try
            {
                Environment.CurrentDirectory = folder;
                Console.SetOut(output);
                Program.Main();
            }
            finally
            {
                // Restoring these in finally keeps a failing run from leaving other tests in the
                // temp folder or writing to the capture.
                Environment.CurrentDirectory = current;
                Console.SetOut(stdout);
            }
            Assert.EndsWith("报表汇报程序正常结束", output.ToString().TrimEnd());
            string date = string.Format("_{0}.{1}.{2}.xls", Db.Yesterday.Year, Db.Yesterday.Month, Db.Yesterday.Day);
            Assert.Contains("\tsy01\t", File.ReadAllText(Path.Combine(folder, "本月收入综合报表" + date)));
            Assert.Contains("\tsq02\t", File.ReadAllText(Path.Combine(folder, "本月社区事业部发展报表" + date)));
            Assert.Contains("\tsy01\t", File.ReadAllText(Path.Combine(folder, "本月商业事业部发展报表" + date)));
            // When yesterday is the 1st, the rows seeded on First are yesterday's too. Shangye
            // then gets a second 新增 for the day, and Shequ's day 使用费 becomes 100 + 70 = 170.00.
            int early = Db.Yesterday.Day == 1 ? 1 : 0;
            // The row ends with yesterday's time and its whole-day count from the fixed base date.
            string day = Db.Yesterday + "|" + (int)(Db.Yesterday - new DateTime(2000, 1, 1)).TotalDays;
            DataTable rows = Db.Query(Db.HeadOffice, "select * from FactDayReport");
            Assert.Equal(new[]
            {
                "测试公司|商业事业部|" + early + "|0|1|0|0|12|16.67|1|0|3000|" + day,
                "测试公司|社区事业部|1|1|0|" + (early == 1 ? "170.00" : "100.00") + "|30|0|0|1|1|370|" + day,
            }, rows.Rows.Cast<DataRow>().Select(r => string.Join("|", r.ItemArray)).OrderBy(s => s, StringComparer.Ordinal));
        }
    }
}
