// Stand-in for Microsoft.Practices.EnterpriseLibrary.Data (Enterprise Library's data access block), which no
// package registry here serves. It holds only what BrokerageDetails.aspx.cs calls, and hands on to Npgsql:
// a stored procedure is a PostgreSQL function of the same name.
using System;
using System.Data;
using System.Linq;
using Npgsql;

namespace Microsoft.Practices.EnterpriseLibrary.Data
{
    public static class DatabaseFactory
    {
        /// <summary>A Database over the given connection string (the page passes true: it is a connection string, not a name).</summary>
        public static Database CreateDatabase(string connectionString, bool isConnectionString)
        {
            return new Database(connectionString);
        }
    }

    public class Database
    {
        private readonly string connectionString;

        public Database(string connectionString)
        {
            this.connectionString = connectionString;
        }

        /// <summary>Calls the function with the values in their order (null as DBNull) and returns its rows.</summary>
        public DataSet ExecuteDataSet(string storedProcedureName, params object[] parameterValues)
        {
            // Values bind by position with no check. Enterprise Library instead discovers the
            // procedure's parameters and throws when the count differs.
            string arguments = string.Join(", ", parameterValues.Select((value, index) => "@p" + index));
            using (NpgsqlConnection connection = new NpgsqlConnection(connectionString))
            using (NpgsqlCommand command = new NpgsqlCommand("SELECT * FROM " + storedProcedureName + "(" + arguments + ")", connection))
            using (NpgsqlDataAdapter adapter = new NpgsqlDataAdapter(command))
            {
                for (int index = 0; index < parameterValues.Length; index++)
                {
                    command.Parameters.AddWithValue("p" + index, parameterValues[index] ?? DBNull.Value);
                }
                DataSet dataSet = new DataSet();
                adapter.Fill(dataSet);
                return dataSet;
            }
        }
    }
}
