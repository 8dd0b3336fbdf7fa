using System;
using System.Data;
using System.Diagnostics;
using System.Text;
using Npgsql;

namespace Obrefen.UAT.UATDataManager
{
    /// <summary>
    /// Runs the ServerCore's SQL on the UAT database (PostgreSQL through Npgsql).
    /// The statements are Access SQL: their date literals #...# are turned into quoted literals.
    /// </summary>
    public class CUATDatabase
    {
        /// <summary>
        /// Runs the statement and fills the named table of the data set with what it returns.
        /// </summary>
        /// <returns>0 on success</returns>
        public int ExecuteQuery(string dbConnection, string sql, string tableName, ref DataSet dataSet)
        {
            try
            {
                using (NpgsqlDataAdapter adapter = new NpgsqlDataAdapter(ToPostgreSql(sql), dbConnection))
                {
                    adapter.Fill(dataSet, tableName);
                }
                return 0;
            }
            catch (Exception e)
            {
                Trace.WriteLine(e.Message);
                return 1;
            }
        }

        /// <summary>
        /// Runs the statement; given an empty one, writes the new, changed and deleted rows
        /// of the named table back to the database.
        /// </summary>
        /// <returns>0 on success</returns>
        public int ExecuteNonQuery(string dbConnection, string sql, string tableName, ref DataSet dataSet)
        {
            try
            {
                if (sql == null || sql == "")
                {
                    using (NpgsqlDataAdapter adapter = new NpgsqlDataAdapter("SELECT * FROM " + tableName, dbConnection))
                    using (NpgsqlCommandBuilder builder = new NpgsqlCommandBuilder(adapter))
                    {
                        adapter.Update(dataSet, tableName);
                    }
                    return 0;
                }
                using (NpgsqlConnection connection = new NpgsqlConnection(dbConnection))
                using (NpgsqlCommand command = new NpgsqlCommand(ToPostgreSql(sql), connection))
                {
                    connection.Open();
                    command.ExecuteNonQuery();
                }
                return 0;
            }
            catch (Exception e)
            {
                Trace.WriteLine(e.Message);
                return 1;
            }
        }

        /// <summary>
        /// Turns the Access date literals #...# outside quoted strings into quoted literals.
        /// The narrow no-break space that en-US puts before AM and PM becomes a plain space.
        /// </summary>
        internal static string ToPostgreSql(string sql)
        {
            StringBuilder result = new StringBuilder(sql.Length);
            bool inString = false;
            bool inDate = false;
            foreach (char c in sql)
            {
                if (c == '\'' && !inDate)
                {
                    inString = !inString;
                }
                if (c == '#' && !inString)
                {
                    inDate = !inDate;
                    result.Append('\'');
                }
                else
                {
                    result.Append(inDate && c == '\u202F' ? ' ' : c);
                }
            }
            return result.ToString();
        }
    }
}
