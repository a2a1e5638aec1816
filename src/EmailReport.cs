/*
 * Runs the daily report job. It loads customers, income details and logs for the month of
 * yesterday, renders three Excel reports from embedded RDLC templates, mails them, and writes one
 * KPI row per division to a separate database. CustomerFactory.Init has to come first, because
 * loading logs looks up customers by id. An exception anywhere in _Run goes up to Run, which waits
 * and starts over. A failed email or database link is only logged and flagged, so the remaining
 * steps still run.
 */
namespace AccrualAccountingReport
{
    using Microsoft.Reporting.WinForms;
    using System;
    using System.Configuration;
    using System.Data;
    using System.IO;
    using System.Net;
    using System.Net.Mail;

    public class EmailReport
    {
        /// <summary>
        /// Both connection strings come from app settings, and LinkDb alternates between them.
        /// </summary>
        private static readonly string intranet_constr = ConfigurationSettings.AppSettings["intranet_constr"];
        private static readonly string internet_constr = ConfigurationSettings.AppSettings["internet_constr"];
        /// <summary>
        /// Holds an open connection only from a successful LinkDb until the Dispose at the end of
        /// _Run.
        /// </summary>
        private DBTools zongbuBi;
        private string company;

        /// <summary>
        /// Makes up to three attempts and waits 600000 ms (ten minutes) after each failure,
        /// including the third. After that Run returns without rethrowing, so its caller cannot
        /// tell success from failure.
        /// </summary>
        public void Run()
        {
            for (int i = 0; i < 3; i++)
            {
                try
                {
                    this._Run();
                    return;
                }
                catch (Exception exception)
                {
                    Console.WriteLine(exception.ToString());
                    System.Threading.Thread.Sleep(600000);
                }
            }
        }

