/*
 * Reads and writes NON_CONSUMABLE_COST rows by building SQL text and running it through
 * CUATDatabase against a connection string read once from configuration. Each public method first
 * gets a DataSet from CUATDataSet for the table, runs its SQL into or against that DataSet, and
 * disposes the CUATDataSet on both success and failure. Reads map every row to a CNonSuppliesCost,
 * turning empty date and cost fields into DateTime.MinValue and 0.0. The update deletes all rows
 * of each printer in the input and then inserts the new rows inside one TransactionScope. Every
 * quoted string value goes through EscapeSqlValue before it is placed in the SQL.
 */
using System;
using System.Data;
using System.Globalization;
using System.Collections.Specialized;
using System.Transactions;
using Obrefen.UAT.UATDataManager;
using Obrefen.UAT.BusinessObjects;

namespace Obrefen.UAT.ServerCore
{
    /// <summary>
    /// Summary description for CNonSuppliesCostQuery.
    /// </summary>
    public class CNonSuppliesCostQuery
    {
        //DB connection string
        private string dbConnection = "";

        /// <summary>
        /// The connection string is fetched here once per instance and reused by every query this
        /// object runs.
        /// </summary>
        public CNonSuppliesCostQuery()
        {
            //Get the DB connection string.
    	    CUATConfig objUATConfig = new CUATConfig();
    	    dbConnection   = objUATConfig.GetDBConnectionString();
        }

        /// <summary>
        /// This method retrieves the Non-Supplies Cost objects of a printer from the Database.
        /// </summary>
        /// <param name="printerMacAddress"></param>
        public CNonSuppliesCostCollection GetNonSuppliesCost(string printerMacAddress)
        {
            DataSet	objDataSet	        = null;
            string	strSQL		        = null;
            string  strValue;
            // The collection is created up front, so a query that matches no rows returns an empty
            // collection, not null.
            CNonSuppliesCostCollection objCNonSuppliesCostCollection = new CNonSuppliesCostCollection();
            int		iRetVal;

            CUATDataSet	objUATDataSet = null;

            enErrorCodes enRetVal;

            try
            {
                // Fetching the DataSet of the specified Table
                string[]                strTables       = {"NON_CONSUMABLE_COST"};
                CUATDatabase            objUATDatabase  = new CUATDatabase();
                objUATDataSet                           = new CUATDataSet(strTables);
                // GetDataSet fills the DataSet that ExecuteQuery later loads; any status other
                // than UAT_SUCCESS is turned into an exception carrying that status.
                enRetVal                                = objUATDataSet.GetDataSet(ref objDataSet);
                if( enRetVal != enErrorCodes.UAT_SUCCESS )
                {
                    UATException exp    = new UATException(enRetVal,"");
                    objUATDataSet       = null;
                    throw exp;
                }
                // Even after a success status, a null DataSet is treated as a failure, because the
                // row loop below reads from it.
                if( objDataSet == null )
                {
                    UATException exp    = new UATException(enRetVal,"");
                    throw exp;
                }
	
                // Querying a single printer.
                strSQL = string.Format("SELECT * FROM {0} WHERE {1} = '{2}'", "NON_CONSUMABLE_COST", "MAC_ADDRESS", EscapeSqlValue(printerMacAddress));

                // The address goes into a quoted literal after quote doubling, so a value a'b
                // becomes WHERE MAC_ADDRESS = 'a''b'. Any non-zero return is reported as
                // DB_RETURN_ERROR.
                iRetVal = objUATDatabase.ExecuteQuery(dbConnection, strSQL, "NON_CONSUMABLE_COST", ref objDataSet); 
                if( iRetVal != 0 )
                {
                    UATException exp = new UATException(enErrorCodes.DB_RETURN_ERROR,"");
                    throw exp;
                }

                //Retrieving Data from DataSet.
                foreach( DataRow dr in objDataSet.Tables["NON_CONSUMABLE_COST"].Rows )
                {
                    CNonSuppliesCost objCNonSuppliesCost = new CNonSuppliesCost();
                    objCNonSuppliesCost.MacAddress = dr["MAC_ADDRESS"].ToString();
                    objCNonSuppliesCost.CostName = dr["NC_COST_NAME"].ToString();
                    // Convert.ToDateTime without a culture parses with the current thread culture;
                    // a blank field becomes DateTime.MinValue instead of throwing.
                    strValue = dr["NC_INCURRED_DATE"].ToString();
                    if( strValue!="")
                        objCNonSuppliesCost.IncurredDate = Convert.ToDateTime(strValue);
                    else
                        objCNonSuppliesCost.IncurredDate = DateTime.MinValue;

                    // A blank cost becomes 0.0, so a missing value cannot be told apart from a
                    // real zero cost.
                    strValue = dr["NC_COST"].ToString();
                    if( strValue != "")
                        objCNonSuppliesCost.Cost = Convert.ToDouble(strValue); 
                    else
                        objCNonSuppliesCost.Cost = 0.0;
                    
                    objCNonSuppliesCostCollection.Add(objCNonSuppliesCost);
                }
                // The success path disposes the helper itself, because the catch block below only
                // runs on failure.
                objUATDataSet.Dispose();
                objUATDataSet = null;
            
            }
            catch
            {
                // Cleanup happens before the bare throw, which rethrows the original exception
                // with its stack trace.
                if( objUATDataSet != null )
                {
                    objUATDataSet.Dispose();
                    objUATDataSet = null;
                }
                throw;
            }
            return objCNonSuppliesCostCollection;
        }

