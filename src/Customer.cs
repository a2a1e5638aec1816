/*
 * Holds one customer record for an accrual report: identity and state strings, a service end date
 * and money amounts. From rmb, money, productMonthFee and priceAdjust it derives per-month accrued
 * amounts M1 to M24 and a remainder Mx. A static constructor reads the IsSupportBossAccount
 * setting once, and that switch decides whether Rmb adds BossRmb. CheckFee caches the monthly
 * share on the first nonzero result, so money, rmb, productMonthFee and priceAdjust should be set
 * before any M property is read; later changes to them leave the cached share unchanged.
 */
using System;
using System.Configuration;

namespace AccrualAccountingReport
{
    public class Customer
    {
        /// <summary>
        /// Stays false when the setting is absent or empty; read by the Rmb getter only.
        /// </summary>
        private static bool IsSupportBossAccount = false;

        /// <summary>
        /// Built with the parameterless constructor, so its strings are null and its numbers zero;
        /// with money at 0 every M property returns 0.
        /// </summary>
        public static Customer NullCustomer = new Customer();

        private string customerId;
        private string effectiveState;
        private string lifeCycle;
        private string serviceState;
        private string auditingState;
        private string type;
        private string typeCriterion;
        private string division;
        private string product;
        private string shequ;
        private string serviceHall;
        private DateTime serviceEnd;
        private double money;
        private double bossMoney;
        private double bossRmb;
        private double rmb;
        private double realRmb;
        private double productMonthFee;
        private double priceAdjust;

        static Customer()
        {
            // Runs once, when the type is first used, so later edits to the setting have no effect
            // until the application restarts.
            string param = ConfigurationSettings.AppSettings["IsSupportBossAccount"];
            if (!string.IsNullOrEmpty(param))
            {
                // bool.Parse accepts only "true" or "false" (any case, surrounding whitespace
                // allowed); any other value throws here and surfaces as a
                // TypeInitializationException on first use of Customer.
                IsSupportBossAccount = bool.Parse(param);
            }
        }

        public string CustomerId
        {
            get
            {
                return customerId;
            }
            set
            {
                customerId = value;
            }
        }

        public string EffectiveState
        {
            get
            {
                return effectiveState;
            }
            set
            {
                effectiveState = value;
            }
        }

        public string LifeCycle
        {
            get
            {
                return lifeCycle;
            }
            set
            {
                lifeCycle = value;
            }
        }

        public string ServiceState
        {
            get
            {
                return serviceState;
            }
            set
            {
                serviceState = value;
            }
        }

        public string AuditingState
        {
            get
            {
                return auditingState;
            }
            set
            {
                auditingState = value;
            }
        }

        public string Type
        {
            get
            {
                return type;
            }
            set
            {
                type = value;
            }
        }

        public string TypeCriterion {
            get {
                return typeCriterion;
            }
            set {
                typeCriterion = value;
            }
        }

        public string Division
        {
            get
            {
                return division;
            }
            set
            {
                division = value;
            }
        }

        public string Product
        {
            get
            {
                return product;
            }
            set
            {
                product = value;
            }
        }

        public string Shequ
        {
            get
            {
                return shequ;
            }
            set
            {
                shequ = value;
            }
        }

        public string ServiceHall
        {
            get
            {
                return serviceHall;
            }
            set
            {
                serviceHall = value;
            }
        }

        public DateTime ServiceEnd
        {
            get
            {
                return serviceEnd;
            }
            set
            {
                serviceEnd = value;
            }
        }

        /// <summary>
        /// Year, Month and Day are read from serviceEnd; an unset date gives year 1, month 1, day
        /// 1.
        /// </summary>
        public int Year
        {
            get
            {
                return serviceEnd.Year;
            }
        }

        public int Month
        {
            get
            {
                return serviceEnd.Month;
            }
        }

        public int Day
        {
            get
            {
                return serviceEnd.Day;
            }
        }

        public double Money
        {
            get
            {
                return money;
            }
            set
            {
                money = value;
            }
        }

        public double BossMoney {
            get { return bossMoney; }
            set { bossMoney = value; }
        }

        public double BossRmb {
            get { return bossRmb; }
            set { bossRmb = value; }
        }

        /// <summary>
        /// The getter may differ from what was set: with the switch on, setting 100 while BossRmb
        /// is 20 reads back as 120. The setter stores only the base amount.
        /// </summary>
        public double Rmb
        {
            get
            {
                return IsSupportBossAccount ? rmb + BossRmb : rmb;
            }
            set
            {
                rmb = value;
            }
        }

        public double RealRmb
        {
            get
            {
                // Unlike Rmb, this always adds BossRmb, whatever IsSupportBossAccount holds.
                return realRmb + BossRmb;
            }
            set
            {
                realRmb = value;
            }
        }