        private void _Run()
        {
            bool hasError = false;
            Console.WriteLine("");
            Console.WriteLine("启动报表汇报程序:" + DateTime.Now.ToString());
            this.company = ConfigurationSettings.AppSettings["Company"];
            // A missing TO or CC setting makes Split throw on null, which ends this attempt.
            string[] tos = ConfigurationSettings.AppSettings["TO"].Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
            string[] ccs = ConfigurationSettings.AppSettings["CC"].Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
            // Reports cover yesterday's month. For example, a run on 3 May gives yesterday = 2 May,
            // monthStart = 1 May and nextMonthStart = 1 June. end caps the range at now, so data is
            // read up to the moment of the run. A run on 1 June covers all of May, because end =
            // nextMonthStart.
            DateTime yesterday = DateTime.Now.AddDays(-1.0);
            DateTime monthStart = new DateTime(yesterday.Year, yesterday.Month, 1);
            DateTime nextMonthStart = monthStart.AddMonths(1);
            DateTime end = (DateTime.Now > nextMonthStart) ? nextMonthStart : DateTime.Now;
            string shequ = "社区事业部";
            string shangye = "商业事业部";
            string shequFileName = string.Format("本月社区事业部发展报表_{0}.{1}.{2}.xls", yesterday.Year, yesterday.Month, yesterday.Day);
            string shangyeFileName = string.Format("本月商业事业部发展报表_{0}.{1}.{2}.xls", yesterday.Year, yesterday.Month, yesterday.Day);
            string sumFileName = string.Format("本月收入综合报表_{0}.{1}.{2}.xls", yesterday.Year, yesterday.Month, yesterday.Day);
            string title = string.Format(this.company + "{0}年{1}月{2}日 系统日报", yesterday.Year, yesterday.Month, yesterday.Day);
            // Earlier files with the same names are removed. The sum file is not deleted, but
            // FileMode.Create in CreateReport overwrites it anyway.
            if (File.Exists(shequFileName))
            {
                File.Delete(shequFileName);
            }
            if (File.Exists(shangyeFileName))
            {
                File.Delete(shangyeFileName);
            }
            Console.WriteLine("正在抽取客户信息...");
            // This must run before BossLogFactory.Init, whose rows resolve their customers through
            // CustomerFactory.Get.
            CustomerFactory.Init();
            Customer[] shequCustomers = CustomerFactory.GetData(shequ);
            Customer[] shangyeCustomers = CustomerFactory.GetData(shangye);
            Console.WriteLine("正在抽取帐务信息...");
            AccrualIncomeFactory.Init(monthStart, end);
            // Income details are filtered by the month of monthStart, so rows outside the report
            // month are dropped even if the range were wider.
            AccrualIncomeDetail[] incomeDetails = AccrualIncomeFactory.GetData(string.Empty, monthStart.Month);
            AccrualIncomeDetail[] shequDetails = AccrualIncomeFactory.GetData(shequ, monthStart.Month);
            AccrualIncomeDetail[] shangyeDetails = AccrualIncomeFactory.GetData(shangye, monthStart.Month);
            Console.WriteLine("正在抽取BossLog信息...");
            BossLogFactory.Init(monthStart, end);
            BossLog[] shequBossLogs = BossLogFactory.GetData(shequ);
            BossLog[] shangyeBossLogs = BossLogFactory.GetData(shangye);
            // Each ReportDataSource name has to match a dataset name in the RDLC template, or
            // rendering fails. Both division reports share the BossLog template and differ only in
            // the data passed in.
            ReportDataSource[] sourceShequ = new ReportDataSource[] { new ReportDataSource("AccrualAccountingReport_BossLog", shequBossLogs), new ReportDataSource("AccrualAccountingReport_Customer", shequCustomers), new ReportDataSource("AccrualAccountingReport_AccrualIncomeDetail", shequDetails) };
            ReportDataSource[] sourceShangye = new ReportDataSource[] { new ReportDataSource("AccrualAccountingReport_BossLog", shangyeBossLogs), new ReportDataSource("AccrualAccountingReport_Customer", shangyeCustomers), new ReportDataSource("AccrualAccountingReport_AccrualIncomeDetail", shangyeDetails) };
            ReportDataSource[] sourceSum = new ReportDataSource[] { new ReportDataSource("AccrualIncomeDetail", incomeDetails) };
            Console.WriteLine("正在生成收入报表...");
            this.CreateReport("Excel", sumFileName, "AccrualAccountingReport.RDLC.EmailReport_sum.rdlc", sourceSum);
            Console.WriteLine("正在生成社区报表...");
            this.CreateReport("Excel", shequFileName, "AccrualAccountingReport.RDLC.BossLog.rdlc", sourceShequ);
            Console.WriteLine("正在生成商业报表...");
            this.CreateReport("Excel", shangyeFileName, "AccrualAccountingReport.RDLC.BossLog.rdlc", sourceShangye);
            Console.WriteLine("正在发送报表...");
            // A failed send is flagged and the run goes on, so the database report is still
            // attempted.
            if (!this.Email(tos, ccs, title, string.Empty, new string[] { sumFileName, shequFileName, shangyeFileName }))
            {
                Console.WriteLine("发送邮件失败!");
                hasError = true;
            }
            Console.WriteLine("正在汇报总部...");
            // Passing yesterday's month and day makes the day counts and fees cover the same day
            // as the mailed reports.
            KPIFactory shequKPIFactory = new KPIFactory(shequBossLogs, shequDetails, shequCustomers, yesterday.Month, yesterday.Day);
            KPIFactory shangyeKPIFactory = new KPIFactory(shangyeBossLogs, shangyeDetails, shangyeCustomers, yesterday.Month, yesterday.Day);
            // With no connection, the KPI values are printed to the console instead of stored.
            if (!this.LinkDb())
            {
                Console.WriteLine("总部BI连接出错");
                Console.WriteLine(shequKPIFactory.ToString());
                Console.WriteLine(shangyeKPIFactory.ToString());
                hasError = true;
            }
            else
            {
                // If either insert throws, finally still disposes the connection. The exception
                // then reaches Run, which repeats the whole run, including the mailing and any
                // insert that already succeeded.
                try
                {
                    this.InsertDayReport(shequ, shequKPIFactory.DayNewUserNumber, shequKPIFactory.LossUserNumber, shequKPIFactory.ComebackUserNumber, shequKPIFactory.ChuZhuangFee, shequKPIFactory.OtherFee, shequKPIFactory.UseFee, shequKPIFactory.RMB, shequKPIFactory.OnlineCustomerNumber, shequKPIFactory.OfflineCustomerNumber, shequKPIFactory.RemainRmb);
                    this.InsertDayReport(shangye, shangyeKPIFactory.DayNewUserNumber, shangyeKPIFactory.LossUserNumber, shangyeKPIFactory.ComebackUserNumber, shangyeKPIFactory.ChuZhuangFee, shangyeKPIFactory.OtherFee, shangyeKPIFactory.UseFee, shangyeKPIFactory.RMB, shangyeKPIFactory.OnlineCustomerNumber, shangyeKPIFactory.OfflineCustomerNumber, shangyeKPIFactory.RemainRmb);
                }
                finally
                {
                    this.zongbuBi.Dispose();
                }
            }
            Console.WriteLine(hasError ? "报表汇报程序结束,其中有错误，请核实！" : "报表汇报程序正常结束");
        }