        /// <summary>
        /// This method returns the CNonSuppliesCostCollection. 
        /// </summary>
        /// <param name="printerMacAddresses"></param>
        /// <param name="startDate"></param>
        /// <param name="endDate"></param>
        public CNonSuppliesCostCollection GetNonSuppliesCost(StringCollection printerMacAddresses, DateTime startDate, DateTime endDate)
        {
            DataSet	dsNonSuppliesCost = null;
            string	strSQL		= null;
            string	strValue	= null;
            string  strWhereClause = "";
            int		iRetVal;
            CNonSuppliesCostCollection objCNonSuppliesCostCollection = new CNonSuppliesCostCollection();

            string strStartDate             = null;
            string strEndDate               = null;
            CultureInfo culture;

            CUATDataSet	objCUATDataSet = null;

            enErrorCodes enRetVal;
            // An empty address list returns an empty collection at once and runs no query.
            if (printerMacAddresses.Count == 0)
                return objCNonSuppliesCostCollection;
	
            try
            {
                // Fetching the DataSet of the specified Table
                string[] strTables = {"NON_CONSUMABLE_COST"};
                CUATDatabase objUATDatabase = new CUATDatabase();
                objCUATDataSet = new CUATDataSet(strTables);
                culture = new CultureInfo("en-US", false);
                enRetVal = objCUATDataSet.GetDataSet(ref dsNonSuppliesCost);
                if (enRetVal!=enErrorCodes.UAT_SUCCESS)
                {
                    UATException exp = new UATException(enRetVal, "");
                    objCUATDataSet = null;
                    throw exp;
                }
                if (dsNonSuppliesCost == null)
                {
                    UATException exp = new UATException(enRetVal,"");
                    throw exp;
                }

                // Each address becomes an OR term; for the addresses A and b'c the clause is
                // (MAC_ADDRESS='A') OR (MAC_ADDRESS='b''c').
                foreach( string strProdName in printerMacAddresses )
                {
                    if( strWhereClause=="" )
                        strWhereClause = "(MAC_ADDRESS='" + EscapeSqlValue(strProdName) + "')";
                    else
                        strWhereClause = strWhereClause + " OR (MAC_ADDRESS='" + EscapeSqlValue(strProdName) + "')";
                }

                
                // The time of day in endDate is dropped and replaced by 11:59:59 PM, so rows from
                // any time on the last day fall inside the range. For example, month M, day D and
                // year Y give M/D/Y 11:59:59 PM.
                strEndDate = Convert.ToString( endDate.Date.Month ) + "/" +
                    Convert.ToString( endDate.Date.Day ) + "/" +
                    Convert.ToString( endDate.Date.Year ) + " 11:59:59 PM";

                // The start bound is the start of its day, so the range covers whole days from the
                // start date through the end date.
                strStartDate = Convert.ToString( startDate.Date.Month ) + "/" +
                    Convert.ToString( startDate.Date.Day ) + "/" +
                    Convert.ToString( startDate.Date.Year ) + " 00:00:00 AM";

                // Querying the Non-Supplies Costs of the printers within the dates.
                strSQL = "NC_INCURRED_DATE BETWEEN #" + strStartDate + "# AND #" + strEndDate + "#";
                // The result has the form SELECT * FROM NON_CONSUMABLE_COST WHERE (address terms)
                // AND (NC_INCURRED_DATE BETWEEN #start# AND #end#), with dates written as
                // #-delimited literals.
                strSQL = string.Format("SELECT * FROM {0} WHERE ({1}) AND ({2})", "NON_CONSUMABLE_COST", strWhereClause, strSQL);

                iRetVal = objUATDatabase.ExecuteQuery(dbConnection, strSQL, "NON_CONSUMABLE_COST", ref dsNonSuppliesCost); 
                if (iRetVal != 0)
                {
                    UATException exp = new UATException(enErrorCodes.DB_RETURN_ERROR, "");
                    throw exp;
                }
	
                //Retrieving Data from DataSet.
                foreach( DataRow dr in dsNonSuppliesCost.Tables["NON_CONSUMABLE_COST"].Rows )
                {
                    // Rows are mapped exactly as in the single-printer query, with the same
                    // blank-field defaults.
                    CNonSuppliesCost objCNonSuppliesCost = new CNonSuppliesCost();
                    objCNonSuppliesCost.MacAddress = dr["MAC_ADDRESS"].ToString();
                    objCNonSuppliesCost.CostName = dr["NC_COST_NAME"].ToString();
                    strValue = dr["NC_INCURRED_DATE"].ToString();
                    if( strValue != "" )
                        objCNonSuppliesCost.IncurredDate = Convert.ToDateTime(strValue);
                    else
                        objCNonSuppliesCost.IncurredDate = DateTime.MinValue;
                    
                    strValue = dr["NC_COST"].ToString();
                    if( strValue != "")
                        objCNonSuppliesCost.Cost = Convert.ToDouble(strValue); 
                    else
                        objCNonSuppliesCost.Cost = 0.0;
                    objCNonSuppliesCostCollection.Add(objCNonSuppliesCost);
                }
                objCUATDataSet.Dispose();
                objCUATDataSet = null;
             
                return objCNonSuppliesCostCollection;
            }
            catch
            {
                // On failure the helper is disposed here and the original exception is rethrown
                // unchanged.
                if (objCUATDataSet!=null)
                {
                    objCUATDataSet.Dispose();
                    objCUATDataSet = null;
                } 
                throw;
            }
        }

