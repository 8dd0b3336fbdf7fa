using System;
using System.Data;
using Npgsql;
using Obrefen.UAT.BusinessObjects;
using Obrefen.UAT.ServerCore;

namespace Obrefen.UAT.UATDataManager
{
    /// <summary>
    /// A data set holding the named tables of the UAT database, each with its columns
    /// and primary key and no rows, for the queries of CUATDatabase to fill.
    /// </summary>
    public class CUATDataSet : IDisposable
    {
        private DataSet dataSet;
        private enErrorCodes state = enErrorCodes.Success;

        public CUATDataSet(string[] tableNames)
        {
            dataSet = new DataSet();
            try
            {
                string dbConnection = new CUATConfig().GetDBConnectionString();
                foreach (string tableName in tableNames)
                {
                    using (NpgsqlDataAdapter adapter = new NpgsqlDataAdapter("SELECT * FROM " + tableName, dbConnection))
                    {
                        adapter.FillSchema(dataSet, SchemaType.Source, tableName);
                    }
                }
            }
            catch (Exception)
            {
                state = enErrorCodes.UAT_DATABASE_ERROR;
            }
        }

        public enErrorCodes GetDataSet(ref DataSet ds)
        {
            ds = dataSet;
            return state;
        }

        public void Dispose()
        {
            if (dataSet != null)
            {
                dataSet.Dispose();
                dataSet = null;
            }
        }
    }
}
