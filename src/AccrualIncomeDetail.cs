/*
 * Holds one income row, with its customer id, time, amount, type and period key. Setting
 * CustomerId also looks up the Customer through CustomerFactory.Get and keeps that reference,
 * which Division then reads. Month and Day are read from TimePoint on each call.
 */
namespace AccrualAccountingReport
{
    using System;

    /// <summary>
    /// A single income row. Its division comes from the linked Customer.
    /// </summary>
    public class AccrualIncomeDetail
    {
        /// <summary>
        /// Only the CustomerId setter assigns this, so it stays null until an id is set.
        /// </summary>
        private Customer customer;
        private string customerId;
        private decimal income;
        private string incomeType;
        private string periodKey;
        private DateTime timePoint;

        /// <summary>
        /// If CustomerId was never set the customer is null and this throws; an unknown id gets
        /// NullCustomer instead.
        /// </summary>
        public string Division
        {
            get
            {
                return this.customer.Division;
            }
        }

        public string CustomerId
        {
            get
            {
                return this.customerId;
            }
            set
            {
                this.customerId = value;
                // The lookup runs here, once per assignment, not on each Division read. If
                // CustomerFactory is loaded again later, this row keeps the Customer it got at
                // this point.
                this.customer = CustomerFactory.Get(value);
            }
        }

        public DateTime TimePoint
        {
            get
            {
                return this.timePoint;
            }
            set
            {
                this.timePoint = value;
            }
        }

        public decimal Income
        {
            get
            {
                return this.income;
            }
            set
            {
                this.income = value;
            }
        }

        public string IncomeType
        {
            get
            {
                return this.incomeType;
            }
            set
            {
                this.incomeType = value;
            }
        }

        public string PeriodKey
        {
            get
            {
                return this.periodKey;
            }
            set
            {
                this.periodKey = value;
            }
        }

        /// <summary>
        /// With a default TimePoint, Month and Day both give 1.
        /// </summary>
        public int Month
        {
            get
            {
                return this.timePoint.Month;
            }
        }

        public int Day
        {
            get
            {
                return this.timePoint.Day;
            }
        }
    }
}
