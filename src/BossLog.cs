/*
 * Holds one log row with the Customer it belongs to, and exposes 0/1 flags that a report can sum
 * to count actions of each type for the day or the month. Setting UserId resolves Customer through
 * CustomerFactory.Get, so CustomerFactory.Init must have run first. Division and UserType are read
 * through that customer. An id missing from the customer cache gets Customer.NullCustomer.
 */
namespace AccrualAccountingReport
{
    using System;

    public class BossLog
    {
        private string acction;
        private string acctionType;
        private string auditingXid;
        private Customer customer;
        private string description;
        private string dest;
        private string serviceHall;
        private DateTime shouLiTime;
        private string source;
        private double totalIncome;
        private string userId;

        internal Customer Customer
        {
            get
            {
                return this.customer;
            }
            set
            {
                this.customer = value;
            }
        }

        public string Division
        {
            get
            {
                return this.customer.Division;
            }
        }

        /// <summary>
        /// The setter also replaces Customer, so a Customer assigned earlier is overwritten. The id
        /// must match the lower-cased cache keys, which BossLogFactory ensures by lower-casing it
        /// first.
        /// </summary>
        public string UserId
        {
            get
            {
                return this.userId;
            }
            set
            {
                this.userId = value;
                this.customer = CustomerFactory.Get(value);
            }
        }

        public string UserType
        {
            get
            {
                return this.customer.TypeCriterion;
            }
        }

        public string Acction
        {
            get
            {
                return this.acction;
            }
            set
            {
                this.acction = value;
            }
        }

        public string AcctionType
        {
            get
            {
                return this.acctionType;
            }
            set
            {
                this.acctionType = value;
            }
        }

        public string Description
        {
            get
            {
                return this.description;
            }
            set
            {
                this.description = value;
            }
        }

        /// <summary>
        /// Each Today flag is 1 only when AcctionType equals its literal and ShouLiTime falls in
        /// IsToday's window, so summing a flag over all logs gives that day's count. The &amp;
        /// evaluates both sides, which changes nothing here because neither side has side effects.
        /// </summary>
        public int TodayNewUser
        {
            get
            {
                return ("新增".Equals(this.acctionType) & this.IsToday) ? 1 : 0;
            }
        }

        public int TodayLossUser
        {
            get
            {
                return ("流失".Equals(this.acctionType) & this.IsToday) ? 1 : 0;
            }
        }

        public int TodayBackUser
        {
            get
            {
                return ("回流".Equals(this.acctionType) & this.IsToday) ? 1 : 0;
            }
        }

        /// <summary>
        /// The Month flags ignore the time and rely on the loaded logs covering one month only,
        /// which holds because EmailReport passes BossLogFactory.Init the range from the month's
        /// start to its end or to now.
        /// </summary>
        public int MonthNewUser
        {
            get
            {
                return "新增".Equals(this.acctionType) ? 1 : 0;
            }
        }

        public int MonthLossUser
        {
            get
            {
                return "流失".Equals(this.acctionType) ? 1 : 0;
            }
        }

        public int MonthBackUser
        {
            get
            {
                return "回流".Equals(this.acctionType) ? 1 : 0;
            }
        }

        public DateTime ShouLiTime
        {
            get
            {
                return this.shouLiTime;
            }
            set
            {
                this.shouLiTime = value;
            }
        }

        /// <summary>
        /// The window is yesterday's calendar day, matching reports that cover the day before the
        /// run. At 09:00 on the 3rd, dayStart is 00:00 on the 2nd and dayEnd is 00:00 on the 3rd,
        /// and the end is excluded. The result depends on when the property is read.
        /// </summary>
        public bool IsToday
        {
            get
            {
                DateTime yesterday = DateTime.Now.AddDays(-1.0);
                DateTime dayStart = new DateTime(yesterday.Year, yesterday.Month, yesterday.Day);
                DateTime dayEnd = dayStart.AddDays(1.0);
                return (this.shouLiTime >= dayStart) && (this.shouLiTime < dayEnd);
            }
        }

        public int Year
        {
            get
            {
                return this.shouLiTime.Year;
            }
        }

        /// <summary>
        /// Month and Day leave out the year, and KPIFactory matches logs on these two values alone.
        /// </summary>
        public int Month
        {
            get
            {
                return this.shouLiTime.Month;
            }
        }

        public int Day
        {
            get
            {
                return this.shouLiTime.Day;
            }
        }

        public string AuditingXid
        {
            get
            {
                return this.auditingXid;
            }
            set
            {
                this.auditingXid = value;
            }
        }

        public string Source
        {
            get
            {
                return this.source;
            }
            set
            {
                this.source = value;
            }
        }

        public string Dest
        {
            get
            {
                return this.dest;
            }
            set
            {
                this.dest = value;
            }
        }

        public double TotalIncome
        {
            get
            {
                return this.totalIncome;
            }
            set
            {
                this.totalIncome = value;
            }
        }

        public string ServiceHall
        {
            get
            {
                return this.serviceHall;
            }
            set
            {
                this.serviceHall = value;
            }
        }
    }
}