        /// <summary>
        /// This method updates the Non-Supplies cost from the given CNonSuppliesCostCollection
        /// </summary>
        /// <param name="nonSuppliesCostCollection"></param>
        public void  UpdateNonSuppliesCost(CNonSuppliesCostCollection nonSuppliesCostCollection)
        {
            string	strSQL		    = null;
            string	strSQLDelete    = null;
            DataSet	objDataSet	    = null;
            int		iRetVal;

            CUATDataSet	objUATDataSet = null;
            TransactionScope objTransaction = null;

            enErrorCodes enRetVal;
            try
            {
                // Fetching the DataSet of the specified Table
                string[] strTables = {"NON_CONSUMABLE_COST"};
                CUATDatabase objUATDatabase = new CUATDatabase();
                objUATDataSet = new CUATDataSet(strTables);
                // The update uses the same DataSet setup as the reads, and ExecuteNonQuery
                // receives that DataSet by reference.
                enRetVal = objUATDataSet.GetDataSet(ref objDataSet);
                if (enRetVal!=enErrorCodes.UAT_SUCCESS)
                {
                    UATException exp = new UATException(enRetVal,"");
                    objUATDataSet=null;
                    throw exp;
                }
                if (objDataSet == null)
                {
                    UATException exp = new UATException(enRetVal,"");
                    throw exp;
                }

                UATException expRetVal;

                //Delete the existing records of each printer in the collection and store the new ones, all or nothing.
                objTransaction = new TransactionScope();
                StringCollection objPrinterMacAddresses = null;
                // Addresses are collected without duplicates, so each printer's old rows are
                // deleted once, however many entries it has in the input.
                objPrinterMacAddresses = new StringCollection();

                foreach( CNonSuppliesCost objCNonSuppliesCost in nonSuppliesCostCollection )
                {
                    if( false == objPrinterMacAddresses.Contains( objCNonSuppliesCost.MacAddress ) )
                    {
                        objPrinterMacAddresses.Add( objCNonSuppliesCost.MacAddress );
                    }
                }

                // All deletes run before any insert; doing the deletes in between would wipe out
                // rows already inserted for the same printer.
                foreach( string strPrinterMacAddress in objPrinterMacAddresses )
                {
                    strSQLDelete = string.Format("DELETE FROM {0} WHERE {1} = '{2}'", "NON_CONSUMABLE_COST", "MAC_ADDRESS", EscapeSqlValue(strPrinterMacAddress));
                    iRetVal = objUATDatabase.ExecuteNonQuery(dbConnection, strSQLDelete, "NON_CONSUMABLE_COST", ref objDataSet); 
                    if( iRetVal != 0 )
                    {
                        expRetVal = new UATException(enErrorCodes.DB_RETURN_ERROR, "");
                        throw expRetVal;
                    }
                }


                string  strCost = null;
                string  strIncurredDate = null;
                CultureInfo culture             = new CultureInfo("en-US", false);
                foreach( CNonSuppliesCost objCNonSuppliesCost in nonSuppliesCostCollection )
                {
                    // Entries with a null or empty CostName are not inserted, but their printer's
                    // rows were still deleted above, so such an entry just clears that printer's
                    // costs.
                    if( objCNonSuppliesCost.CostName != null && objCNonSuppliesCost.CostName != "" )
                    {
                        // Formatting with en-US keeps the decimal point a period, so 12.5 is
                        // written as 12.5 and the cost can stay unquoted in the SQL.
                        strCost = objCNonSuppliesCost.Cost.ToString(culture);
                        // The d format in en-US writes the date as M/d/yyyy without a time, and
                        // the INSERT wraps it in # delimiters.
                        strIncurredDate = objCNonSuppliesCost.IncurredDate.ToString( "d", culture );

                        strSQL = string.Format("INSERT INTO {0} ({1}, {2}, {3}, {4}) VALUES ('{5}', '{6}', {7}, #{8}#);", 
                            "NON_CONSUMABLE_COST", "MAC_ADDRESS", "NC_COST_NAME", 
                            "NC_COST", "NC_INCURRED_DATE", 
                            EscapeSqlValue(objCNonSuppliesCost.MacAddress), 
                            EscapeSqlValue(objCNonSuppliesCost.CostName), strCost, strIncurredDate); 

                        iRetVal = objUATDatabase.ExecuteNonQuery(dbConnection, strSQL, "NON_CONSUMABLE_COST", ref objDataSet); 
                        if (iRetVal != 0)
                        {
                            expRetVal = new UATException(enErrorCodes.DB_RETURN_ERROR, "");
                            throw expRetVal;
                        }
                    }
                }
                // Complete followed by Dispose commits the scope; if an exception is thrown first,
                // Complete never runs.
                objTransaction.Complete();
                objTransaction.Dispose();

                objUATDataSet.Dispose();
                objUATDataSet = null;
            
            }
            catch
            {
                // Disposing a scope that was never completed rolls back the work enlisted in it,
                // so the deletes and inserts stand or fall together.
                if (objTransaction != null)
                {
                    objTransaction.Dispose();
                }
                if (objUATDataSet != null)
                {
                    objUATDataSet.Dispose();
                    objUATDataSet = null;
                }
                throw;
            }
        }

        /// <summary>
        /// Doubles the single quotes of a value placed inside a quoted SQL literal.
        /// </summary>
        /// <param name="value"></param>
        private static string EscapeSqlValue(string value)
        {
            // Null is passed through unchanged; otherwise every single quote is doubled, so a'b
            // becomes a''b.
            if( value == null )
                return null;
            return value.Replace("'", "''");
        }

    }

}