        public double ProductMonthFee
        {
            get
            {
                return productMonthFee;
            }
            set
            {
                productMonthFee = value;
            }
        }

        public double PriceAdjust {
            get
            {
                return priceAdjust;
            }
            set
            {
                priceAdjust = value;
            }
        }

        /// <summary>
        /// Zero means not yet computed; a share that really is 0, such as when rmb is 0, is simply
        /// recomputed on every call.
        /// </summary>
        private double oneMonthRmb = 0;

        /// <summary>
        /// Returns 0 when money is not positive or cannot cover index months of the adjusted fee.
        /// Otherwise it returns the monthly share, rmb / money * productMonthFee * priceAdjust,
        /// rounded to 2 places. Example: rmb 1200, money 1500, fee 100, adjust 1 gives 80.00. M15
        /// passes because 1500 - 1500 is not below 0, while M16 fails because 1500 - 1600 &lt; 0
        /// and returns 0. It reads the rmb field, not the Rmb property, so BossRmb never enters the
        /// share.
        /// </summary>
        private double CheckFee(int index) {
            // The left test runs first, so a zero money never reaches the division below. With
            // priceAdjust or productMonthFee at 0, the right test never fails for positive money,
            // and the share comes out 0.
            if (money <= 0 || (money - productMonthFee * priceAdjust * index < 0))
                return 0;
            // The share does not depend on index, so one value serves all 24 months once it is
            // computed.
            if (oneMonthRmb == 0)
                oneMonthRmb = Math.Round(rmb / money * productMonthFee * priceAdjust , 2);
            return oneMonthRmb;
        }

        /// <summary>
        /// Each M property passes its own month number, so a month is nonzero only while money
        /// covers that many adjusted fees.
        /// </summary>
        public double M1
        {
            get
            {
                return CheckFee(1);
            }
        }

        public double M2
        {
            get
            {
                return CheckFee(2);
            }
        }

        public double M3
        {
            get
            {
                return CheckFee(3);
            }
        }

        public double M4
        {
            get
            {
                return CheckFee(4);
            }
        }

        public double M5
        {
            get
            {
                return CheckFee(5);
            }
        }

        public double M6
        {
            get
            {
                return CheckFee(6);
            }
        }

        public double M7
        {
            get
            {
                return CheckFee(7);
            }
        }

        public double M8
        {
            get
            {
                return CheckFee(8);
            }
        }

        public double M9
        {
            get
            {
                return CheckFee(9);
            }
        }

        public double M10
        {
            get
            {
                return CheckFee(10);
            }
        }

        public double M11
        {
            get
            {
                return CheckFee(11);
            }
        }

        public double M12
        {
            get
            {
                return CheckFee(12);
            }
        }

        public double M13
        {
            get
            {
                return CheckFee(13);
            }
        }

        public double M14
        {
            get
            {
                return CheckFee(14);
            }
        }

        public double M15
        {
            get
            {
                return CheckFee(15);
            }
        }

        public double M16
        {
            get
            {
                return CheckFee(16);
            }
        }

        public double M17
        {
            get
            {
                return CheckFee(17);
            }
        }

        public double M18
        {
            get
            {
                return CheckFee(18);
            }
        }

        public double M19
        {
            get
            {
                return CheckFee(19);
            }
        }

        public double M20
        {
            get
            {
                return CheckFee(20);
            }
        }

        public double M21
        {
            get
            {
                return CheckFee(21);
            }
        }

        public double M22
        {
            get
            {
                return CheckFee(22);
            }
        }

        public double M23
        {
            get
            {
                return CheckFee(23);
            }
        }

        /// <summary>
        /// Month 24 is the last one checked individually; anything money covers beyond it is
        /// gathered into Mx.
        /// </summary>
        public double M24
        {
            get
            {
                return CheckFee(24);
            }
        }

        /// <summary>
        /// Mx reads the fields directly and bypasses oneMonthRmb, so it reflects current values
        /// even after the cache is filled.
        /// </summary>
        public double Mx
        {
            get
            {
                // Remainder after 24 months: only when money still exceeds 24 months of adjusted
                // fee, rmb minus 24 monthly shares, rounded to 2 places; otherwise 0. Example: rmb
                // 3000, money 3000, fee 100, adjust 1 gives 3000 - 2400 = 600.00. This uses the
                // unrounded monthly share, so it may differ by cents from rmb minus the sum of
                // M1..M24.
                return Math.Round(money - productMonthFee * priceAdjust * 24 > 0 ? rmb - 24 * (rmb / money * productMonthFee * priceAdjust) : 0, 2);
            }
        }
    }
}
