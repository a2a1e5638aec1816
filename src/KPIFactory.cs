/*
 * Computes one division's daily KPIs from the arrays handed in: counts of logs and sums of fees
 * for the given month and day, and counts and balances over all customers. Every property rescans
 * its array on each read, so ToString and each InsertDayReport argument recompute their values.
 * Empty arrays give zero; null arrays throw on the first read.
 */
namespace AccrualAccountingReport
{
    using System;

    public class KPIFactory
    {
        private Customer[] customers;
        private int day;
        private BossLog[] bossLogs;
        private AccrualIncomeDetail[] incomeInfos;
        private int month;

        public KPIFactory(BossLog[] bossLogs, AccrualIncomeDetail[] incomeInfos, Customer[] customers, int month, int day)
        {
            this.bossLogs = bossLogs;
            this.incomeInfos = incomeInfos;
            this.customers = customers;
            this.month = month;
            this.day = day;
        }

        /// <summary>
        /// Values follow DayNewUserNumber, LossUserNumber, ComebackUserNumber, UseFee,
        /// ChuZhuangFee, OtherFee, RMB, RemainRmb, OnlineCustomerNumber and OfflineCustomerNumber,
        /// separated by single spaces. This order differs from InsertDayReport's parameter order.
        /// </summary>
        public override string ToString()
        {
            return this.DayNewUserNumber + " " + this.LossUserNumber + " " + this.ComebackUserNumber + " " + this.UseFee + " " + this.ChuZhuangFee + " " + this.OtherFee + " " + this.RMB + " " + this.RemainRmb + " " + this.OnlineCustomerNumber + " " + this.OfflineCustomerNumber;
        }

        /// <summary>
        /// Counts customers whose EffectiveState equals effectState exactly, so a null state never
        /// matches.
        /// </summary>
        private int GetCustomerNumber(string effectState)
        {
            int count = 0;
            foreach (Customer customer in this.customers)
            {
                if (effectState.Equals(customer.EffectiveState))
                {
                    count++;
                }
            }
            return count;
        }

        public int OnlineCustomerNumber
        {
            get
            {
                return this.GetCustomerNumber("在网");
            }
        }

        public int OfflineCustomerNumber
        {
            get
            {
                return this.GetCustomerNumber("离网");
            }
        }

        /// <summary>
        /// Sums Rmb over all customers, converting each double to decimal. The conversion throws
        /// OverflowException for NaN or for values beyond decimal's range.
        /// </summary>
        public decimal RemainRmb
        {
            get
            {
                decimal sum = 0M;
                foreach (Customer customer in this.customers)
                {
                    sum += (decimal)customer.Rmb;
                }
                return sum;
            }
        }

        /// <summary>
        /// Only logs on this.month and this.day count. There is no year check, so the result relies
        /// on the log array covering a single month.
        /// </summary>
        private int GetUserNumber(string type)
        {
            int count = 0;
            foreach (BossLog log in this.bossLogs)
            {
                if ((log.Month == this.month) && (log.Day == this.day))
                {
                    if (!type.Equals(log.AcctionType))
                    {
                        continue;
                    }
                    count++;
                }
            }
            return count;
        }

        /// <summary>
        /// This is the month-wide form of GetUserNumber, and within this class only
        /// SumNewUserNumber calls it.
        /// </summary>
        private int GetSumUserNumber(string type)
        {
            int count = 0;
            foreach (BossLog log in this.bossLogs)
            {
                if (log.Month == this.month)
                {
                    if (!type.Equals(log.AcctionType))
                    {
                        continue;
                    }
                    count++;
                }
            }
            return count;
        }

        public int DayNewUserNumber
        {
            get
            {
                return this.GetUserNumber("新增");
            }
        }

        public int SumNewUserNumber
        {
            get
            {
                return this.GetSumUserNumber("新增");
            }
        }

        public int LossUserNumber
        {
            get
            {
                return this.GetUserNumber("流失");
            }
        }

        public int ComebackUserNumber
        {
            get
            {
                return this.GetUserNumber("回流");
            }
        }

        /// <summary>
        /// A detail is counted at most once, even when types repeats a value, because break leaves
        /// the inner loop after the first match. With types {"其他费", "手续费"}, a detail whose
        /// IncomeType is "手续费" is added once, and one with a null IncomeType matches nothing.
        /// </summary>
        public decimal GetFee(string[] types)
        {
            decimal sum = 0M;
            foreach (AccrualIncomeDetail detail in this.incomeInfos)
            {
                if ((detail.Month == this.month) && (detail.Day == this.day))
                {
                    foreach (string type in types)
                    {
                        if (type.Equals(detail.IncomeType))
                        {
                            sum += detail.Income;
                            break;
                        }
                    }
                }
            }
            return sum;
        }

        public decimal UseFee
        {
            get
            {
                return this.GetFee(new string[] { "使用费" });
            }
        }

        public decimal ChuZhuangFee
        {
            get
            {
                return this.GetFee(new string[] { "初装费" });
            }
        }

        public decimal OtherFee
        {
            get
            {
                return this.GetFee(new string[] { "其他费", "手续费" });
            }
        }

        /// <summary>
        /// Sums the day's details of type "当期平均使用费", which InsertDayReport writes as
        /// AccrualShiYongIncome.
        /// </summary>
        public decimal RMB
        {
            get
            {
                return this.GetFee(new string[] { "当期平均使用费" });
            }
        }
    }
}
