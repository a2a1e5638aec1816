/*
 * Caches every customer row in a static dictionary keyed by lower-cased UserId, then serves
 * lookups by id and lists filtered by division. Init must run before Get or GetData. A successful
 * Init also sets Point to the load time. Each Init replaces the dictionary, so a repeated run
 * starts from an empty cache.
 */
namespace AccrualAccountingReport
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Linq;

    public class CustomerFactory
    {
        private static Dictionary<string, Customer> dictCustomer;
        /// <summary>
        /// Point keeps this fixed default until the first successful Init. After that it holds the
        /// time of the latest complete load; a failed Init leaves it unchanged.
        /// </summary>
        private static DateTime point = new DateTime(2000, 1, 1);

        public static DateTime Point
        {
            get
            {
                return point;
            }
            set
            {
                point = value;
            }
        }

        /// <summary>
        /// A null or empty filter returns all cached customers; otherwise Division must equal
        /// filter exactly.
        /// </summary>
        public static Customer[] GetData(string filter)
        {
            if (string.IsNullOrEmpty(filter))
            {
                return dictCustomer.Values.ToArray();
            }
            List<Customer> list = new List<Customer>();
            foreach (Customer customer in dictCustomer.Values)
            {
                if (filter.Equals(customer.Division))
                {
                    list.Add(customer);
                }
            }
            return list.ToArray();
        }

        /// <summary>
        /// The lookup is case-sensitive, so callers pass lower-cased ids. An unknown id prints a
        /// console line and returns the shared Customer.NullCustomer instead of throwing. A null
        /// customerId makes ContainsKey throw ArgumentNullException.
        /// </summary>
        public static Customer Get(string customerId)
        {
            if (!dictCustomer.ContainsKey(customerId))
            {
                Console.WriteLine(customerId + " 没在客户表里！");
                return Customer.NullCustomer;
            }
            return dictCustomer[customerId];
        }

        public static void Init()
        {
            try
            {
                dictCustomer = new Dictionary<string, Customer>();
                string sqlCmd = "select * from V_Customer_User";
                DataSet dataSet = Tools.GetDataSet(sqlCmd, "xxx");
                foreach (DataRow row in dataSet.Tables["xxx"].Rows)
                {
                    Customer customer = new Customer();
                    // The key is lower-cased so that ids from logs and income rows, which are
                    // lower-cased as well, match it. Two UserIds that differ only in case collide
                    // as one key.
                    customer.CustomerId = (row["UserId"] as string).ToLower();
                    customer.Type = row["U_type"] as string;
                    customer.TypeCriterion = row["Type"] as string;
                    customer.Product = row["ProductName"] as string;
                    // Nullable numeric columns become 0.0 when DBNull. The exceptions are
                    // PriceAdjust, which becomes 1.0, and ServiceEnd, which becomes
                    // DateTime.MinValue.
                    customer.ProductMonthFee = (row["productMonthFee"] == DBNull.Value) ? 0.0 : double.Parse(row["productMonthFee"].ToString());
                    customer.Shequ = row["u_Shequ"] as string;
                    customer.ServiceHall = row["ServiceHall"] as string;
                    customer.Money = (DBNull.Value == row["Money"]) ? 0.0 : double.Parse(row["Money"].ToString());
                    customer.Rmb = (row["RMB"] == DBNull.Value) ? 0.0 : double.Parse(row["RMB"].ToString());
                    customer.RealRmb = (row["RealRMB"] == DBNull.Value) ? 0.0 : double.Parse(row["RealRmb"].ToString());
                    customer.PriceAdjust = (row["PriceAdjust"] == DBNull.Value) ? 1.0 : double.Parse(row["PriceAdjust"].ToString());
                    customer.ServiceState = row["ServiceState"] as string;
                    customer.AuditingState = row["AuditingState"] as string;
                    customer.BossMoney = (DBNull.Value == row["BossMoney"]) ? 0.0 : double.Parse(row["BossMoney"].ToString());
                    customer.BossRmb = (DBNull.Value == row["BossRmb"]) ? 0.0 : double.Parse(row["BossRmb"].ToString());
                    customer.ServiceEnd = (DBNull.Value == row["ServiceEnd"]) ? DateTime.MinValue : DateTime.Parse(row["ServiceEnd"].ToString());
                    customer.EffectiveState = row["effectiveStateType"] as string;
                    customer.LifeCycle = row["PaymentState"] as string;
                    customer.Division = row["Division"] as string;
                    // Add throws on a duplicate UserId, which fails the load.
                    dictCustomer.Add(customer.CustomerId, customer);
                }
                // Point is set only after every row has loaded, so it marks a complete cache.
                point = DateTime.Now;
            }
            catch (Exception)
            {
                // Errors are rethrown, so Run prints them and retries the whole run instead of
                // reporting from a partial cache.
                throw;
            }
        }
    }
}
