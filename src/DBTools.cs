namespace AccrualAccountingReport
{
    using Npgsql;
    using System;

    /// <summary>
    /// One connection to the head-office BI database.
    /// </summary>
    public class DBTools : IDisposable
    {
        private NpgsqlConnection connection;

        public DBTools(string conStr)
        {
            this.connection = new NpgsqlConnection(conStr);
        }

        /// <summary>
        /// Opens the connection; throws when the database can't be reached.
        /// </summary>
        public void CheckLink()
        {
            this.connection.Open();
        }

        public void DoCmd(string sqlCmd)
        {
            using (NpgsqlCommand command = new NpgsqlCommand(sqlCmd, this.connection))
            {
                command.ExecuteNonQuery();
            }
        }

        public void Dispose()
        {
            this.connection.Dispose();
        }
    }
}