        /// <summary>
        /// Tries at most 20 times, alternating between the two connection strings and starting with
        /// internet_constr. Attempt 0 uses internet and flips useIntranet to true, so its failure
        /// does not sleep. Attempt 1 uses intranet and flips it back to false, so its failure
        /// sleeps 60000 ms. Each pair of failures therefore costs one minute, about ten minutes
        /// over all attempts. On success zongbuBi keeps the checked connection for the caller to
        /// dispose.
        /// </summary>
        private bool LinkDb()
        {
            bool useIntranet = false;
            for (int i = 0; i < 20; i++)
            {
                string conStr = useIntranet ? intranet_constr : internet_constr;
                useIntranet = !useIntranet;
                try
                {
                    this.zongbuBi = new DBTools(conStr);
                    this.zongbuBi.CheckLink();
                    return true;
                }
                catch (Exception exception)
                {
                    Console.WriteLine(exception.ToString());
                    if (!useIntranet)
                    {
                        System.Threading.Thread.Sleep(60000);
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Doubling each single quote lets company and division sit inside the quoted SQL literals.
        /// A null stays null, and string.Format writes it as an empty string.
        /// </summary>
        private static string EscapeSql(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// Parameters arrive as chuZhuangFee, otherFee, useFee, rmb but are written to
        /// ShiYongIncome, ChuZhuangIncome, OtherIncome and AccrualShiYongIncome as useFee,
        /// chuZhuangFee, otherFee, rmb. Callers must keep to the signature order.
        /// </summary>
        private void InsertDayReport(string division, int newUserNumber, int lossUserNumber, int backUserNumber, decimal chuZhuangFee, decimal otherFee, decimal useFee, decimal rmb, int onlineNumber, int offlineNumber, decimal remainRmb)
        {
            DateTime yesterday = DateTime.Now.AddDays(-1.0);
            // Month and day are not zero-padded.
            string date = yesterday.Year + "-" + yesterday.Month + "-" + yesterday.Day;
            // TimeKey counts whole days since the fixed base date. Because yesterday keeps the
            // run's time of day, the cast truncates the fraction, so 100.6 days gives 100.
            int timeKey = (int)(yesterday - new DateTime(2000, 1, 1)).TotalDays;
            string sqlCmd = string.Format("Insert into FactDayReport (Company,BusinessDivision,NewUserNum,LossUserNum,BackUserNum,ShiYongIncome,ChuZhuangIncome,OtherIncome,AccrualShiYongIncome,OnlineUserNum,OfflineUserNum,RemainRmb,Time,TimeKey) Values( '{0}','{1}',{2},{3},{4},{5},{6},{7},{8},{9},{10},{11},'{12}',{13})", EscapeSql(this.company), EscapeSql(division), newUserNumber, lossUserNumber, backUserNumber, useFee, chuZhuangFee, otherFee, rmb, onlineNumber, offlineNumber, remainRmb, date, timeKey);
            this.zongbuBi.DoCmd(sqlCmd);
        }

        /// <summary>
        /// Loads the named embedded RDLC, binds the given sources, renders in the requested format
        /// with default device info, and writes the bytes to filename, creating the file or
        /// overwriting it.
        /// </summary>
        public void CreateReport(string format, string filename, string reportName, ReportDataSource[] dataSource)
        {
            Warning[] warnings;
            string[] streams;
            string mimeType;
            string encoding;
            string fileNameExtension;
            ReportViewer viewer = new ReportViewer();
            viewer.LocalReport.ReportEmbeddedResource = reportName;
            viewer.LocalReport.DataSources.Clear();
            foreach (ReportDataSource source in dataSource)
            {
                viewer.LocalReport.DataSources.Add(source);
            }
            byte[] bytes = viewer.LocalReport.Render(format, null, out mimeType, out encoding, out fileNameExtension, out streams, out warnings);
            using (FileStream stream = new FileStream(filename, FileMode.Create))
            {
                stream.Write(bytes, 0, bytes.Length);
            }
        }

        /// <summary>
        /// The sender is always copied in CC besides the configured addresses, and the password
        /// comes from the MailPassword setting. Send is tried up to 10 times on the same message,
        /// with a 60000 ms wait after each failure. Dispose releases the attachment files whether
        /// sending succeeds or fails.
        /// </summary>
        private bool Email(string[] tos, string[] cc, string subject, string body, string[] filenames)
        {
            string host = "mail.example";
            string userName = "reports@mail.example";
            string password = ConfigurationSettings.AppSettings["MailPassword"];
            
            MailMessage message = new MailMessage
            {
                From = new MailAddress(userName)
            };
            foreach (string to in tos)
            {
                // _Run drops empty entries, such as one from a trailing ';' or an empty setting,
                // because MailAddressCollection.Add throws on them.
                message.To.Add(to);
            }
            message.CC.Add(userName);
            foreach (string address in cc)
            {
                message.CC.Add(address);
            }
           
            message.Subject = subject;
            message.Body = body;
            foreach (string filename in filenames)
            {
                // Attachment opens each file, so all three reports must already exist. They do
                // unless CreateReport threw, which would have ended the attempt earlier.
                message.Attachments.Add(new Attachment(filename));
            }
            SmtpClient client = new SmtpClient(host)
            {
                DeliveryMethod = SmtpDeliveryMethod.Network,
                Credentials = new NetworkCredential(userName, password)
            };
            for (int i = 0; i < 10; i++)
            {
                try
                {
                    client.Send(message);
                    message.Dispose();
                    return true;
                }
                catch (Exception exception)
                {
                    Console.WriteLine(exception.ToString());
                    System.Threading.Thread.Sleep(60000);
                }
            }
            message.Dispose();
            return false;
        }
    }
}
