namespace AccrualAccountingReport
{
    using Npgsql;
    using System.Configuration;
    using System.Data;

    /// <summary>
    /// Reads the company database, whose connection string is the ConnectionString app setting.
    /// </summary>
    public class Tools
    {
        public static DataSet GetDataSet(string sqlCmd, string tableName)
        {
            DataSet dataSet = new DataSet();
            using (NpgsqlDataAdapter adapter = new NpgsqlDataAdapter(sqlCmd, ConfigurationSettings.AppSettings["ConnectionString"]))
            {
                adapter.Fill(dataSet, tableName);
            }
            return dataSet;
        }
    }
}
