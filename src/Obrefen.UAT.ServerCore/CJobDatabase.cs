/*
 * Stores, re-prices and reads back print-job usage rows of JOB_ACC_TABLE through CUATDataSet and
 * CUATDatabase, using consumable and media names that the constructor loads from resources. When
 * jobs are downloaded, AddJobRecords reads the printer's stored rows to find the end-time window
 * already saved. It prices each new job with the CDownloadedJobRecord overload of CalculateCost,
 * saves job and new user rows, stamps the PRINTER row and may append a tab-separated .dat file.
 * UpdateUsageRecordCosts re-prices stored rows with the CUsageRecord overload and writes the costs
 * back one UPDATE at a time. The Get*UsageRecords methods build Access-style SQL with #date#
 * literals from names, groups, FormViewFilter and setSortOrder, and GetReportUsageRecords then
 * narrows the rows in memory with DataTable.Select over createTable copies. customData and
 * updateConsumableCostCollection add COST_TABLE entries for custom media found in downloaded jobs.
 */
using System;
using System.IO;
using System.Data;
using System.Resources;
using System.Reflection;
using System.Collections;
using System.Collections.Specialized;
using System.Globalization;

using Obrefen.UAT.BusinessObjects;
using Obrefen.UAT.UATDataManager;


namespace Obrefen.UAT.ServerCore
{
    /// <summary>
    /// This class contains methods used for managing the values in database.
    /// </summary>
    internal class CJobDatabase
    {
        //Variables for storing the name of the supply which is used in tables.
        private string consumableCyan;
        private string consumableMagenta;
        private string consumableYellow;
        private string consumableBlack;
        private string consumableMaintKit;

        /// <summary>
        /// Names of the standard-capacity consumables. CalculateCost matches the ink names against
        /// the start of a cost entry's name, so a longer entry name that begins with one of them
        /// still counts; the maintenance-kit name is compared as a whole name.
        /// </summary>
        private string consumableStdCyan;
        private string consumableStdMagenta;
        private string consumableStdYellow;
        private string consumableStdBlack;
        private string consumableStdMaintKit;

        /// <summary>
        /// Names of the high-capacity consumables, matched in the same way as the standard ones:
        /// the ink names as prefixes of a cost entry's name, the maintenance-kit name as a whole
        /// name.
        /// </summary>
        private string consumableHiCapCyan;
        private string consumableHiCapMagenta;
        private string consumableHiCapYellow;
        private string consumableHiCapBlack;
        private string consumableHiCapMaintKit;

        /// <summary>
        /// Connection string read once in the constructor and passed to every CUATDatabase call in
        /// this class, so every query and update made through one instance goes to the same
        /// database.
        /// </summary>
        private string dbConnection;

        /// <summary>
        /// Prefix that GetUsageSummary uses to sort records into transparency and paper; a media
        /// type that starts with this text, ignoring case, counts as transparency, and every other
        /// type counts as paper.
        /// </summary>
        private string mediaTransparency;
        
        /// <summary>
        /// Suffixes that the size strings of a downloaded job are tested against. A size ending in
        /// stdCapacity selects the standard columns and cost entries, and a size ending in
        /// hiCapacity selects the high-capacity ones.
        /// </summary>
        private string stdCapacity;
        private string hiCapacity;  

        /// <summary>
        /// mediaPaper is the media-family prefix that makes the cost matching put mediaPlain in
        /// front of a media name; both texts come from resources and are compared without regard to
        /// case.
        /// </summary>
        private string mediaPaper;
        private string mediaPlain;      
          
        /// <summary>
        /// Constructor that intializes the consumables name from the resource.
        /// </summary>
        public CJobDatabase()
        {
            // The connection string stays fixed for the life of this instance, and every query and
            // update below reuses it.
            CUATConfig uatConfig = new CUATConfig();
            dbConnection = uatConfig.GetDBConnectionString();

            //Intialize the resource manager and take the name of the consumables.
            ResourceManager UATServerCoreRM = new ResourceManager("Obrefen.UAT.ServerCore.UATServerCore", Assembly.GetExecutingAssembly());

            // ResourceManager.GetString returns null for an absent key. The matching code later
            // reads Length and calls ToLower on these fields, so every key looked up here must
            // exist in the UATServerCore resources for pricing to work.
            consumableCyan = UATServerCoreRM.GetString("CONSUMABLE_CYAN_NAME");
            consumableMagenta = UATServerCoreRM.GetString("CONSUMABLE_MAGENTA_NAME");
            consumableYellow = UATServerCoreRM.GetString("CONSUMABLE_YELLOW_NAME");
            consumableBlack = UATServerCoreRM.GetString("CONSUMABLE_BLACK_NAME");
            consumableMaintKit = UATServerCoreRM.GetString("CONSUMABLE_MAINT_KIT_NAME");

            consumableStdCyan = UATServerCoreRM.GetString("CONSUMABLE_STD_CYAN_NAME");
            consumableStdMagenta = UATServerCoreRM.GetString("CONSUMABLE_STD_MAGENTA_NAME");
            consumableStdYellow = UATServerCoreRM.GetString("CONSUMABLE_STD_YELLOW_NAME");
            consumableStdBlack = UATServerCoreRM.GetString("CONSUMABLE_STD_BLACK_NAME");
            consumableStdMaintKit = UATServerCoreRM.GetString("CONSUMABLE_STD_MAINT_KIT_NAME");

            consumableHiCapCyan = UATServerCoreRM.GetString("CONSUMABLE_HI_CAP_CYAN_NAME");
            consumableHiCapMagenta = UATServerCoreRM.GetString("CONSUMABLE_HI_CAP_MAGENTA_NAME");
            consumableHiCapYellow = UATServerCoreRM.GetString("CONSUMABLE_HI_CAP_YELLOW_NAME");
            consumableHiCapBlack = UATServerCoreRM.GetString("CONSUMABLE_HI_CAP_BLACK_NAME");
            consumableHiCapMaintKit = UATServerCoreRM.GetString("CONSUMABLE_HI_CAP_MAINT_KIT_NAME");

            mediaTransparency = UATServerCoreRM.GetString("MEDIA_TRANSPARENCY");

            // These two texts decide how a reported cartridge size is read, both when a job row is
            // built and when it is priced, so changing them changes which column and which cost
            // entry a job uses.
            stdCapacity = UATServerCoreRM.GetString("STD_CAPACITY");
            hiCapacity = UATServerCoreRM.GetString("HI_CAPACITY");

            mediaPaper = UATServerCoreRM.GetString("MEDIA_PAPER");
            mediaPlain = UATServerCoreRM.GetString("MEDIA_PLAIN");        
        }     
        
        /// <summary>
        /// This method opens a connection to the data base and inputs the records obtained from the printer
        /// into a UsageRecord table of database.
        /// </summary>
        /// <param name="printer">The printer name</param>
        /// <param name="jobRecordCollection">The collection of  to be inserted into the database.</param>
        public void AddJobRecords(CPrinter printer, CDownloadedJobRecordCollection jobRecordCollection, ref bool bDateChange)
        {
            // Passing a null layout to GetPrinterUsageRecords gives no view filter and the ORDER
            // BY JAT_END_TIME clause from setSortOrder, so the printer's stored rows come back
            // oldest first. AddJobRecordsToDatabase relies on that order to read the end-time
            // window that is already saved.
            try
            {
                // Getting the CustomCostCollection Collection
                CUsageRecordCollection usageRecordCollection = GetPrinterUsageRecords(printer.MacAddress,  null);

                // bDateChange is passed on by reference; it is reset and possibly set inside, so
                // the caller sees the result for this download.
                AddJobRecordsToDatabase(printer, jobRecordCollection, ref bDateChange, usageRecordCollection);
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// This method opens a connection to the data base and inputs the records obtained from the printer
        /// into a UsageRecord table of database.
        /// </summary>
        /// <param name="printer">The printer name</param>
        /// <param name="jobRecordCollection">The collection of  to be inserted into the database.</param>
        public void AddJobRecordsToDatabase(CPrinter printer, CDownloadedJobRecordCollection jobRecordCollection, ref bool bDateChange, CUsageRecordCollection usageRecordCollection)
        {
            // dataSet is filled by CUATDataSet.GetDataSet and then receives the loaded USERS rows.
            // The same instance is handed by reference to every ExecuteQuery and ExecuteNonQuery
            // call below.
            DataSet dataSet = null;
             
            // The cost query object supplies both the per-model capacities and the per-job cost
            // lists used by CalculateCost.
            CConsumableCostQuery consumableCostQuery = new CConsumableCostQuery();

            string sqlString;
            string sqlString1; 
            int errorCode;

            CUATDataSet uatDataSet = null;
            int index = 0;

            try
            {
                // The dataset wrapper covers the three tables this method touches: the job rows,
                // the user rows, and the printer row that receives the two dates.
                string[] dataSetTables = new String[3] { "JOB_ACC_TABLE", "USERS", "PRINTER" };

                //Open the connection
                uatDataSet = new CUATDataSet(dataSetTables);
                             
                // Initializing the database object.
                CUATDatabase database = new CUATDatabase();

                // Both bounds start at DateTime.MinValue, so with no stored rows the skip test
                // below matches only a job whose end time is exactly MinValue, and every other job
                // is inserted.
                DateTime lastJobEndDate = DateTime.MinValue;
                DateTime firstJobEndDate = DateTime.MinValue;
                // Checking whether UsageRecordCollection has any data or not.
                // If it has data storing the first and last end date in variables.
                if(usageRecordCollection != null && usageRecordCollection.Count != 0)
                {
                    // Because the stored rows are sorted ascending, index 0 holds the earliest
                    // stored end time and the last index the latest, whatever the variable names
                    // say. Jobs ending inside that closed range count as already saved. Example:
                    // stored end times T1 and T5 cause a job ending at T3 to be skipped and one
                    // ending at T6 to be inserted.
                    lastJobEndDate = usageRecordCollection[0].JAT_END_TIME;
                    firstJobEndDate =  usageRecordCollection[usageRecordCollection.Count -1].JAT_END_TIME;

                }
                //Gets an dataset which contains all the table data.
                enErrorCodes errCode = uatDataSet.GetDataSet(ref dataSet);
                // A failing GetDataSet aborts before any row is built. The wrapper reference is
                // cleared before the throw, so the catch block below finds it null and does not
                // dispose it.
                if (errCode != enErrorCodes.Success)
                {
                    UATException ex = new UATException(errCode, "");
                    uatDataSet = null;
                    throw ex;
                }
                // A success code that still leaves no dataset is also treated as an error, and the
                // exception carries that same code.
                if (dataSet == null)
                {
                    UATException uatEx = new UATException(errCode, "");
                    throw uatEx;
                }

                // All USERS rows are loaded into the dataset so that Rows.Find below can tell
                // whether a user name is already stored. DataRowCollection.Find needs a primary
                // key on the table, so the loaded USERS schema must provide one.
                sqlString = String.Format("SELECT * FROM {0};", "USERS");
                errorCode = database.ExecuteQuery(dbConnection, sqlString, "USERS", ref dataSet);
                // Any nonzero code from CUATDatabase is reported as ExecuteNonQueryFAILED,
                // whichever call produced it; the same mapping is used for every database call in
                // this class.
                if (errorCode != 0)
                {
                    UATException uatException = new UATException(enErrorCodes.ExecuteNonQueryFAILED, "");
                    throw uatException;
                }              

                // Counts only the jobs actually inserted. Skipped jobs leave it unchanged, and if
                // it stays at zero, nothing is written to the database, the printer row or the
                // .dat file.
                int updatedRecords = 0;

                // Capacities depend only on the printer model, so they are read once here. The
                // cost list is read inside the loop, because that query also takes the job's end
                // time.
                CConsumableCapacityCollection consumableCapacityCollection = consumableCostQuery.GetConsumableCapacities(printer.PrinterModel);

                //Re-intialize the flag of date change
                bDateChange = false;
               
                //This condition is to check the date change in that machine
                if (jobRecordCollection[jobRecordCollection.Count-1].EndTime < printer.LastJobDate)
                {
                    // The last element of the downloaded collection is compared with the printer's
                    // LastJobDate; if it ended earlier, the flag reports a date change. The
                    // collection must hold at least one job, since index Count-1 is read here and
                    // again for LAST_JOB_DATE.
                    bDateChange = true;
                }
                foreach (CDownloadedJobRecord jobRecord in jobRecordCollection)
                {
                    // Jobs inside the already-stored window are skipped entirely: no cost is
                    // computed and neither table gets a row for them.
                    if(jobRecord.EndTime >= lastJobEndDate && jobRecord.EndTime <= firstJobEndDate)
                    {   
                        continue;
                    }
                    
                    // The cost list is requested per job with its end time, so jobs in one
                    // download can be priced from different cost entries.
                    CConsumableCostCollection consumableCostCollection = consumableCostQuery.GetConsumablesCost(printer.PrinterModel, jobRecord.EndTime);

                    double mediaCost;
                    double totalJobCost;
                    // CalculateCost always assigns both out values. mediaCost stays zero when no
                    // media entry matches, and totalJobCost includes mediaCost only when the
                    // configuration says so for the model of the first cost entry.
                    CalculateCost(jobRecord, consumableCostCollection, consumableCapacityCollection, out mediaCost, out totalJobCost);

                    // Both rows come from the dataset's own tables, so they carry those schemas.
                    // The user row is added only when its name is new, while the job row is always
                    // added.
                    DataRow newJobAccRow = dataSet.Tables["JOB_ACC_TABLE"].NewRow();
                    DataRow newUsersRow = dataSet.Tables["USERS"].NewRow();

                    // Most values are written as strings, and the column types of JOB_ACC_TABLE
                    // decide how they are stored. CT_CONSU_NAME and JAT_MEDIA_TYPE both receive
                    // the paper type.
                    newJobAccRow["MAC_ADDRESS"] = printer.MacAddress;
                    newJobAccRow["PRINTER_MODEL"] = printer.PrinterModel;
                    newJobAccRow["CT_CONSU_NAME"] = jobRecord.PaperType;
                    newJobAccRow["JAT_PROTOCOL"] = jobRecord.Protocol;
                    newJobAccRow["USER_NAME"] = jobRecord.UserName;
                    newJobAccRow["JAT_FILE_NAME"] = jobRecord.FileName;
                    newJobAccRow["JAT_JOB_NAME"] = jobRecord.JobName;
                    newJobAccRow["JAT_HOST_NAME"] = jobRecord.HostName;
                    newJobAccRow["JAT_SHEETS_PRINTED"] = jobRecord.SheetsPrinted.ToString();
                    newJobAccRow["JAT_SIDES_PRINTED"] = jobRecord.SidesPrinted.ToString();
                    // Start and end times are written with the current culture's
                    // DateTime.ToString, while the PRINTER updates below format their dates with
                    // an en-US provider.
                    newJobAccRow["JAT_START_TIME"] = jobRecord.StartTime.ToString();
                    newJobAccRow["JAT_END_TIME"] = jobRecord.EndTime.ToString();
                    newJobAccRow["JAT_MEDIA_TYPE"] = jobRecord.PaperType;

                    // The custom type defaults to a single space. It is replaced only by a trimmed
                    // value that is neither empty nor a lone underscore; both of those count as no
                    // custom media here and in customData and CalculateCost.
                    string customMedia = " ";
                    string strCustommedia = "";
                    if (jobRecord.CustomMediaType.ToString() != null)
                    {                     
                        strCustommedia = jobRecord.CustomMediaType.ToString().Trim();
                        if (strCustommedia != "" && strCustommedia.Equals("_") == false)
                        {
                            customMedia = jobRecord.CustomMediaType.ToString().Trim();
                        }                        
                    }
                    // The single space stored for no custom media trims to empty, which sends the
                    // stored record down the plain-media path when the CUsageRecord overload of
                    // CalculateCost re-prices it.
                    newJobAccRow["JAT_CUSTOM_TYPE"] = customMedia;
                                      
                    // The paper size is stored as reported; the media matching in CalculateCost
                    // later joins it to the media or custom type with one space.
                    newJobAccRow["JAT_MEDIA_SIZE"] = jobRecord.PaperSize;             

                    // When the printer reports a cyan cartridge size, the single amount in
                    // HiCapCyanUsed is stored in the column that the size suffix selects, and the
                    // other column gets 0.0. With no size, both reported amounts are stored as
                    // they are. Magenta, yellow, black and the maintenance kit follow the same
                    // pattern.
                    if (jobRecord.CyanSize != "")
                    {
                        // index is where a suffix as long as stdCapacity starts, so the Compare
                        // checks whether the size ends with that text, ignoring case. Example: a
                        // 12-character size and a 3-character stdCapacity give index 9, so the
                        // last 3 characters are compared. A size shorter than stdCapacity gives a
                        // negative index, which string.Compare rejects with
                        // ArgumentOutOfRangeException.
                        index = jobRecord.CyanSize.Length - stdCapacity.Length;
                        if (string.Compare(jobRecord.CyanSize, index, stdCapacity, 0, stdCapacity.Length,true) == 0)
                        {
                            newJobAccRow["JAT_STD_CYAN_USED"] = jobRecord.HiCapCyanUsed.ToString();
                            newJobAccRow["JAT_HI_CAP_CYAN_USED"] = 0.0;
                        }
                        else
                        {
                            newJobAccRow["JAT_HI_CAP_CYAN_USED"] = jobRecord.HiCapCyanUsed.ToString();
                            newJobAccRow["JAT_STD_CYAN_USED"] = 0.0;
                        }
                    }
                    else
                    {
                        newJobAccRow["JAT_STD_CYAN_USED"] = jobRecord.StdCyanUsed.ToString();
                        newJobAccRow["JAT_HI_CAP_CYAN_USED"] = jobRecord.HiCapCyanUsed.ToString();
                    }
                    // Magenta follows the cyan rule: a size ending in stdCapacity sends
                    // HiCapMagentaUsed to the standard column, and any other non-empty size sends
                    // it to the high-capacity column.
                    if (jobRecord.MagentaSize != "")
                    {
                        index = jobRecord.MagentaSize.Length - stdCapacity.Length;
                        if (string.Compare(jobRecord.MagentaSize, index, stdCapacity, 0, stdCapacity.Length,true) == 0)
                        {
                            newJobAccRow["JAT_STD_MAGENTA_USED"] = jobRecord.HiCapMagentaUsed.ToString();
                            newJobAccRow["JAT_HI_CAP_MAGENTA_USED"] = 0.0;
                        }
                        else
                        {
                            newJobAccRow["JAT_HI_CAP_MAGENTA_USED"] = jobRecord.HiCapMagentaUsed.ToString();
                            newJobAccRow["JAT_STD_MAGENTA_USED"] =0.0;
                        }
                    }
                    else
                    {
                        newJobAccRow["JAT_HI_CAP_MAGENTA_USED"] = jobRecord.HiCapMagentaUsed.ToString();
                        newJobAccRow["JAT_STD_MAGENTA_USED"] = jobRecord.StdMagentaUsed.ToString();
                    }
                    // Yellow applies the same suffix test to YellowSize, again taking the amount
                    // from HiCapYellowUsed whenever a size is present.
                    if (jobRecord.YellowSize != "")
                    {
                        index = jobRecord.YellowSize.Length - stdCapacity.Length;
                        if (string.Compare(jobRecord.YellowSize, index, stdCapacity, 0, stdCapacity.Length, true) == 0)
                        {
                            newJobAccRow["JAT_STD_YELLOW_USED"] = jobRecord.HiCapYellowUsed.ToString();
                            newJobAccRow["JAT_HI_CAP_YELLOW_USED"] = 0.0;
                        }
                        else
                        {
                            newJobAccRow["JAT_HI_CAP_YELLOW_USED"] = jobRecord.HiCapYellowUsed.ToString();
                            newJobAccRow["JAT_STD_YELLOW_USED"] = 0.0;
                        }
                    }
                    else
                    {
                        newJobAccRow["JAT_HI_CAP_YELLOW_USED"] = jobRecord.HiCapYellowUsed.ToString();
                        newJobAccRow["JAT_STD_YELLOW_USED"] = jobRecord.StdYellowUsed.ToString();
                    }
                    // Black applies the same suffix test to BlackSize, taking the amount from
                    // HiCapBlackUsed whenever a size is present.
                    if (jobRecord.BlackSize != "")
                    {
                        index = jobRecord.BlackSize.Length - stdCapacity.Length ;
                        if (string.Compare(jobRecord.BlackSize, index, stdCapacity, 0, stdCapacity.Length, true) == 0)
                        {
                            newJobAccRow["JAT_STD_BLACK_USED"] = jobRecord.HiCapBlackUsed.ToString();
                            newJobAccRow["JAT_HI_CAP_BLACK_USED"] = 0.0;
                        }
                        else
                        {
                            newJobAccRow["JAT_HI_CAP_BLACK_USED"] = jobRecord.HiCapBlackUsed.ToString();
                            newJobAccRow["JAT_STD_BLACK_USED"] = 0.0;
                        }
                    }
                    else
                    {
                        newJobAccRow["JAT_HI_CAP_BLACK_USED"] = jobRecord.HiCapBlackUsed.ToString();
                        newJobAccRow["JAT_STD_BLACK_USED"] = jobRecord.StdBlackUsed.ToString();
                    }
                    // The maintenance kit takes its amount from ExtMaintenanceKitUsed whenever a
                    // size is given. Without a size, ExtMaintenanceKitUsed goes to the
                    // high-capacity column and StdMaintenanceKitUsed to the standard one.
                    if (jobRecord.MaintenanceKitSize != "")
                    {
                        index = jobRecord.MaintenanceKitSize.Length - stdCapacity.Length;
                        if (string.Compare(jobRecord.MaintenanceKitSize, index, stdCapacity, 0, stdCapacity.Length, true) == 0)
                        {
                            newJobAccRow["JAT_STD_MAINT_KIT_USED"] = jobRecord.ExtMaintenanceKitUsed.ToString();
                            newJobAccRow["JAT_HI_CAP_MAINT_KIT_USED"] = 0.0;
                        }
                        else
                        {
                            newJobAccRow["JAT_HI_CAP_MAINT_KIT_USED"] = jobRecord.ExtMaintenanceKitUsed.ToString();
                            newJobAccRow["JAT_STD_MAINT_KIT_USED"] = 0.0;
                        }
                    }
                    else
                    {
                        newJobAccRow["JAT_HI_CAP_MAINT_KIT_USED"] = jobRecord.ExtMaintenanceKitUsed.ToString();
                        newJobAccRow["JAT_STD_MAINT_KIT_USED"] = jobRecord.StdMaintenanceKitUsed.ToString();
                    }

                    // Both costs are stored as text from double.ToString in the current culture,
                    // so the decimal separator follows the server's settings.
                    newJobAccRow["JAT_MEDIA_COST"] = mediaCost.ToString();
                    newJobAccRow["JAT_TOTAL_JOB_COST"] = totalJobCost.ToString();
                  

                    // This is to avoid whether any User_Name duplication in Users Table. 
                    if(jobRecord.UserName != "" && dataSet.Tables["USERS"].Rows.Find(jobRecord.UserName) == null)
                    {                        
                        // An empty user name never creates a USERS row, and a name already
                        // present, whether loaded from the database or added earlier in this loop,
                        // is not added twice.
                        newUsersRow["USER_NAME"] = jobRecord.UserName;
                        dataSet.Tables["USERS"].Rows.Add(newUsersRow);
                    }
                                       
                    // The job row is added after its cost has been computed. A failing cost lookup
                    // therefore throws before the row reaches the table.
                    dataSet.Tables["JOB_ACC_TABLE"].Rows.Add(newJobAccRow);

                    updatedRecords++;
                }
                
                // Nothing is written when every downloaded job was skipped, and the printer's two
                // dates also stay unchanged in that case.
                if (updatedRecords > 0)
                {
                    // The USERS table holds the loaded rows plus any new ones. ExecuteNonQuery
                    // receives an empty SQL string, the table name and the dataset, and it is
                    // called whenever that table has any rows.
                    if (dataSet.Tables["USERS"].Rows.Count > 0)
                    {                        
                        errorCode = database.ExecuteNonQuery(dbConnection, "", "USERS", ref dataSet);
                        if (errorCode != 0)
                        {
                            UATException uatException = new UATException(enErrorCodes.ExecuteNonQueryFAILED, "");
                            throw uatException;
                        }                        
                    }
                    // The job rows, the two PRINTER updates and the .dat output are handled only
                    // inside this branch, in that order. A failure at any step throws before the
                    // later steps run.
                    if (dataSet.Tables["JOB_ACC_TABLE"].Rows.Count > 0)
                    {                                   
                        // To overcome CultureSensitivity problem in DataTable class
                        System.Globalization.CultureInfo provider = new CultureInfo("en-US", false);                        
                       
                        // The new job rows are saved in the same way as the user rows: an empty
                        // SQL string, the table name and the dataset.
                        errorCode = database.ExecuteNonQuery(dbConnection, "", "JOB_ACC_TABLE", ref dataSet);
                        if (errorCode != 0)
                        {
                            UATException uatException =new UATException(enErrorCodes.ExecuteNonQueryFAILED, "");
                            throw uatException;
                        }
                        sqlString = "UPDATE {0} SET {1} = #{2}# WHERE {3} = '{4}';";
                        // LAST_JOB_DATE becomes the end time of the last job in the downloaded
                        // collection, whether or not that job was skipped above. It is formatted
                        // with the en-US provider so the #...# literal reads month first whatever
                        // the server culture is, and the MAC address passes through QuoteSqlValue.
                        sqlString = String.Format(sqlString, "PRINTER", "LAST_JOB_DATE", jobRecordCollection[jobRecordCollection.Count-1].EndTime.ToString(provider), "MAC_ADDRESS", QuoteSqlValue(printer.MacAddress));

                        errorCode = database.ExecuteNonQuery(dbConnection, sqlString, "PRINTER", ref dataSet);

                        if (errorCode != 0)
                        {
                            UATException uatException = new UATException(enErrorCodes.ExecuteNonQueryFAILED, "");
                            throw uatException;
                        }
                        // update last download date
                        sqlString1 = "UPDATE {0} SET {1} = #{2}# WHERE {3} = '{4}';";
                        // LAST_DOWNLOAD_DATE is set to the server's current local time, formatted
                        // with the same en-US provider and written to the same printer row.
                        sqlString1 = String.Format(sqlString1, "PRINTER", "LAST_DOWNLOAD_DATE", DateTime.Now.ToString(provider), "MAC_ADDRESS", QuoteSqlValue(printer.MacAddress));

                        errorCode = database.ExecuteNonQuery(dbConnection, sqlString1, "PRINTER", ref dataSet);

                        if (errorCode != 0)
                        {
                            UATException uatException = new UATException(enErrorCodes.ExecuteNonQueryFAILED, "");
                            throw uatException;
                        }

                        // UpdateCSVFile either returns 0 or throws, so only its exceptions matter
                        // here. They reach the catch below after the database writes have already
                        // been made.
                        errorCode = UpdateCSVFile(dataSet, printer.IPAddress);
                    }
                }
                // The wrapper is disposed here on success and in the catch on failure, and the
                // reference is cleared each time.
                if (uatDataSet != null)
                {
                    uatDataSet.Dispose();
                    uatDataSet = null;
                }
            }
            catch (Exception)
            {
                if (uatDataSet != null)
                {
                    uatDataSet.Dispose();
                    uatDataSet = null;
                }
                // After cleanup the original exception is rethrown unchanged, so callers see the
                // UATException or library exception that stopped the work.
                throw;
            }
        }       

        /// <summary>
        /// Writes data to the .dat file
        /// </summary>
        public int UpdateCSVFile(DataSet dataSet, string IPAddress)
        {
            // Appends the job rows to a file inside the configured folder, named after the
            // printer's IPAddress value with a .dat extension. When the setting is off, nothing is
            // written. The method returns 0 on every normal path and otherwise closes the writer
            // and rethrows.
            string CSVFilePath = null;
            bool IsCSVEnabled = true;
            StreamWriter streamWriter = null;
            try 
            {
                // A fresh CUATConfig is read on each call, so the enable flag and the folder are
                // looked up for every download.
                CUATConfig uatConfig = new CUATConfig();
                IsCSVEnabled = uatConfig.GetIsCSVEnabled();

                if(IsCSVEnabled) //Check for whether .dat file creation is enabled.
                {
                    CSVFilePath = uatConfig.GetCSVFilePath();  
                    // Example: an IPAddress value A gives the file A.dat inside the configured
                    // folder through Path.Combine.
                    CSVFilePath = Path.Combine(CSVFilePath, IPAddress + ".dat");                                   
                    string contents = "";                   
                    //Append headers if file does not exist.
                    if(!File.Exists(CSVFilePath))
                    {   
                        //Writing headers
                        Type type = typeof(CUsageRecord);
                        // The header is built only when the file does not yet exist. It holds one
                        // tab-separated name for each public instance property of CUsageRecord
                        // except CT_CONSU_NAME, in the order that reflection returns them.
                        PropertyInfo[] Propertyinfo = type.GetProperties(BindingFlags.Instance | BindingFlags.Public);
                        foreach (PropertyInfo property in Propertyinfo)
                        {
                            if(property.Name != "CT_CONSU_NAME")
                                contents = contents + property.Name + "" + '\t';

                        }                        
                        // Each name was followed by a tab, so the last tab is removed to leave
                        // tabs only between names. At least one name must be written, because
                        // LastIndexOf would return -1 otherwise and Remove would throw.
                        contents = contents.Remove(contents.LastIndexOf('\t'),1);              
                    }
                    // The second argument, true, opens the file for appending and creates it if it
                    // is absent.
                    streamWriter = new StreamWriter(CSVFilePath, true);
                    // The newline ends the header line for a new file; when the file already
                    // exists, it is written on its own.
                    contents = contents + '\n';
                    string contentsToBeWritten;
                    streamWriter.Write(contents);

                    //Writing the contents to the CSV file
                    foreach (DataRow row1 in dataSet.Tables["JOB_ACC_TABLE"].Rows)
                    {                        
                        // Each row becomes one line of tab-separated values in a fixed column
                        // order, ending with the media cost and a newline. Adding strings to the
                        // initial null treats it as empty.
                        contentsToBeWritten = null;                       
                                                
                        contentsToBeWritten = contentsToBeWritten + row1["MAC_ADDRESS"].ToString() + '\t';
                        contentsToBeWritten = contentsToBeWritten + row1["PRINTER_MODEL"].ToString() + '\t';
                        contentsToBeWritten = contentsToBeWritten + row1["USER_NAME"].ToString() + '\t';                         
                        contentsToBeWritten = contentsToBeWritten + row1["JAT_PROTOCOL"].ToString() + '\t';                         
                        contentsToBeWritten = contentsToBeWritten + row1["JAT_FILE_NAME"].ToString() + '\t';                       
                        contentsToBeWritten = contentsToBeWritten + row1["JAT_JOB_NAME"].ToString() + '\t';                       
                        contentsToBeWritten = contentsToBeWritten + row1["JAT_HOST_NAME"].ToString() + '\t';
                        contentsToBeWritten = contentsToBeWritten + row1["JAT_SHEETS_PRINTED"].ToString() + '\t';
                        contentsToBeWritten = contentsToBeWritten + row1["JAT_SIDES_PRINTED"].ToString() + '\t';
                        contentsToBeWritten = contentsToBeWritten + row1["JAT_START_TIME"].ToString() + '\t';
                        contentsToBeWritten = contentsToBeWritten + row1["JAT_END_TIME"].ToString() + '\t';
                        contentsToBeWritten = contentsToBeWritten + row1["JAT_MEDIA_TYPE"].ToString() + '\t';
                        contentsToBeWritten = contentsToBeWritten + row1["JAT_CUSTOM_TYPE"].ToString() + '\t';
                        contentsToBeWritten = contentsToBeWritten + row1["JAT_MEDIA_SIZE"].ToString() + '\t';                       
                        contentsToBeWritten = contentsToBeWritten + row1["JAT_STD_CYAN_USED"].ToString() + '\t';                        
                        contentsToBeWritten = contentsToBeWritten + row1["JAT_STD_MAGENTA_USED"].ToString() + '\t';
                        contentsToBeWritten = contentsToBeWritten + row1["JAT_STD_YELLOW_USED"].ToString() + '\t';                      
                        contentsToBeWritten = contentsToBeWritten + row1["JAT_STD_BLACK_USED"].ToString() + '\t';
                        contentsToBeWritten = contentsToBeWritten + row1["JAT_STD_MAINT_KIT_USED"].ToString() + '\t';                     
                        contentsToBeWritten = contentsToBeWritten + row1["JAT_HI_CAP_CYAN_USED"].ToString() + '\t';                        
                        contentsToBeWritten = contentsToBeWritten + row1["JAT_HI_CAP_MAGENTA_USED"].ToString() + '\t';                        
                        contentsToBeWritten = contentsToBeWritten + row1["JAT_HI_CAP_YELLOW_USED"].ToString() + '\t';                        
                        contentsToBeWritten = contentsToBeWritten + row1["JAT_HI_CAP_BLACK_USED"].ToString() + '\t';                       
                        contentsToBeWritten = contentsToBeWritten + row1["JAT_HI_CAP_MAINT_KIT_USED"].ToString() + '\t';
                        // The DataRow indexer throws for an unknown column, so JAT_STAPLES_USED
                        // must exist in the JOB_ACC_TABLE schema. A new row that never received a
                        // value writes it as an empty field.
                        contentsToBeWritten = contentsToBeWritten + row1["JAT_STAPLES_USED"].ToString() + '\t';
                        contentsToBeWritten = contentsToBeWritten + row1["JAT_TOTAL_JOB_COST"].ToString() + '\t';
                        contentsToBeWritten = contentsToBeWritten + row1["JAT_MEDIA_COST"].ToString() + '\n';
                        streamWriter.Write(contentsToBeWritten);  
                    }
                    // The writer is closed here on success and in the catch on failure, so the
                    // file is released on both paths.
                    streamWriter.Close();
                }      
                return 0;
            }
            catch 
            {
                // Only the writer needs cleanup; the exception is then rethrown to
                // AddJobRecordsToDatabase.
                if(streamWriter != null) 
                {
                   streamWriter.Close();                
                }
                throw; 
            }
        }

        /// <summary>
        /// Recalculates and updates the media cost and the total job cost of the usage records
        /// of the given printer models.
        /// </summary>
        /// <param name="printerModels">The printer models whose usage records are updated.</param>
        public void UpdateUsageRecordCosts(StringCollection printerModels)
        {
            // Re-prices every stored job of the listed models with the CUsageRecord overload of
            // CalculateCost and writes both costs back, one UPDATE per row. printerModels must
            // hold at least one entry, because index 0 is read first.
            DataSet dataSet = null;
            string sqlString;
            string sqlUpdate;
            string sqlWhere = "";
            int errorCode;
            CUATDataSet uatDataSet = null;
            // The en-US provider formats the costs and the end time in each UPDATE, so decimals
            // use a point and dates read month first inside the # literal.
            CultureInfo provider = new CultureInfo("en-US", false);

            try
            {
                CConsumableCostQuery consumableCostQuery = new CConsumableCostQuery();
                // This first lookup uses only the first model. Inside the loop the capacities are
                // read again for each row's own model, and that replaces this value before it is
                // used.
                CConsumableCapacityCollection consumableCapacityCollection = consumableCostQuery.GetConsumableCapacities(printerModels[0].ToString());

                string[] dataSetTables = new String[1] { "JOB_ACC_TABLE" };
                uatDataSet = new CUATDataSet(dataSetTables);
                CUATDatabase database = new CUATDatabase();

                double mediaCost = 0.0;
                double totalJobCost = 0.0;

                // Failing to get the dataset aborts before any SQL runs, with the same clearing of
                // the wrapper reference as in AddJobRecordsToDatabase.
                enErrorCodes errCode = uatDataSet.GetDataSet(ref dataSet);
                if (errCode != enErrorCodes.Success)
                {
                    UATException ex = new UATException(errCode, "");
                    uatDataSet = null;
                    throw ex;
                }
                if (dataSet == null)
                {
                    UATException uatEx = new UATException(errCode, "");
                    throw uatEx;
                }

                // Builds an OR list of model conditions. Example: models A and B give
                // PRINTER_MODEL = 'A' OR PRINTER_MODEL = 'B', which the SELECT below wraps in
                // parentheses.
                foreach (string printerModel in printerModels)
                {
                    if (sqlWhere == "")
                    {
                        sqlWhere = sqlWhere + "PRINTER_MODEL = '" + QuoteSqlValue(printerModel) + "'";
                    }
                    else
                    {
                        sqlWhere = sqlWhere + " OR PRINTER_MODEL = '" + QuoteSqlValue(printerModel) + "'";
                    }
                }

                // All stored columns are loaded because the whole record is rebuilt before
                // pricing, although only the two cost columns are updated.
                sqlString = string.Format("SELECT * FROM {0} WHERE ({1});", "JOB_ACC_TABLE", sqlWhere);
                errorCode = database.ExecuteQuery(dbConnection, sqlString, "JOB_ACC_TABLE", ref dataSet);
                if (errorCode != 0)
                {
                    UATException uatException = new UATException(enErrorCodes.ExecuteNonQueryFAILED, "");
                    throw uatException;
                }

                // Each stored row becomes a CUsageRecord. Empty fields are passed to Convert as
                // null, which gives 0 for numbers and DateTime.MinValue for times instead of a
                // FormatException.
                foreach (DataRow dataRow in dataSet.Tables["JOB_ACC_TABLE"].Rows)
                {
                    CUsageRecord usageRecord = new CUsageRecord();

                    usageRecord.MAC_ADDRESS = dataRow["MAC_ADDRESS"].ToString();
                    usageRecord.USER_NAME = dataRow["USER_NAME"].ToString();
                    usageRecord.PRINTER_MODEL = dataRow["PRINTER_MODEL"].ToString();
                    usageRecord.CT_CONSU_NAME = dataRow["CT_CONSU_NAME"].ToString();
                    usageRecord.JAT_PROTOCOL = dataRow["JAT_PROTOCOL"].ToString();
                    usageRecord.JAT_FILE_NAME = dataRow["JAT_FILE_NAME"].ToString();
                    usageRecord.JAT_JOB_NAME = dataRow["JAT_JOB_NAME"].ToString();
                    usageRecord.JAT_HOST_NAME = dataRow["JAT_HOST_NAME"].ToString();

                    string tempStrForConversion;

                    tempStrForConversion = dataRow["JAT_SHEETS_PRINTED"].ToString();
                    usageRecord.JAT_SHEETS_PRINTED = Convert.ToUInt32((tempStrForConversion == "" ? null : tempStrForConversion));
                    tempStrForConversion = dataRow["JAT_SIDES_PRINTED"].ToString();
                    usageRecord.JAT_SIDES_PRINTED = Convert.ToUInt32((tempStrForConversion == "" ? null : tempStrForConversion));

                    tempStrForConversion = dataRow["JAT_START_TIME"].ToString();
                    // Non-empty times are parsed in the current culture, so the stored text must
                    // be readable under the server's culture settings.
                    usageRecord.JAT_START_TIME = Convert.ToDateTime((tempStrForConversion == "" ? null : tempStrForConversion));

                    tempStrForConversion = dataRow["JAT_END_TIME"].ToString();
                    usageRecord.JAT_END_TIME = Convert.ToDateTime((tempStrForConversion == "" ? null : tempStrForConversion));

                    usageRecord.JAT_MEDIA_TYPE = dataRow["JAT_MEDIA_TYPE"].ToString();
                    usageRecord.JAT_CUSTOM_TYPE = dataRow["JAT_CUSTOM_TYPE"].ToString();
                    usageRecord.JAT_MEDIA_SIZE = dataRow["JAT_MEDIA_SIZE"].ToString();

                    tempStrForConversion = dataRow["JAT_HI_CAP_CYAN_USED"].ToString();
                    usageRecord.JAT_HI_CAP_CYAN_USED = Convert.ToDouble((tempStrForConversion == "" ? null : tempStrForConversion));
                    tempStrForConversion = dataRow["JAT_HI_CAP_MAGENTA_USED"].ToString();
                    usageRecord.JAT_HI_CAP_MAGENTA_USED = Convert.ToDouble((tempStrForConversion == "" ? null : tempStrForConversion));
                    tempStrForConversion = dataRow["JAT_HI_CAP_YELLOW_USED"].ToString();
                    usageRecord.JAT_HI_CAP_YELLOW_USED = Convert.ToDouble((tempStrForConversion == "" ? null : tempStrForConversion));
                    tempStrForConversion = dataRow["JAT_HI_CAP_BLACK_USED"].ToString();
                    usageRecord.JAT_HI_CAP_BLACK_USED = Convert.ToDouble((tempStrForConversion == "" ? null : tempStrForConversion));
                    tempStrForConversion = dataRow["JAT_HI_CAP_MAINT_KIT_USED"].ToString();
                    usageRecord.JAT_HI_CAP_MAINT_KIT_USED = Convert.ToDouble((tempStrForConversion == "" ? null : tempStrForConversion));

                    tempStrForConversion = dataRow["JAT_STD_CYAN_USED"].ToString();
                    usageRecord.JAT_STD_CYAN_USED = Convert.ToDouble((tempStrForConversion == "" ? null : tempStrForConversion));
                    tempStrForConversion = dataRow["JAT_STD_MAGENTA_USED"].ToString();
                    usageRecord.JAT_STD_MAGENTA_USED = Convert.ToDouble((tempStrForConversion == "" ? null : tempStrForConversion));
                    tempStrForConversion = dataRow["JAT_STD_YELLOW_USED"].ToString();
                    usageRecord.JAT_STD_YELLOW_USED = Convert.ToDouble((tempStrForConversion == "" ? null : tempStrForConversion));
                    tempStrForConversion = dataRow["JAT_STD_BLACK_USED"].ToString();
                    usageRecord.JAT_STD_BLACK_USED = Convert.ToDouble((tempStrForConversion == "" ? null : tempStrForConversion));
                    tempStrForConversion = dataRow["JAT_STD_MAINT_KIT_USED"].ToString();
                    usageRecord.JAT_STD_MAINT_KIT_USED = Convert.ToDouble((tempStrForConversion == "" ? null : tempStrForConversion));

                    tempStrForConversion = dataRow["JAT_MEDIA_COST"].ToString();
                    usageRecord.JAT_MEDIA_COST = Convert.ToDouble((tempStrForConversion == "" ? null : tempStrForConversion));
                    tempStrForConversion = dataRow["JAT_TOTAL_JOB_COST"].ToString();
                    usageRecord.JAT_TOTAL_JOB_COST = Convert.ToDouble((tempStrForConversion == "" ? null : tempStrForConversion));

                    // Costs and capacities are read for each row with the row's own model and end
                    // time, so rows of different models in one run are priced separately.
                    CConsumableCostCollection consumableCostCollection = consumableCostQuery.GetConsumablesCost(usageRecord.PRINTER_MODEL, usageRecord.JAT_END_TIME);
                    consumableCapacityCollection = consumableCostQuery.GetConsumableCapacities(usageRecord.PRINTER_MODEL);
                    CalculateCost(usageRecord, consumableCostCollection, consumableCapacityCollection, out mediaCost, out totalJobCost);

                    // Each stored value is overwritten only when the recomputed one differs.
                    // Either way, the UPDATE below writes the record's current values.
                    if (usageRecord.JAT_MEDIA_COST != mediaCost)
                    {
                        usageRecord.JAT_MEDIA_COST = mediaCost;
                    }
                    if (usageRecord.JAT_TOTAL_JOB_COST != totalJobCost)
                    {
                        // A cost that could not be calculated is stored as zero.
                        if (string.Compare(totalJobCost.ToString(), "NAN", true) == 0)
                        {
                            // The test compares formatted text, ignoring case, so it catches NaN
                            // where the current culture prints it as those three letters.
                            // mediaCost is written without this replacement.
                            totalJobCost = 0.0;
                        }
                        usageRecord.JAT_TOTAL_JOB_COST = totalJobCost;
                    }

                    // Each row is addressed by its MAC address and end time, so all rows sharing
                    // both values receive the same costs. Example: a media cost of 1.5 is written
                    // as 1.5 through the en-US "g" format.
                    sqlUpdate = "UPDATE {0} SET {1} = {2}, {3} = {4} WHERE ({5} = '{6}' AND {7} = #{8}#)";
                    sqlUpdate = string.Format(sqlUpdate, "JOB_ACC_TABLE", "JAT_MEDIA_COST", usageRecord.JAT_MEDIA_COST.ToString("g", provider),
                        "JAT_TOTAL_JOB_COST", usageRecord.JAT_TOTAL_JOB_COST.ToString("g", provider), "MAC_ADDRESS", QuoteSqlValue(usageRecord.MAC_ADDRESS),
                        "JAT_END_TIME", usageRecord.JAT_END_TIME.ToString(provider));

                    // One UPDATE is sent per row, so a failure part-way throws after the earlier
                    // rows have already been sent, and the later rows are not reached.
                    errorCode = database.ExecuteNonQuery(dbConnection, sqlUpdate, "JOB_ACC_TABLE", ref dataSet);
                    if (errorCode != 0)
                    {
                        UATException uatException = new UATException(enErrorCodes.ExecuteNonQueryFAILED, "");
                        throw uatException;
                    }
                }
                // The wrapper is released on success; the catch releases it when any lookup,
                // conversion or update fails.
                uatDataSet.Dispose();
                uatDataSet = null;
            }
            catch
            {
                if (uatDataSet != null)
                {
                    uatDataSet.Dispose();
                    uatDataSet = null;
                }
                throw;
            }
        }

        /// <summary>
        /// This method calculates the media and total job cost.
        /// </summary>
        private void CalculateCost(CDownloadedJobRecord jobRecord, CConsumableCostCollection consumableCostCollection, CConsumableCapacityCollection consumableCapacityCollection, out double mediaCost, out double totalJobCost)
        {
            // Prices one downloaded job from a model's cost entries. Each ink and the maintenance
            // kit cost (Cost / Quantity) × amount × 0.01, media costs (Cost / Quantity) × sheets,
            // and entries found in the capacity list add sides / capacity × unit cost. Example:
            // Cost 40, Quantity 1 and an amount of 2.5 give 40 × 2.5 × 0.01 = 1.0.
            double cyanJobCost = 0;
            double magentaJobCost = 0;
            double yellowJobCost = 0;
            double blackJobCost = 0;
            double maintKitJobCost = 0;
            double staplerJobCost = 0;
            string custCombinage=null;
            int index = 0;
           
            mediaCost = 0.0;
            totalJobCost = 0.0;
            bool bMedia = false;

            staplerJobCost = cyanJobCost = magentaJobCost = yellowJobCost = blackJobCost = maintKitJobCost = 0.0;
            // Any null input leaves both outputs at zero. Each cost entry is examined once, and a
            // continue after a match moves on to the next entry. So one entry feeds at most one
            // ink, the kit or the media cost, and then skips the capacity step.
            if (jobRecord != null && consumableCostCollection != null && consumableCapacityCollection != null )
            {                
                foreach (CConsumableCost consumableCost in consumableCostCollection)
                {
                    // Entries with zero quantity are ignored entirely, which also keeps Cost /
                    // Quantity from dividing by zero in every formula below.
                    if (consumableCost.Quantity != 0)
                    {
                        // With a reported size, an entry counts for cyan if the size ends in
                        // stdCapacity and the entry name starts with the standard or base cyan
                        // name. It also counts if the size ends in hiCapacity and the name starts
                        // with the high-capacity or base cyan name. In both cases HiCapCyanUsed is
                        // the amount, matching how AddJobRecordsToDatabase stores it.
                        if (jobRecord.CyanSize != "")
                        {
                            index = jobRecord.CyanSize.Length - stdCapacity.Length;
                            if (((string.Compare(jobRecord.CyanSize.ToLower(), index, stdCapacity.ToLower(), 0, stdCapacity.Length, true) == 0)
                                && (string.Compare(consumableCost.ConsumableName.ToLower(), 0, consumableStdCyan.ToLower(), 0, consumableStdCyan.Length, true) == 0)) ||
                                ((string.Compare(jobRecord.CyanSize.ToLower(), index, stdCapacity.ToLower(), 0, stdCapacity.Length, true) == 0)
                                && (string.Compare(consumableCost.ConsumableName.ToLower(), 0, consumableCyan.ToLower(), 0, consumableCyan.Length, true) == 0)))
                            {
                                if (jobRecord.HiCapCyanUsed > 0)
                                {
                                    // The assignment replaces rather than adds, so a later entry
                                    // that also matches cyan overwrites this value.
                                    cyanJobCost = (consumableCost.Cost / consumableCost.Quantity) * jobRecord.HiCapCyanUsed* 0.01;
                                    continue;
                                }
                            }
                            // The index is recomputed for the length of hiCapacity; as with
                            // stdCapacity, a size shorter than that text makes string.Compare
                            // throw.
                            index = jobRecord.CyanSize.Length - hiCapacity.Length;
                            if (((string.Compare(jobRecord.CyanSize, index, hiCapacity, 0, hiCapacity.Length, true) == 0)
                                && (string.Compare(consumableCost.ConsumableName.ToLower(), 0, consumableHiCapCyan.ToLower(), 0, consumableHiCapCyan.Length, true) == 0)) ||
                                ((string.Compare(jobRecord.CyanSize, index, hiCapacity, 0, hiCapacity.Length, true) == 0)
                                && (string.Compare(consumableCost.ConsumableName.ToLower(), 0, consumableCyan.ToLower(), 0, consumableCyan.Length, true) == 0))
                                )
                            {
                                if (jobRecord.HiCapCyanUsed > 0)
                                {
                                    cyanJobCost = (consumableCost.Cost / consumableCost.Quantity) * jobRecord.HiCapCyanUsed * 0.01;
                                    continue;
                                }
                            }
                        }
                        else
                        {
                            // Without a size, an entry whose whole name equals the base cyan name
                            // uses HiCapCyanUsed if it is positive, and otherwise StdCyanUsed.
                            // Entries that start with the standard or high-capacity name use only
                            // their own amount, and only when it is positive.
                            if (string.Compare(consumableCost.ConsumableName.ToLower(), consumableCyan.ToLower(), true) == 0)
                            {
                                if (jobRecord.HiCapCyanUsed > 0)
                                {
                                    cyanJobCost = ((consumableCost.Cost / consumableCost.Quantity) * jobRecord.HiCapCyanUsed * 0.01);
                                    continue;
                                }
                                else if (jobRecord.StdCyanUsed > 0)
                                {
                                    cyanJobCost = ((consumableCost.Cost / consumableCost.Quantity) * jobRecord.StdCyanUsed * 0.01);
                                    continue;
                                }
                            }

                            // A base-named entry whose amounts are both zero falls through these
                            // prefix tests and continues to the magenta checks and, failing those,
                            // to media and capacity.
                            if ((string.Compare(consumableCost.ConsumableName.ToLower(), 0, consumableStdCyan.ToLower(), 0, consumableStdCyan.Length, true) == 0) && (jobRecord.StdCyanUsed > 0))
                            {
                                cyanJobCost = ((consumableCost.Cost / consumableCost.Quantity) * jobRecord.StdCyanUsed * 0.01);
                                continue;
                            }

                            if ((string.Compare(consumableCost.ConsumableName.ToLower(), 0, consumableHiCapCyan.ToLower(), 0, consumableHiCapCyan.Length, true) == 0) && (jobRecord.HiCapCyanUsed > 0))
                            {
                                cyanJobCost = ((consumableCost.Cost / consumableCost.Quantity) * jobRecord.HiCapCyanUsed * 0.01);
                                continue;
                            }
                        }

                        // Magenta repeats the cyan rules with the magenta names and amounts. An
                        // entry reaches this point only if it did not already match cyan with a
                        // positive amount.
                        if (jobRecord.MagentaSize != "")
                        {
                            index = jobRecord.MagentaSize.Length - stdCapacity.Length;
                            if (((string.Compare(jobRecord.MagentaSize.ToLower(), index, stdCapacity.ToLower(), 0, stdCapacity.Length,true) == 0)
                                && (string.Compare(consumableCost.ConsumableName.ToLower(), 0, consumableStdMagenta.ToLower(), 0, consumableStdMagenta.Length, true) == 0)) ||
                                ((string.Compare(jobRecord.MagentaSize.ToLower(), index, stdCapacity.ToLower(), 0, stdCapacity.Length, true) == 0)
                                && (string.Compare(consumableCost.ConsumableName.ToLower(), 0, consumableMagenta.ToLower(), 0, consumableMagenta.Length, true) == 0)))
                            {
                                if (jobRecord.HiCapMagentaUsed > 0)
                                {
                                    magentaJobCost = (consumableCost.Cost / consumableCost.Quantity) * jobRecord.HiCapMagentaUsed * 0.01;
                                    continue;
                                }
                            }
                            index = jobRecord.MagentaSize.Length - hiCapacity.Length;
                            if (((string.Compare(jobRecord.MagentaSize.ToLower(), index, hiCapacity.ToLower(), 0, hiCapacity.Length, true) == 0)
                                && (string.Compare(consumableCost.ConsumableName.ToLower(), 0, consumableHiCapMagenta.ToLower(), 0, consumableHiCapMagenta.Length, true) == 0)) 
                                ||
                                ((string.Compare(jobRecord.MagentaSize.ToLower(), index, hiCapacity.ToLower(), 0, hiCapacity.Length, true) == 0)
                                && (string.Compare(consumableCost.ConsumableName.ToLower(), 0, consumableMagenta.ToLower(), 0, consumableMagenta.Length, true) == 0))
                                )
                            {
                                if (jobRecord.HiCapMagentaUsed > 0)
                                {
                                    magentaJobCost = (consumableCost.Cost / consumableCost.Quantity) * jobRecord.HiCapMagentaUsed * 0.01;
                                    continue;
                                }
                            }
                        }
                        else
                        {
                            if (string.Compare(consumableCost.ConsumableName.ToLower(), consumableMagenta.ToLower(), true) == 0)
                            {
                                if (jobRecord.HiCapMagentaUsed > 0)
                                {
                                    magentaJobCost = ((consumableCost.Cost / consumableCost.Quantity) * jobRecord.HiCapMagentaUsed * 0.01);
                                    continue;
                                }
                                else if (jobRecord.StdMagentaUsed > 0)
                                {
                                    magentaJobCost = ((consumableCost.Cost / consumableCost.Quantity) * jobRecord.StdMagentaUsed * 0.01);
                                    continue;
                                }
                            }

                            if ((string.Compare(consumableCost.ConsumableName.ToLower(), 0, consumableStdMagenta.ToLower(), 0, consumableStdMagenta.Length, true) == 0) && (jobRecord.StdMagentaUsed > 0))
                            {
                                magentaJobCost = ((consumableCost.Cost / consumableCost.Quantity) * jobRecord.StdMagentaUsed * 0.01);
                                continue;
                            }

                            if ((string.Compare(consumableCost.ConsumableName.ToLower(), 0, consumableHiCapMagenta.ToLower(), 0, consumableHiCapMagenta.Length, true) == 0) && (jobRecord.HiCapMagentaUsed > 0))
                            {
                                magentaJobCost = ((consumableCost.Cost / consumableCost.Quantity) * jobRecord.HiCapMagentaUsed * 0.01);
                                continue;
                            }
                        }

                        // Yellow follows the same size-suffix and name-prefix rules. It is reached
                        // only by entries that matched neither cyan nor magenta with a positive
                        // amount.
                        if (jobRecord.YellowSize != "")
                        { 
                            index = jobRecord.YellowSize.Length - stdCapacity.Length;
                            if (((string.Compare(jobRecord.YellowSize.ToLower(), index, stdCapacity.ToLower(), 0, stdCapacity.Length, true) == 0)
                                && (string.Compare(consumableCost.ConsumableName.ToLower(), 0, consumableStdYellow.ToLower(), 0, consumableStdYellow.Length, true) == 0)) ||
                                ((string.Compare(jobRecord.YellowSize.ToLower(), index, stdCapacity.ToLower(), 0, stdCapacity.Length, true) == 0)
                                && (string.Compare(consumableCost.ConsumableName.ToLower(), 0, consumableYellow.ToLower(), 0, consumableYellow.Length, true) == 0)))
                            {
                                if (jobRecord.HiCapYellowUsed > 0)
                                {
                                    yellowJobCost = (consumableCost.Cost / consumableCost.Quantity) * jobRecord.HiCapYellowUsed * 0.01;
                                    continue;
                                }
                            }
                            index = jobRecord.YellowSize.Length - hiCapacity.Length;
                            if (((string.Compare(jobRecord.YellowSize.ToLower(), index, hiCapacity.ToLower(), 0, hiCapacity.Length, true) == 0)
                                && (string.Compare(consumableCost.ConsumableName.ToLower(), 0, consumableHiCapYellow.ToLower(), 0, consumableHiCapYellow.Length, true) == 0)) 
                                ||
                                ((string.Compare(jobRecord.YellowSize.ToLower(), index, hiCapacity.ToLower(), 0, hiCapacity.Length, true) == 0)
                                && (string.Compare(consumableCost.ConsumableName.ToLower(), 0, consumableYellow.ToLower(), 0, consumableYellow.Length,true) == 0))
                                )
                            {
                                if (jobRecord.HiCapYellowUsed > 0)
                                {
                                    yellowJobCost = (consumableCost.Cost / consumableCost.Quantity) * jobRecord.HiCapYellowUsed * 0.01;
                                    continue;
                                }
                            }
                        }
                        else
                        {
                            if (string.Compare(consumableCost.ConsumableName.ToLower(), consumableYellow.ToLower(), true) == 0)
                            {
                                if (jobRecord.HiCapYellowUsed > 0)
                                {
                                    yellowJobCost = ((consumableCost.Cost / consumableCost.Quantity) * jobRecord.HiCapYellowUsed * 0.01);
                                    continue;
                                }
                                else if (jobRecord.StdYellowUsed > 0)
                                {
                                    yellowJobCost = ((consumableCost.Cost / consumableCost.Quantity) * jobRecord.StdYellowUsed * 0.01);
                                    continue;
                                }
                            }

                            if ((string.Compare(consumableCost.ConsumableName.ToLower(), 0, consumableStdYellow.ToLower(), 0, consumableStdYellow.Length, true) == 0) && (jobRecord.StdYellowUsed > 0))
                            {
                                yellowJobCost = ((consumableCost.Cost / consumableCost.Quantity) * jobRecord.StdYellowUsed * 0.01);
                                continue;
                            }

                            if ((string.Compare(consumableCost.ConsumableName.ToLower(), 0, consumableHiCapYellow.ToLower(), 0, consumableHiCapYellow.Length, true) == 0) && (jobRecord.HiCapYellowUsed > 0))
                            {
                                yellowJobCost = ((consumableCost.Cost / consumableCost.Quantity) * jobRecord.HiCapYellowUsed * 0.01);
                                continue;
                            }
                        }

                        // Black follows the same rules with the black names, HiCapBlackUsed for
                        // any reported size, and both black amounts when no size is given.
                        if (jobRecord.BlackSize != "")
                        {
                            index = jobRecord.BlackSize.Length - stdCapacity.Length;
                            if (((string.Compare(jobRecord.BlackSize.ToLower(), index, stdCapacity.ToLower(), 0, stdCapacity.Length, true) == 0)
                                && (string.Compare(consumableCost.ConsumableName.ToLower(), 0, consumableStdBlack.ToLower(), 0, consumableStdBlack.Length, true) == 0)) ||
                                ((string.Compare(jobRecord.BlackSize.ToLower(), index, stdCapacity.ToLower(), 0, stdCapacity.Length, true) == 0)
                                && (string.Compare(consumableCost.ConsumableName.ToLower(), 0, consumableBlack.ToLower(), 0, consumableBlack.Length, true) == 0)))
                            {
                                if (jobRecord.HiCapBlackUsed > 0)
                                {
                                    blackJobCost = (consumableCost.Cost / consumableCost.Quantity) * jobRecord.HiCapBlackUsed * 0.01;
                                    continue;
                                }
                            }
                            index = jobRecord.BlackSize.Length - hiCapacity.Length;
                            if (((string.Compare(jobRecord.BlackSize.ToLower(), index, hiCapacity.ToLower(), 0, hiCapacity.Length, true) == 0)
                                && (string.Compare(consumableCost.ConsumableName.ToLower(), 0, consumableHiCapBlack.ToLower(), 0, consumableHiCapBlack.Length, true) == 0)) || (
                                (string.Compare(jobRecord.BlackSize.ToLower(), index, hiCapacity.ToLower(), 0, hiCapacity.Length, true) == 0)
                                && (string.Compare(consumableCost.ConsumableName.ToLower(), 0, consumableBlack.ToLower(), 0, consumableBlack.Length, true) == 0))
                                )
                            {
                                if (jobRecord.HiCapBlackUsed > 0)
                                {
                                    blackJobCost = (consumableCost.Cost / consumableCost.Quantity) * jobRecord.HiCapBlackUsed * 0.01;
                                    continue;
                                }
                            }
                        }
                        else
                        {
                            if (string.Compare(consumableCost.ConsumableName.ToLower(), consumableBlack.ToLower(), true) == 0)
                            {
                                if (jobRecord.HiCapBlackUsed > 0)
                                {
                                    blackJobCost = ((consumableCost.Cost / consumableCost.Quantity) * jobRecord.HiCapBlackUsed * 0.01);
                                    continue;
                                }
                                else if (jobRecord.StdBlackUsed > 0)
                                {
                                    blackJobCost = ((consumableCost.Cost / consumableCost.Quantity) * jobRecord.StdBlackUsed * 0.01);
                                    continue;
                                }
                            }

                            if ((string.Compare(consumableCost.ConsumableName.ToLower(), 0, consumableStdBlack.ToLower(), 0, consumableStdBlack.Length, true) == 0) && (jobRecord.StdBlackUsed > 0))
                            {
                                blackJobCost = ((consumableCost.Cost / consumableCost.Quantity) * jobRecord.StdBlackUsed * 0.01);
                                continue;
                            }

                            if ((string.Compare(consumableCost.ConsumableName.ToLower(), 0, consumableHiCapBlack.ToLower(), 0, consumableHiCapBlack.Length, true) == 0) && (jobRecord.HiCapBlackUsed > 0))
                            {
                                blackJobCost = ((consumableCost.Cost / consumableCost.Quantity) * jobRecord.HiCapBlackUsed * 0.01);
                                continue;
                            }
                        }

                        // The maintenance kit compares names whole instead of by prefix, and it
                        // uses ExtMaintenanceKitUsed for both size suffixes.
                        if (jobRecord.MaintenanceKitSize != "" )
                        {
                            index = jobRecord.MaintenanceKitSize.Length - stdCapacity.Length;
                            if (((string.Compare(jobRecord.MaintenanceKitSize, index, stdCapacity, 0, stdCapacity.Length, true) == 0)
                                && (string.Compare(consumableCost.ConsumableName, consumableStdMaintKit, true) == 0)) ||
                                ((string.Compare(jobRecord.MaintenanceKitSize, index, stdCapacity, 0, stdCapacity.Length, true) == 0)
                                && (string.Compare(consumableCost.ConsumableName, consumableMaintKit, true) == 0)))
                            {
                                if (jobRecord.ExtMaintenanceKitUsed > 0)
                                {
                                    maintKitJobCost = (consumableCost.Cost / consumableCost.Quantity) * jobRecord.ExtMaintenanceKitUsed * 0.01;
                                    continue;
                                }
                            }
                            index = jobRecord.MaintenanceKitSize.Length - hiCapacity.Length;
                            if ((string.Compare(jobRecord.MaintenanceKitSize, index, hiCapacity, 0, hiCapacity.Length, true) == 0)
                                && (string.Compare(consumableCost.ConsumableName, consumableHiCapMaintKit,true) == 0) ||
                                ((string.Compare(jobRecord.MaintenanceKitSize,index, hiCapacity, 0, hiCapacity.Length, true) == 0) && (string.Compare(consumableCost.ConsumableName, consumableMaintKit, true) == 0))
                                    )
                            {
                                if (jobRecord.ExtMaintenanceKitUsed > 0)
                                {
                                    maintKitJobCost = (consumableCost.Cost / consumableCost.Quantity) * jobRecord.ExtMaintenanceKitUsed * 0.01;
                                    continue;
                                }
                            }
                        }
                        else
                        {
                            // Without a size, the base kit name uses ExtMaintenanceKitUsed first
                            // and StdMaintenanceKitUsed second, while the standard and
                            // high-capacity kit names use their own amounts.
                            if (string.Compare(consumableCost.ConsumableName, consumableMaintKit, true) == 0)
                            {
                                if (jobRecord.ExtMaintenanceKitUsed > 0)
                                {
                                    maintKitJobCost = ((consumableCost.Cost / consumableCost.Quantity) * jobRecord.ExtMaintenanceKitUsed * 0.01);
                                    continue;
                                }
                                else if (jobRecord.StdMaintenanceKitUsed > 0)
                                {
                                    maintKitJobCost = ((consumableCost.Cost / consumableCost.Quantity) * jobRecord.StdMaintenanceKitUsed * 0.01);
                                    continue;
                                }
                            }

                            if ((string.Compare(consumableCost.ConsumableName, consumableStdMaintKit, true) == 0) && (jobRecord.StdMaintenanceKitUsed > 0))
                            {
                                maintKitJobCost = ((consumableCost.Cost / consumableCost.Quantity) * jobRecord.StdMaintenanceKitUsed * 0.01);
                                continue;
                            }

                            if ((string.Compare(consumableCost.ConsumableName, consumableHiCapMaintKit, true) == 0) && (jobRecord.ExtMaintenanceKitUsed > 0))
                            {
                                maintKitJobCost = ((consumableCost.Cost / consumableCost.Quantity) * jobRecord.ExtMaintenanceKitUsed * 0.01);
                                continue;
                            }
                        }

                        //checks whether bMedia is false or true
                        //if it is not true ie false then it is taking a flag for check and getting a combined media and size for a sting
                        // if the media type consumable is median and if search the name of the media and uses the cost is to be entered.
                        if (!bMedia)
                        {
                            // Only the first matching media entry sets mediaCost; once bMedia is
                            // set, later entries skip this block and go straight to the capacity
                            // step.
                            bool bCustMedia = false;
                            custCombinage = "";                            
                            //Checking only if CustomMedia type is not space
                            if (jobRecord.CustomMediaType != null && jobRecord.CustomMediaType.Trim() != "" && jobRecord.CustomMediaType.Trim() != "_")
                            {
                                // With a custom type and an entry that has a base type, the entry
                                // counts for the custom media when its name starts with the custom
                                // type plus the paper size. custCombinage is then rewritten to the
                                // base media name, with mediaPlain in front when the base type
                                // starts with mediaPaper. Example: custom C, size S and base B
                                // give B S.
                                if(consumableCost.CustomBaseType.Trim() != "")
                                {
                                    custCombinage = jobRecord.CustomMediaType.Trim() +" "+jobRecord.PaperSize.Trim();
                                    if ((string.Compare(consumableCost.ConsumableName, 0, custCombinage, 0, custCombinage.Length, true) == 0))
                                    {
                                        if (string.Compare(consumableCost.CustomBaseType,0,mediaPaper,0,mediaPaper.Length,true)==0)
                                        {
                                            custCombinage = mediaPlain + " " + consumableCost.CustomBaseType + " " + jobRecord.PaperSize;
                                        }
                                        else
                                        {
                                            custCombinage = consumableCost.CustomBaseType + " " + jobRecord.PaperSize;
                                        }
                                    }
                                }
                                
                                // Any usable custom type marks the job as custom. Entries without
                                // a base type then leave custCombinage empty and cannot match the
                                // media comparison below.
                                bCustMedia = true;
                            }
                            
                            // A job without custom media compares the entry's own name, with
                            // mediaPlain in front when the name starts with mediaPaper.
                            if (bCustMedia == false)
                            {
                                if (string.Compare(consumableCost.ConsumableName, 0, mediaPaper, 0, mediaPaper.Length, true) == 0)
                                {
                                    custCombinage = mediaPlain + " " + consumableCost.ConsumableName;
                                }
                                else
                                {
                                    custCombinage = consumableCost.ConsumableName;
                                }
                            }

                            // The job's side is built the same way: mediaPlain, paper type and
                            // size when the paper type starts with mediaPaper, otherwise paper
                            // type and size; the compare ignores case. Example: an entry priced 5
                            // for Quantity 500 with 200 sheets gives 5 / 500 × 200 = 2.0.
                            if (string.Compare(jobRecord.PaperType, 0, mediaPaper, 0, mediaPaper.Length, true) == 0)
                            {
                                if (string.Compare(custCombinage, mediaPlain + " " + jobRecord.PaperType + " " + jobRecord.PaperSize, true) == 0)
                                {
                                    // The media cost uses the sheets printed, not sides, and it is
                                    // not scaled by 0.01 as the ink amounts are.
                                    mediaCost = (consumableCost.Cost / consumableCost.Quantity) * jobRecord.SheetsPrinted;
                                    bMedia = true;
                                    continue;
                                }
                            }
                            else
                            {
                                if (string.Compare(custCombinage, jobRecord.PaperType + " " + jobRecord.PaperSize, true) == 0)
                                {
                                    mediaCost = (consumableCost.Cost / consumableCost.Quantity) * jobRecord.SheetsPrinted;
                                    bMedia = true;
                                    continue;
                                }
                            }
                        }
                        
                        // Every entry that reaches here, including a non-matching ink or media
                        // entry, is checked against the capacity list. Each capacity with the same
                        // name, ignoring case, and a nonzero capacity and cost adds SidesPrinted /
                        // Capacity × Cost / Quantity. Example: 2000 sides, capacity 1000, Cost 30
                        // and Quantity 1 add 60.
                        foreach (CConsumableCapacity consumableCapacity in consumableCapacityCollection)
                        {                            
                            if (string.Compare(consumableCapacity.ConsumableName, consumableCost.ConsumableName, true) == 0 &&
                                consumableCapacity.Capacity != 0 && consumableCost.Quantity != 0 && consumableCost.Cost != 0)

                            {
                                // The += lets several capacity rows, or several cost entries of
                                // the same name, each add their share to staplerJobCost.
                                staplerJobCost += (jobRecord.SidesPrinted / consumableCapacity.Capacity) * (consumableCost.Cost / consumableCost.Quantity);
                                                            
                            }
                        }
                    }
                }

                // The total is set only when the cost list is non-empty. The first entry's
                // PrinterModel decides whether the configuration adds mediaCost to the ink, kit
                // and capacity costs.
                CUATConfig uatConfig = new CUATConfig();
                if (consumableCostCollection.Count != 0)
                {
                    if (uatConfig.IsIncludeMediaCost(consumableCostCollection[0].PrinterModel))
                    {
                        totalJobCost = mediaCost + cyanJobCost + magentaJobCost + yellowJobCost + blackJobCost + maintKitJobCost + staplerJobCost;
                    }
                    else
                    {
                        totalJobCost = cyanJobCost + magentaJobCost + yellowJobCost + blackJobCost + maintKitJobCost + staplerJobCost;

                    }
                }
            }
        }

        #region Calculate Cost for a single usage record

        /// <summary>
        /// Calculates cost for a single usage record - used in the case of update
        /// </summary>
        private void CalculateCost(CUsageRecord usageRecord, CConsumableCostCollection consumableCostCollection, CConsumableCapacityCollection consumableCapacityCollection, out double mediaCost, out double totalJobCost)
        {
            // Prices a stored usage record from its standard and high-capacity columns, which are
            // already split, so no size suffix is consulted. The formulas match the downloaded-job
            // overload, but the ink and kit amounts count when they are nonzero rather than
            // positive.
            double cyanJobCost = 0;
            double magentaJobCost = 0;
            double yellowJobCost = 0;
            double blackJobCost = 0;
            double maintKitJobCost = 0;
            double staplerJobCost = 0;
            string custCombinage=null;

            mediaCost = 0.0;
            totalJobCost = 0.0;
            staplerJobCost = cyanJobCost = magentaJobCost = yellowJobCost = blackJobCost = maintKitJobCost = 0.0;
            bool bMedia = false;
            // Null inputs leave both costs at zero, as in the other overload, and zero-quantity
            // entries are skipped below for the same reason.
            if (usageRecord != null && consumableCostCollection != null && consumableCapacityCollection != null )
            {
                foreach (CConsumableCost consumableCost in consumableCostCollection)
                {
                    if (consumableCost.Quantity != 0)
                    {
                        // The cost to be picked is based on the date of job and the effective date of cost
                        if (consumableCost.EffectiveDate <= usageRecord.JAT_END_TIME ||
                            usageRecord.PRINTER_MODEL == consumableCost.PrinterModel)
                        {
                            // An entry passes the date test above if its effective date is not
                            // after the job's end time or if its model equals the record's; either
                            // one is enough. For cyan, a name that starts with the high-capacity
                            // name or equals the base name prices JAT_HI_CAP_CYAN_USED when that
                            // amount is nonzero.
                            if (string.Compare(consumableCost.ConsumableName, 0, consumableHiCapCyan, 0, consumableHiCapCyan.Length, true) == 0 ||
                                string.Compare(consumableCost.ConsumableName, consumableCyan, true) == 0)
                            { 
                                if (usageRecord.JAT_HI_CAP_CYAN_USED != 0)
                                {
                                    cyanJobCost = (consumableCost.Cost/consumableCost.Quantity) * usageRecord.JAT_HI_CAP_CYAN_USED * 0.01;
                                    continue;  
                                }
                            }
                            
                            // Next, a name that starts with the standard cyan name or equals the
                            // base name prices JAT_STD_CYAN_USED. A base-named entry therefore
                            // serves whichever of the two columns is nonzero, checking high
                            // capacity first.
                            if ( string.Compare(consumableCost.ConsumableName, 0, consumableStdCyan, 0, consumableStdCyan.Length, true) == 0 || 
                                    string.Compare(consumableCost.ConsumableName, consumableCyan, true) == 0)
                            {
                                if(usageRecord.JAT_STD_CYAN_USED != 0)
                                {
                                    cyanJobCost = (consumableCost.Cost / consumableCost.Quantity) * usageRecord.JAT_STD_CYAN_USED * 0.01;
                                    continue;  
                                }
                            }

                            // Magenta, yellow and black repeat this pair of checks with their own
                            // names and columns. Each match with a nonzero amount ends the
                            // processing of that entry.
                            if (string.Compare(consumableCost.ConsumableName, 0, consumableHiCapMagenta, 0, consumableHiCapMagenta.Length, true) == 0 ||
                                    string.Compare(consumableCost.ConsumableName, consumableMagenta, true) == 0)
                            {
                                if(usageRecord.JAT_HI_CAP_MAGENTA_USED != 0)
                                {
                                    magentaJobCost = (consumableCost.Cost / consumableCost.Quantity) * usageRecord.JAT_HI_CAP_MAGENTA_USED * 0.01;
                                    continue;  
                                }
                            }

                            if (string.Compare(consumableCost.ConsumableName, 0, consumableStdMagenta, 0, consumableStdMagenta.Length, true) == 0 ||
                                string.Compare(consumableCost.ConsumableName, consumableMagenta, true) == 0)
                            {
                                if(usageRecord.JAT_STD_MAGENTA_USED != 0)
                                {
                                    magentaJobCost = (consumableCost.Cost / consumableCost.Quantity) * usageRecord.JAT_STD_MAGENTA_USED * 0.01;
                                    continue;  
                                }
                            }

                            if (string.Compare(consumableCost.ConsumableName, 0, consumableHiCapYellow, 0, consumableHiCapYellow.Length, true) == 0 ||
                                string.Compare(consumableCost.ConsumableName, consumableYellow, true) == 0)
                            {
                                if(usageRecord.JAT_HI_CAP_YELLOW_USED != 0)
                                {
                                    yellowJobCost = (consumableCost.Cost / consumableCost.Quantity) * usageRecord.JAT_HI_CAP_YELLOW_USED * 0.01;
                                    continue;  
                                }
                            }

                            if (string.Compare(consumableCost.ConsumableName, 0, consumableStdYellow, 0, consumableStdYellow.Length, true) == 0 ||
                                string.Compare(consumableCost.ConsumableName, consumableYellow, true) == 0)
                            {
                                if(usageRecord.JAT_STD_YELLOW_USED != 0)
                                {
                                    yellowJobCost = (consumableCost.Cost / consumableCost.Quantity) * usageRecord.JAT_STD_YELLOW_USED * 0.01;
                                    continue;  
                                }
                            }

                            if (string.Compare(consumableCost.ConsumableName, 0, consumableHiCapBlack, 0, consumableHiCapBlack.Length, true) == 0 ||
                                string.Compare(consumableCost.ConsumableName, consumableBlack, true) == 0)
                            {
                                if(usageRecord.JAT_HI_CAP_BLACK_USED != 0)
                                {
                                    blackJobCost = (consumableCost.Cost / consumableCost.Quantity) * usageRecord.JAT_HI_CAP_BLACK_USED * 0.01;
                                    continue;  
                                }
                            }

                            if (string.Compare(consumableCost.ConsumableName, 0, consumableStdBlack, 0, consumableStdBlack.Length, true) == 0 ||
                                string.Compare(consumableCost.ConsumableName, consumableBlack, true) == 0)
                            {
                                if(usageRecord.JAT_STD_BLACK_USED != 0)
                                {
                                    blackJobCost = (consumableCost.Cost / consumableCost.Quantity) * usageRecord.JAT_STD_BLACK_USED * 0.01;
                                    continue;  
                                }
                            }

                            // The maintenance-kit names are compared whole, and the high-capacity
                            // column is tried before the standard one.
                            if (string.Compare(consumableCost.ConsumableName, consumableHiCapMaintKit, true) == 0 ||
                                string.Compare(consumableCost.ConsumableName, consumableMaintKit, true) == 0)
                            {
                                if(usageRecord.JAT_HI_CAP_MAINT_KIT_USED != 0)
                                {
                                    maintKitJobCost = (consumableCost.Cost / consumableCost.Quantity) * usageRecord.JAT_HI_CAP_MAINT_KIT_USED * 0.01;
                                    continue;  
                                }
                            }

                            if (string.Compare(consumableCost.ConsumableName, consumableStdMaintKit, true) == 0 ||
                                string.Compare(consumableCost.ConsumableName, consumableMaintKit, true) == 0)
                            {
                                if(usageRecord.JAT_STD_MAINT_KIT_USED != 0)
                                {
                                    maintKitJobCost = (consumableCost.Cost / consumableCost.Quantity) * usageRecord.JAT_STD_MAINT_KIT_USED * 0.01;
                                    continue;  
                                }
                            }
                            // Media matching mirrors the other overload but reads JAT_CUSTOM_TYPE,
                            // JAT_MEDIA_SIZE and JAT_MEDIA_TYPE. A stored single space trims to
                            // empty, so jobs saved without custom media take the plain-name path.
                            if (!bMedia)
                            {
                                bool bFlag = false;
                                custCombinage = "";
                                
                                //CHecking custom media from the usage record and trimming the media and to check the media type with the 
                                // respective media cost.
                                if (usageRecord.JAT_CUSTOM_TYPE != null && usageRecord.JAT_CUSTOM_TYPE.Trim() != "")
                                {
                                    // As in the other overload, a custom record can match only
                                    // entries that have a base type; the rewritten name then holds
                                    // the base media and size.
                                    if(consumableCost.CustomBaseType.Trim() != "")
                                    {
                                        custCombinage = usageRecord.JAT_CUSTOM_TYPE.Trim() +" "+usageRecord.JAT_MEDIA_SIZE.Trim();

                                        if ((string.Compare(consumableCost.ConsumableName, 0, custCombinage, 0, custCombinage.Length,true) == 0))
                                        {       //condition for checking if the media family selected is Paper it has to insert 
                                            // Plain paper as custom type else the custom type has to match with the window display.
                                            if (string.Compare(consumableCost.CustomBaseType, 0, mediaPaper,0,mediaPaper.Length,true)==0)
                                            {
                                                custCombinage = mediaPlain + " " + consumableCost.CustomBaseType + " " + usageRecord.JAT_MEDIA_SIZE;
                                            }
                                            else
                                            {
                                                custCombinage = consumableCost.CustomBaseType + " " + usageRecord.JAT_MEDIA_SIZE;
                                            }
                                        }
                                    }
                                    bFlag = true;
                                }
                                
                                // A record without custom media compares the entry's own name,
                                // with mediaPlain in front when that name starts with mediaPaper.
                                if (bFlag == false)
                                {   // This condition for checking for media in database is done by checking the family of media loaded in database.
                                    // if the type of media is paper then "Plain Paper" has to preceeded than the media family selected 
                                    if (string.Compare(consumableCost.ConsumableName, 0, mediaPaper, 0, mediaPaper.Length, true) == 0)
                                    {
                                        custCombinage = mediaPlain + " " + consumableCost.ConsumableName;
                                    }
                                    else
                                    {
                                        custCombinage = consumableCost.ConsumableName;
                                    }
                                }
                                
                                // this condition is for printing the media cost in the database with media size
                                if (string.Compare(usageRecord.JAT_MEDIA_TYPE, 0, mediaPaper,0,mediaPaper.Length,true)==0)
                                {
                                    // Example: a record with media type M, which starts with
                                    // mediaPaper, and size S matches when custCombinage equals
                                    // mediaPlain, M and S joined by spaces, ignoring case.
                                    if (string.Compare(custCombinage, mediaPlain + " " + usageRecord.JAT_MEDIA_TYPE + " " + usageRecord.JAT_MEDIA_SIZE, true) == 0)
                                    {
                                        mediaCost = (consumableCost.Cost / consumableCost.Quantity) * usageRecord.JAT_SHEETS_PRINTED;
                                        bMedia = true;
                                        continue; 
                                    }
                                }
                                else
                                {
                                    if (string.Compare(custCombinage, usageRecord.JAT_MEDIA_TYPE + " " + usageRecord.JAT_MEDIA_SIZE, true) == 0)
                                    {
                                        mediaCost = (consumableCost.Cost / consumableCost.Quantity) * usageRecord.JAT_SHEETS_PRINTED;
                                        bMedia = true;
                                        continue;
                                    }
                                }

                            }
                            // Capacity-based cost is added for every entry that passes the date
                            // test and reaches this point, in the same way as in the
                            // downloaded-job overload.
                            foreach (CConsumableCapacity consumableCapacity in consumableCapacityCollection)
                            {
                                if (string.Compare(consumableCapacity.ConsumableName, consumableCost.ConsumableName, true) == 0 &&
                                    consumableCapacity.Capacity != 0 && consumableCost.Quantity != 0 && consumableCost.Cost != 0)
                                {
                                    staplerJobCost += (usageRecord.JAT_SIDES_PRINTED / consumableCapacity.Capacity) * (consumableCost.Cost / consumableCost.Quantity);

                                }
                            }
                        }
                    }
                }

                // The total follows the same configuration rule as the other overload and is keyed
                // on the first cost entry's model.
                CUATConfig uatConfig = new CUATConfig();
                if (consumableCostCollection.Count != 0)
                {
                    if (uatConfig.IsIncludeMediaCost(consumableCostCollection[0].PrinterModel))
                    {
                        totalJobCost = mediaCost + cyanJobCost + magentaJobCost + yellowJobCost + blackJobCost + maintKitJobCost + staplerJobCost;
                    }
                    else
                    {
                        totalJobCost = cyanJobCost + magentaJobCost + yellowJobCost + blackJobCost + maintKitJobCost + staplerJobCost;

                    }
                }
            }
        }
        #endregion

        /// <summary>
        /// Returns the stored jobs of one user name, optionally narrowed by FormViewFilter and
        /// ordered by setSortOrder. An empty result is an empty collection, and any failure
        /// disposes the wrapper and rethrows.
        /// </summary>
        public CUsageRecordCollection GetUserUsageRecords(string userName, CUILayout uiLayout)
        {
            DataSet dataSet=null;
            string sqlString;
            string sqlWhere;
          
            CUsageRecordCollection usageRecordCollection = new CUsageRecordCollection();

            int errorCode;

            CUATDataSet uatDataSet=null;
            try
            {
                string[] dataSetTables = new String[1] {"JOB_ACC_TABLE"};                
                uatDataSet = new CUATDataSet(dataSetTables);
                CUATDatabase database = new CUATDatabase();

                enErrorCodes errCode = uatDataSet.GetDataSet(ref dataSet);
                if (errCode != enErrorCodes.Success)
                {
                    UATException ex = new UATException(errCode, "");
                    uatDataSet = null;
                    throw ex;
                }
                if (dataSet == null)
                {
                    UATException uatEx = new UATException(errCode, "");
                    throw uatEx;
                }
       
                
                sqlWhere = "";
                if (uiLayout != null)
                {
                    // FormViewFilter is consulted only when the layout is not set to show all
                    // records. A null layout gives no filter, and setSortOrder then orders by
                    // JAT_END_TIME.
                    if (uiLayout.m_isViewAllRecords != 1)
                    {
                        sqlWhere = FormViewFilter(uiLayout);
                    }
                }

                if (sqlWhere != "")
                {
                    // The user name is escaped with FixQuotes and compared exactly. Example: user
                    // it's with a view filter F gives SELECT * FROM JOB_ACC_TABLE WHERE (USER_NAME
                    // = 'it''s') AND F, followed by the sort suffix.
                    sqlString = string.Format("SELECT * FROM {0} WHERE ({1} = '{2}') AND {3}", "JOB_ACC_TABLE", "USER_NAME", FixQuotes(userName), sqlWhere);
                }
                else
                {
                    sqlString = string.Format("SELECT * FROM {0} WHERE {1} = '{2}'", "JOB_ACC_TABLE", "USER_NAME", FixQuotes(userName));
                }
                // setSortOrder always ends the text with a semicolon, either after an ORDER BY
                // list or on its own.
                sqlString = sqlString + this.setSortOrder(uiLayout);

                errorCode = database.ExecuteQuery(dbConnection, sqlString, "JOB_ACC_TABLE", ref dataSet);
                if (errorCode != 0)
                {
                    UATException uatException = new UATException(enErrorCodes.ExecuteNonQueryFAILED, "");
                    throw uatException;
                }

                // Columns are copied field by field into a new CUsageRecord. Empty numeric text
                // becomes 0 and empty time text becomes DateTime.MinValue, because Convert
                // receives null.
                foreach (DataRow dataRow in dataSet.Tables["JOB_ACC_TABLE"].Rows)
                {
                    CUsageRecord usageRecord = new CUsageRecord();

                    usageRecord.MAC_ADDRESS = dataRow["MAC_ADDRESS"].ToString();
                    usageRecord.USER_NAME = dataRow["USER_NAME"].ToString();
                    usageRecord.PRINTER_MODEL = dataRow["PRINTER_MODEL"].ToString();
                    usageRecord.CT_CONSU_NAME = dataRow["CT_CONSU_NAME"].ToString();
                    usageRecord.JAT_PROTOCOL = dataRow["JAT_PROTOCOL"].ToString();
                    usageRecord.JAT_FILE_NAME = dataRow["JAT_FILE_NAME"].ToString();
                    usageRecord.JAT_JOB_NAME = dataRow["JAT_JOB_NAME"].ToString();
                    usageRecord.JAT_HOST_NAME = dataRow["JAT_HOST_NAME"].ToString();

                    string tempStrForConversion;

                    tempStrForConversion = dataRow["JAT_SHEETS_PRINTED"].ToString();
                    usageRecord.JAT_SHEETS_PRINTED = Convert.ToUInt32((tempStrForConversion == "" ? null : tempStrForConversion));
                    tempStrForConversion = dataRow["JAT_SIDES_PRINTED"].ToString();
                    usageRecord.JAT_SIDES_PRINTED = Convert.ToUInt32((tempStrForConversion == "" ? null : tempStrForConversion));

                    tempStrForConversion = dataRow["JAT_START_TIME"].ToString();
                    usageRecord.JAT_START_TIME = Convert.ToDateTime((tempStrForConversion == "" ? null : tempStrForConversion));

                    tempStrForConversion = dataRow["JAT_END_TIME"].ToString();
                    usageRecord.JAT_END_TIME = Convert.ToDateTime((tempStrForConversion == "" ? null : tempStrForConversion));

                    usageRecord.JAT_MEDIA_TYPE = dataRow["JAT_MEDIA_TYPE"].ToString();
                    usageRecord.JAT_CUSTOM_TYPE = dataRow["JAT_CUSTOM_TYPE"].ToString();
                    usageRecord.JAT_MEDIA_SIZE = dataRow["JAT_MEDIA_SIZE"].ToString();

                    tempStrForConversion = dataRow["JAT_HI_CAP_CYAN_USED"].ToString();
                    usageRecord.JAT_HI_CAP_CYAN_USED = Convert.ToDouble((tempStrForConversion == "" ? null : tempStrForConversion));
                    tempStrForConversion = dataRow["JAT_HI_CAP_MAGENTA_USED"].ToString();
                    usageRecord.JAT_HI_CAP_MAGENTA_USED = Convert.ToDouble((tempStrForConversion == "" ? null : tempStrForConversion));
                    tempStrForConversion = dataRow["JAT_HI_CAP_YELLOW_USED"].ToString();
                    usageRecord.JAT_HI_CAP_YELLOW_USED = Convert.ToDouble((tempStrForConversion == "" ? null : tempStrForConversion));
                    tempStrForConversion = dataRow["JAT_HI_CAP_BLACK_USED"].ToString();
                    usageRecord.JAT_HI_CAP_BLACK_USED = Convert.ToDouble((tempStrForConversion == "" ? null : tempStrForConversion));
                    tempStrForConversion = dataRow["JAT_HI_CAP_MAINT_KIT_USED"].ToString();
                    usageRecord.JAT_HI_CAP_MAINT_KIT_USED = Convert.ToDouble((tempStrForConversion == "" ? null : tempStrForConversion));

                    tempStrForConversion = dataRow["JAT_STD_CYAN_USED"].ToString();
                    usageRecord.JAT_STD_CYAN_USED = Convert.ToDouble((tempStrForConversion == "" ? null : tempStrForConversion));
                    tempStrForConversion = dataRow["JAT_STD_MAGENTA_USED"].ToString();
                    usageRecord.JAT_STD_MAGENTA_USED = Convert.ToDouble((tempStrForConversion == "" ? null : tempStrForConversion));
                    tempStrForConversion = dataRow["JAT_STD_YELLOW_USED"].ToString();
                    usageRecord.JAT_STD_YELLOW_USED = Convert.ToDouble((tempStrForConversion == "" ? null : tempStrForConversion));
                    tempStrForConversion = dataRow["JAT_STD_BLACK_USED"].ToString();
                    usageRecord.JAT_STD_BLACK_USED = Convert.ToDouble((tempStrForConversion == "" ? null : tempStrForConversion));
                    tempStrForConversion = dataRow["JAT_STD_MAINT_KIT_USED"].ToString();
                    usageRecord.JAT_STD_MAINT_KIT_USED = Convert.ToDouble((tempStrForConversion == "" ? null : tempStrForConversion));

                    tempStrForConversion = dataRow["JAT_MEDIA_COST"].ToString();
                    usageRecord.JAT_MEDIA_COST = Convert.ToDouble((tempStrForConversion == "" ? null : tempStrForConversion));
                    tempStrForConversion = dataRow["JAT_TOTAL_JOB_COST"].ToString();
                    usageRecord.JAT_TOTAL_JOB_COST = Convert.ToDouble((tempStrForConversion == "" ? null : tempStrForConversion));

                    usageRecordCollection.Add(usageRecord);
                    
                }
                // The wrapper is disposed before returning on success; the catch disposes it on
                // failure.
                uatDataSet.Dispose();
                uatDataSet = null;
                return (usageRecordCollection);
            }
            catch
            {
                if (uatDataSet != null)
                {
                    uatDataSet.Dispose();
                    uatDataSet = null;
                }
                throw;
            }
            
        }
         
        /// <summary>
        /// Returns the usage records of the users of a user group.
        /// </summary>
        /// <param name="bAllCustomGroups">indicates wether to retrieve all the User groups assigned to users.</param>
        public CUsageRecordCollection GetUserGroupUsageRecords(string userGroupName, CUILayout uiLayout, bool bAllCustomGroups)
        {
            // Resolves a user group to its member names, queries their jobs with an OR list, and
            // applies the optional view filter and sort.
            DataSet dataSet=null; 
            string sqlString;
            string sqlWhere1;
            StringCollection usersCollection=null;
          
            CUsageRecordCollection usageRecordCollection = new CUsageRecordCollection();

            int errorCode;

            CUATDataSet uatDataSet = null;

            bool blankUserGroup = false;
            
            try
            {
                string[] dataSetTables = new String[1] { "JOB_ACC_TABLE" };               
                uatDataSet = new CUATDataSet(dataSetTables);
                CUATDatabase database = new CUATDatabase();
                CUsersData usersData = new CUsersData();

                // The group list comes from CUsersData on every call, so membership is read fresh
                // for each query.
                CUserGroupCollection userGroupCollection = usersData.GetUserGroups();

                usersCollection = new StringCollection();
        
                if (userGroupName != null && userGroupName != "")
                {
                    // Only the first group with exactly this name is used. Its members are added
                    // once each, since Contains is checked before Add.
                    foreach (CUserGroup userGrpInfo in userGroupCollection)
                    {
                        if (userGrpInfo.GroupName == userGroupName)
                        {
                        
                            foreach (CUser userInfo in userGrpInfo.userCollection)
                            {
                                if (!usersCollection.Contains(userInfo.UserName))
                                {
                                    usersCollection.Add(userInfo.UserName);
                                }
                            }
                            break;
                        }
                    }
                }
                else
                {

                    // With no group name, bAllCustomGroups false sets blankUserGroup and collects
                    // no names, so the query has no user condition. True gathers the members of
                    // every group with a non-empty name.
                    if (bAllCustomGroups == false)
                    {
                        blankUserGroup = true;  // This will select all users with blank usergroup names.                    
                    }
                    else
                    {
                        foreach (CUserGroup userGrpInfo in userGroupCollection)
                        {
                            if ( userGrpInfo.GroupName!="")
                            {

                                foreach (CUser userInfo in userGrpInfo.userCollection)
                                {
                                    if (!usersCollection.Contains(userInfo.UserName))
                                    {
                                        usersCollection.Add(userInfo.UserName);
                                    }
                                }
                            }
                        }
                    }
                }
                // An empty member list returns an empty collection without querying, unless
                // blankUserGroup is set. The wrapper is disposed first because this return skips
                // the normal end of the method.
                if (usersCollection.Count == 0 && !blankUserGroup) //We also need to check that the given group is not '' because all users of '' user group need to be returned.
                {
                    uatDataSet.Dispose();
                    uatDataSet = null;
                    return usageRecordCollection;
                }

                // The dataset is fetched only after the early return above, so a group without
                // members does not open it.
                enErrorCodes errCode = uatDataSet.GetDataSet(ref dataSet);
                if (errCode != enErrorCodes.Success)
                {
                    UATException ex = new UATException(errCode, "");
                    uatDataSet = null;
                    throw ex;
                }
                if (dataSet == null)
                {
                    UATException uatEx = new UATException(errCode, "");
                    throw uatEx;
                }
            
                // If group name selected for search is blank along with other user group
                // this is the handling for that condition
                string searchStr = "";
                // Example: members a and b give (USER_NAME = 'a') OR (USER_NAME = 'b'); any quotes
                // in the names are doubled by FixQuotes.
                if (usersCollection.Count > 0)
                {
                    foreach (string userName in usersCollection)
                    {
                        if (searchStr == "")
                        {
                            searchStr = "(USER_NAME = '" + FixQuotes(userName) + "')";
                        }
                        else
                        {
                            searchStr = searchStr + " OR (USER_NAME = '" + FixQuotes(userName) + "')";
                        }
                    }
                }
                        
                sqlWhere1 = "";
                if (uiLayout != null)
                {
                    if (uiLayout.m_isViewAllRecords != 1)
                    {
                        sqlWhere1 = FormViewFilter(uiLayout);
                    }
                }

                // The view filter is joined with AND to the parenthesised user list, or stands
                // alone when there is no user list.
                if (sqlWhere1 != null && sqlWhere1 != "")
                {
                    if (searchStr == null || searchStr == "")
                    {
                        searchStr = sqlWhere1;
                    }
                    else
                    {
                        searchStr = "(" + searchStr + ") AND " + sqlWhere1;
                    }
                }

                // With neither part, the SELECT has no WHERE, so every row of JOB_ACC_TABLE is
                // returned in the order setSortOrder decides.
                if (searchStr == null || searchStr == "")
                {
                    sqlString = string.Format("SELECT * FROM {0}", "JOB_ACC_TABLE");
                }
                else
                {
                    sqlString = string.Format("SELECT * FROM {0} WHERE {1}", "JOB_ACC_TABLE", searchStr);
                }
                
                sqlString = sqlString + setSortOrder(uiLayout);
                errorCode = database.ExecuteQuery(dbConnection, sqlString, "JOB_ACC_TABLE", ref dataSet);
                if (errorCode != 0)
                {
                    UATException uatException = new UATException(enErrorCodes.ExecuteNonQueryFAILED, "");
                    throw uatException;
                }
              
                // Rows are mapped to CUsageRecord objects with the same empty-to-default
                // conversions as in GetUserUsageRecords.
                foreach (DataRow dataRow in dataSet.Tables["JOB_ACC_TABLE"].Rows)
                {
                    CUsageRecord usageRecord = new CUsageRecord();

                    usageRecord.MAC_ADDRESS = dataRow["MAC_ADDRESS"].ToString();
                    usageRecord.USER_NAME = dataRow["USER_NAME"].ToString();
                    usageRecord.PRINTER_MODEL = dataRow["PRINTER_MODEL"].ToString();
                    usageRecord.CT_CONSU_NAME = dataRow["CT_CONSU_NAME"].ToString();
                    usageRecord.JAT_PROTOCOL = dataRow["JAT_PROTOCOL"].ToString();
                    usageRecord.JAT_FILE_NAME = dataRow["JAT_FILE_NAME"].ToString();
                    usageRecord.JAT_JOB_NAME = dataRow["JAT_JOB_NAME"].ToString();
                    usageRecord.JAT_HOST_NAME = dataRow["JAT_HOST_NAME"].ToString();

                    string tempStrForConversion;

                    tempStrForConversion = dataRow["JAT_SHEETS_PRINTED"].ToString();
                    usageRecord.JAT_SHEETS_PRINTED = Convert.ToUInt32((tempStrForConversion == "" ? null : tempStrForConversion));
                    tempStrForConversion = dataRow["JAT_SIDES_PRINTED"].ToString();
                    usageRecord.JAT_SIDES_PRINTED = Convert.ToUInt32((tempStrForConversion == "" ? null : tempStrForConversion));

                    tempStrForConversion = dataRow["JAT_START_TIME"].ToString();
                    usageRecord.JAT_START_TIME = Convert.ToDateTime((tempStrForConversion == "" ? null : tempStrForConversion));

                    tempStrForConversion = dataRow["JAT_END_TIME"].ToString();
                    usageRecord.JAT_END_TIME = Convert.ToDateTime((tempStrForConversion == "" ? null : tempStrForConversion));

                    usageRecord.JAT_MEDIA_TYPE = dataRow["JAT_MEDIA_TYPE"].ToString();
                    usageRecord.JAT_CUSTOM_TYPE = dataRow["JAT_CUSTOM_TYPE"].ToString();
                    usageRecord.JAT_MEDIA_SIZE = dataRow["JAT_MEDIA_SIZE"].ToString();

                    tempStrForConversion = dataRow["JAT_HI_CAP_CYAN_USED"].ToString();
                    usageRecord.JAT_HI_CAP_CYAN_USED = Convert.ToDouble((tempStrForConversion == "" ? null : tempStrForConversion));
                    tempStrForConversion = dataRow["JAT_HI_CAP_MAGENTA_USED"].ToString();
                    usageRecord.JAT_HI_CAP_MAGENTA_USED = Convert.ToDouble((tempStrForConversion == "" ? null : tempStrForConversion));
                    tempStrForConversion = dataRow["JAT_HI_CAP_YELLOW_USED"].ToString();
                    usageRecord.JAT_HI_CAP_YELLOW_USED = Convert.ToDouble((tempStrForConversion == "" ? null : tempStrForConversion));
                    tempStrForConversion = dataRow["JAT_HI_CAP_BLACK_USED"].ToString();
                    usageRecord.JAT_HI_CAP_BLACK_USED = Convert.ToDouble((tempStrForConversion == "" ? null : tempStrForConversion));
                    tempStrForConversion = dataRow["JAT_HI_CAP_MAINT_KIT_USED"].ToString();
                    usageRecord.JAT_HI_CAP_MAINT_KIT_USED = Convert.ToDouble((tempStrForConversion == "" ? null : tempStrForConversion));

                    tempStrForConversion = dataRow["JAT_STD_CYAN_USED"].ToString();
                    usageRecord.JAT_STD_CYAN_USED = Convert.ToDouble((tempStrForConversion == "" ? null : tempStrForConversion));
                    tempStrForConversion = dataRow["JAT_STD_MAGENTA_USED"].ToString();
                    usageRecord.JAT_STD_MAGENTA_USED = Convert.ToDouble((tempStrForConversion == "" ? null : tempStrForConversion));
                    tempStrForConversion = dataRow["JAT_STD_YELLOW_USED"].ToString();
                    usageRecord.JAT_STD_YELLOW_USED = Convert.ToDouble((tempStrForConversion == "" ? null : tempStrForConversion));
                    tempStrForConversion = dataRow["JAT_STD_BLACK_USED"].ToString();
                    usageRecord.JAT_STD_BLACK_USED = Convert.ToDouble((tempStrForConversion == "" ? null : tempStrForConversion));
                    tempStrForConversion = dataRow["JAT_STD_MAINT_KIT_USED"].ToString();
                    usageRecord.JAT_STD_MAINT_KIT_USED = Convert.ToDouble((tempStrForConversion == "" ? null : tempStrForConversion));

                    tempStrForConversion = dataRow["JAT_MEDIA_COST"].ToString();
                    usageRecord.JAT_MEDIA_COST = Convert.ToDouble((tempStrForConversion == "" ? null : tempStrForConversion));
                    tempStrForConversion = dataRow["JAT_TOTAL_JOB_COST"].ToString();
                    usageRecord.JAT_TOTAL_JOB_COST = Convert.ToDouble((tempStrForConversion == "" ? null : tempStrForConversion));
                
                    usageRecordCollection.Add(usageRecord);
                   
                }
                // The wrapper is disposed before returning the filled collection; failures are
                // cleaned up in the catch.
                uatDataSet.Dispose();
                uatDataSet = null;
                return (usageRecordCollection);
            }
            catch
            {
                if (uatDataSet != null)
                {
                    uatDataSet.Dispose();
                    uatDataSet = null;
                }
                throw;
            }
            
        }

        /// <summary>
        /// Returns the stored jobs of one printer, chosen by MAC address. AddJobRecords and
        /// customData call it with a null layout to get all of the printer's rows ordered by
        /// JAT_END_TIME ascending.
        /// </summary>
        public CUsageRecordCollection GetPrinterUsageRecords(string printerMacAddress, CUILayout uiLayout)
        {
            DataSet dataSet = null;
            string sqlString;
            string sqlWhere;
          
            CUsageRecordCollection usageRecordCollection = new CUsageRecordCollection();

            int errorCode;

            CUATDataSet uatDataSet = null;
            try
            {
                string[] dataSetTables = new String[1] { "JOB_ACC_TABLE" };
                               
                uatDataSet = new CUATDataSet(dataSetTables);
                CUATDatabase database = new CUATDatabase();

                enErrorCodes errCode = uatDataSet.GetDataSet(ref dataSet);
                if (errCode != enErrorCodes.Success)
                {
                    UATException ex = new UATException(errCode, "");
                    uatDataSet = null;
                    throw ex;
                }
                if (dataSet == null)
                {
                    UATException uatEx = new UATException(errCode, "");
                    throw uatEx;
                }
            
                                
                sqlWhere = "";
                if (uiLayout != null)
                {
                    if (uiLayout.m_isViewAllRecords != 1)
                    {
                        sqlWhere = FormViewFilter(uiLayout);
                    }
                }

                if (sqlWhere != "")
                {
                    // The MAC address goes through QuoteSqlValue, so a null address becomes an
                    // empty string inside the quotes.
                    sqlString = string.Format("SELECT * FROM {0} WHERE ({1} = '{2}') AND {3}", "JOB_ACC_TABLE", "MAC_ADDRESS", QuoteSqlValue(printerMacAddress), sqlWhere);
                }
                else
                {
                    sqlString = string.Format("SELECT * FROM {0} WHERE {1} = '{2}'", "JOB_ACC_TABLE", "MAC_ADDRESS", QuoteSqlValue(printerMacAddress));
                }
                sqlString = sqlString + this.setSortOrder(uiLayout);
                errorCode = database.ExecuteQuery(dbConnection, sqlString, "JOB_ACC_TABLE", ref dataSet);
                if (errorCode != 0)
                {
                    UATException uatException = new UATException(enErrorCodes.ExecuteNonQueryFAILED, "");
                    throw uatException;
                }

                // Each row is mapped to a CUsageRecord with empty numeric text as 0 and empty
                // times as DateTime.MinValue.
                foreach (DataRow dataRow in dataSet.Tables["JOB_ACC_TABLE"].Rows)
                {
                    CUsageRecord usageRecord = new CUsageRecord();

                    usageRecord.MAC_ADDRESS = dataRow["MAC_ADDRESS"].ToString();
                    usageRecord.USER_NAME = dataRow["USER_NAME"].ToString();
                    usageRecord.PRINTER_MODEL = dataRow["PRINTER_MODEL"].ToString();
                    usageRecord.CT_CONSU_NAME = dataRow["CT_CONSU_NAME"].ToString();
                    usageRecord.JAT_PROTOCOL = dataRow["JAT_PROTOCOL"].ToString();
                    usageRecord.JAT_FILE_NAME = dataRow["JAT_FILE_NAME"].ToString();
                    usageRecord.JAT_JOB_NAME = dataRow["JAT_JOB_NAME"].ToString();
                    usageRecord.JAT_HOST_NAME = dataRow["JAT_HOST_NAME"].ToString();

                    string tempStrForConversion;

                    tempStrForConversion = dataRow["JAT_SHEETS_PRINTED"].ToString();
                    usageRecord.JAT_SHEETS_PRINTED = Convert.ToUInt32((tempStrForConversion == "" ? null : tempStrForConversion));
                    tempStrForConversion = dataRow["JAT_SIDES_PRINTED"].ToString();
                    usageRecord.JAT_SIDES_PRINTED = Convert.ToUInt32((tempStrForConversion == "" ? null : tempStrForConversion));

                    tempStrForConversion = dataRow["JAT_START_TIME"].ToString();
                    usageRecord.JAT_START_TIME = Convert.ToDateTime((tempStrForConversion == "" ? null : tempStrForConversion));

                    tempStrForConversion = dataRow["JAT_END_TIME"].ToString();
                    usageRecord.JAT_END_TIME = Convert.ToDateTime((tempStrForConversion == "" ? null : tempStrForConversion));

                    usageRecord.JAT_MEDIA_TYPE = dataRow["JAT_MEDIA_TYPE"].ToString();
                    usageRecord.JAT_CUSTOM_TYPE = dataRow["JAT_CUSTOM_TYPE"].ToString();
                    usageRecord.JAT_MEDIA_SIZE = dataRow["JAT_MEDIA_SIZE"].ToString();

                    tempStrForConversion = dataRow["JAT_HI_CAP_CYAN_USED"].ToString();
                    usageRecord.JAT_HI_CAP_CYAN_USED = Convert.ToDouble((tempStrForConversion == "" ? null : tempStrForConversion));
                    tempStrForConversion = dataRow["JAT_HI_CAP_MAGENTA_USED"].ToString();
                    usageRecord.JAT_HI_CAP_MAGENTA_USED = Convert.ToDouble((tempStrForConversion == "" ? null : tempStrForConversion));
                    tempStrForConversion = dataRow["JAT_HI_CAP_YELLOW_USED"].ToString();
                    usageRecord.JAT_HI_CAP_YELLOW_USED = Convert.ToDouble((tempStrForConversion == "" ? null : tempStrForConversion));
                    tempStrForConversion = dataRow["JAT_HI_CAP_BLACK_USED"].ToString();
                    usageRecord.JAT_HI_CAP_BLACK_USED = Convert.ToDouble((tempStrForConversion == "" ? null : tempStrForConversion));
                    tempStrForConversion = dataRow["JAT_HI_CAP_MAINT_KIT_USED"].ToString();
                    usageRecord.JAT_HI_CAP_MAINT_KIT_USED = Convert.ToDouble((tempStrForConversion == "" ? null : tempStrForConversion));

                    tempStrForConversion = dataRow["JAT_STD_CYAN_USED"].ToString();
                    usageRecord.JAT_STD_CYAN_USED = Convert.ToDouble((tempStrForConversion == "" ? null : tempStrForConversion));
                    tempStrForConversion = dataRow["JAT_STD_MAGENTA_USED"].ToString();
                    usageRecord.JAT_STD_MAGENTA_USED = Convert.ToDouble((tempStrForConversion == "" ? null : tempStrForConversion));
                    tempStrForConversion = dataRow["JAT_STD_YELLOW_USED"].ToString();
                    usageRecord.JAT_STD_YELLOW_USED = Convert.ToDouble((tempStrForConversion == "" ? null : tempStrForConversion));
                    tempStrForConversion = dataRow["JAT_STD_BLACK_USED"].ToString();
                    usageRecord.JAT_STD_BLACK_USED = Convert.ToDouble((tempStrForConversion == "" ? null : tempStrForConversion));
                    tempStrForConversion = dataRow["JAT_STD_MAINT_KIT_USED"].ToString();
                    usageRecord.JAT_STD_MAINT_KIT_USED = Convert.ToDouble((tempStrForConversion == "" ? null : tempStrForConversion));

                    tempStrForConversion = dataRow["JAT_MEDIA_COST"].ToString();
                    usageRecord.JAT_MEDIA_COST = Convert.ToDouble((tempStrForConversion == "" ? null : tempStrForConversion));
                    tempStrForConversion = dataRow["JAT_TOTAL_JOB_COST"].ToString();
                    usageRecord.JAT_TOTAL_JOB_COST = Convert.ToDouble((tempStrForConversion == "" ? null : tempStrForConversion));
                    

                    usageRecordCollection.Add(usageRecord);
                   
                }
                uatDataSet.Dispose();
                uatDataSet = null;
                return (usageRecordCollection);
            }
            catch
            {
                if (uatDataSet != null)
                {
                    uatDataSet.Dispose();
                    uatDataSet = null;
                }
                throw;
            }
            
        }
        /// <summary>
        /// Collects the printers of one or more printer groups, keeps those whose CanDownload fits
        /// typeofnode, and returns their stored jobs with the optional view filter and sort. Values
        /// of typeofnode other than manualgroup, defaultgroup and customgroup select no printer and
        /// give an empty collection.
        /// </summary>
        public CUsageRecordCollection GetPrinterGroupUsageRecords(string printerGroupName, CUILayout uiLayout, bool bAllCustomGroups, string typeofnode)
        {
            DataSet dataSet=null;

            string sqlString;
            string sqlWhere1;
            string sqlWhere;
            
            StringCollection printersCollection;

            CUsageRecordCollection usageReportCollection = new CUsageRecordCollection();

            int errorCode;

            CUATDataSet uatDataSet = null;
            
            try
            {
                string[] dataSetTables = new String[1] { "JOB_ACC_TABLE" };                
                uatDataSet = new CUATDataSet(dataSetTables);
                CUATDatabase database = new CUATDatabase();
                
                CPrintersData printersData = new CPrintersData();

                // tmpPrinterGroupCollection gathers the groups to search before the dataset is
                // opened; printers are taken from it further down.
                CPrinterGroupCollection printerGroupCollection = printersData.GetPrinterGroups();
                CPrinterGroupCollection tmpPrinterGroupCollection = new CPrinterGroupCollection();

                // A named group contributes only its first exact match.
                if (printerGroupName != null && printerGroupName != "")
                {
                    foreach (CPrinterGroup printerGroupInfo in printerGroupCollection)
                    {
                        if (printerGroupInfo.GroupName == printerGroupName)
                        {
                            tmpPrinterGroupCollection.Add(printerGroupInfo);
                            break;
                        }
                    }
                }
                else
                {
                    foreach (CPrinterGroup printerGroupInfo in printerGroupCollection)
                    {
                        // Without a name, bAllCustomGroups true takes every group that is not a
                        // model group.
                        if (bAllCustomGroups == true)
                        {
                            if (printerGroupInfo.IsModelGroup == false)
                            {
                                tmpPrinterGroupCollection.Add(printerGroupInfo);
                            }
                        }
                        if (bAllCustomGroups == false)
                        {
                            // bAllCustomGroups false takes model groups instead. Such a group is
                            // added once for each of its printers that fits typeofnode, so it may
                            // appear several times; the MAC check below still keeps each printer
                            // once.
                            if (printerGroupInfo.IsModelGroup == true)
                            {
                                for(int printID =0; printID<printerGroupInfo.printerCollection.Count;printID++)
                                {
                                    if ((typeofnode.Equals("manualgroup")) && printerGroupInfo.printerCollection[printID].CanDownload == false )
                                    {
                                        tmpPrinterGroupCollection.Add(printerGroupInfo);
                                    }
                                    else if ((typeofnode.Equals("defaultgroup")) && (printerGroupInfo.printerCollection[printID].CanDownload == true ) )
                                    {
                                        tmpPrinterGroupCollection.Add(printerGroupInfo);
                                    }
                                }
                            }
                        }
                    }
                }
                
                enErrorCodes errCode = uatDataSet.GetDataSet(ref dataSet);
                
                if (errCode != enErrorCodes.Success)
                {
                    UATException ex = new UATException(errCode, "");
                    uatDataSet = null;
                    throw ex;
                }
                if (dataSet == null)
                {
                    UATException uatEx = new UATException(errCode, "");
                    throw uatEx;
                }

                // printersCollection holds the distinct MAC addresses that go into the WHERE
                // clause.
                printersCollection = new StringCollection();
                sqlWhere = "";
            
                foreach (CPrinterGroup printerGrpInfo in tmpPrinterGroupCollection)
                {
                    foreach (CPrinter printerInfo in printerGrpInfo.printerCollection)
                    {
                        // A MAC address already seen in an earlier group is skipped. Otherwise
                        // manualgroup takes printers with CanDownload false, defaultgroup those
                        // with CanDownload true, and customgroup all of them.
                        if (!printersCollection.Contains(printerInfo.MacAddress))
                        {
                        // Take the printers depending on the group type selected
                        if((typeofnode.Equals("manualgroup")) && printerInfo.CanDownload == false)
                        {
                            printersCollection.Add(printerInfo.MacAddress);
                        }
                        else if ((typeofnode.Equals("defaultgroup")) && printerInfo.CanDownload == true)
                        {
                            printersCollection.Add(printerInfo.MacAddress);
                        }
                        else if (typeofnode.Equals("customgroup"))
                        {
                            printersCollection.Add(printerInfo.MacAddress);
                        }
                        }
                    }
                }

                // Example: addresses x and y give (MAC_ADDRESS = 'x') OR (MAC_ADDRESS = 'y'), each
                // value passed through QuoteSqlValue.
                foreach (string macAddress in printersCollection)
                {
                    if (sqlWhere == "")
                    {
                        sqlWhere = "(MAC_ADDRESS = '" + QuoteSqlValue(macAddress) + "')";
                    }
                    else
                    {
                        sqlWhere = sqlWhere + " OR (MAC_ADDRESS = '" + QuoteSqlValue(macAddress) + "')";
                    }
                }
                // No matching printer means no query: the wrapper is disposed and an empty
                // collection is returned.
                if (sqlWhere == "")
                {
                    uatDataSet.Dispose();
                    uatDataSet = null;
                    return usageReportCollection;
                }
                
                sqlWhere1 = "";
                if (uiLayout != null)
                {
                    if (uiLayout.m_isViewAllRecords != 1)
                    {
                        sqlWhere1 = FormViewFilter(uiLayout);
                    }
                }

                // The view filter is joined with AND to the parenthesised printer list.
                if (sqlWhere1 != "")
                {
                    sqlWhere = "(" + sqlWhere + ") AND " + sqlWhere1;
                }

                sqlString = string.Format("SELECT * FROM {0} WHERE {1}", "JOB_ACC_TABLE", sqlWhere);
                sqlString = sqlString + this.setSortOrder(uiLayout);
                errorCode = database.ExecuteQuery(dbConnection, sqlString, "JOB_ACC_TABLE", ref dataSet);
                if (errorCode != 0)
                {
                    UATException uatException = new UATException(enErrorCodes.ExecuteNonQueryFAILED, "");
                    throw uatException;
                }
                
                // The result rows are mapped to CUsageRecord objects with the same conversions as
                // the other readers.
                foreach (DataRow dataRow in dataSet.Tables["JOB_ACC_TABLE"].Rows)
                {
                    CUsageRecord usageReport = new CUsageRecord();

                    usageReport.MAC_ADDRESS = dataRow["MAC_ADDRESS"].ToString();
                    usageReport.USER_NAME = dataRow["USER_NAME"].ToString();
                    usageReport.PRINTER_MODEL = dataRow["PRINTER_MODEL"].ToString();
                    usageReport.CT_CONSU_NAME = dataRow["CT_CONSU_NAME"].ToString();
                    usageReport.JAT_PROTOCOL = dataRow["JAT_PROTOCOL"].ToString();
                    usageReport.JAT_FILE_NAME = dataRow["JAT_FILE_NAME"].ToString();
                    usageReport.JAT_JOB_NAME = dataRow["JAT_JOB_NAME"].ToString();
                    usageReport.JAT_HOST_NAME = dataRow["JAT_HOST_NAME"].ToString();

                    string tempStrForConversion;

                    tempStrForConversion = dataRow["JAT_SHEETS_PRINTED"].ToString();
                    usageReport.JAT_SHEETS_PRINTED = Convert.ToUInt32((tempStrForConversion == "" ? null : tempStrForConversion));
                    tempStrForConversion = dataRow["JAT_SIDES_PRINTED"].ToString();
                    usageReport.JAT_SIDES_PRINTED = Convert.ToUInt32((tempStrForConversion == "" ? null : tempStrForConversion));

                    tempStrForConversion = dataRow["JAT_START_TIME"].ToString();
                    usageReport.JAT_START_TIME = Convert.ToDateTime((tempStrForConversion == "" ? null : tempStrForConversion));

                    tempStrForConversion = dataRow["JAT_END_TIME"].ToString();
                    usageReport.JAT_END_TIME = Convert.ToDateTime((tempStrForConversion == "" ? null : tempStrForConversion));

                    usageReport.JAT_MEDIA_TYPE = dataRow["JAT_MEDIA_TYPE"].ToString();
                    usageReport.JAT_CUSTOM_TYPE = dataRow["JAT_CUSTOM_TYPE"].ToString();
                    usageReport.JAT_MEDIA_SIZE = dataRow["JAT_MEDIA_SIZE"].ToString();

                    tempStrForConversion = dataRow["JAT_HI_CAP_CYAN_USED"].ToString();
                    usageReport.JAT_HI_CAP_CYAN_USED = Convert.ToDouble((tempStrForConversion == "" ? null : tempStrForConversion));
                    tempStrForConversion = dataRow["JAT_HI_CAP_MAGENTA_USED"].ToString();
                    usageReport.JAT_HI_CAP_MAGENTA_USED = Convert.ToDouble((tempStrForConversion == "" ? null : tempStrForConversion));
                    tempStrForConversion = dataRow["JAT_HI_CAP_YELLOW_USED"].ToString();
                    usageReport.JAT_HI_CAP_YELLOW_USED = Convert.ToDouble((tempStrForConversion == "" ? null : tempStrForConversion));
                    tempStrForConversion = dataRow["JAT_HI_CAP_BLACK_USED"].ToString();
                    usageReport.JAT_HI_CAP_BLACK_USED = Convert.ToDouble((tempStrForConversion == "" ? null : tempStrForConversion));
                    tempStrForConversion = dataRow["JAT_HI_CAP_MAINT_KIT_USED"].ToString();
                    usageReport.JAT_HI_CAP_MAINT_KIT_USED = Convert.ToDouble((tempStrForConversion == "" ? null : tempStrForConversion));

                    tempStrForConversion = dataRow["JAT_STD_CYAN_USED"].ToString();
                    usageReport.JAT_STD_CYAN_USED = Convert.ToDouble((tempStrForConversion == "" ? null : tempStrForConversion));
                    tempStrForConversion = dataRow["JAT_STD_MAGENTA_USED"].ToString();
                    usageReport.JAT_STD_MAGENTA_USED = Convert.ToDouble((tempStrForConversion == "" ? null : tempStrForConversion));
                    tempStrForConversion = dataRow["JAT_STD_YELLOW_USED"].ToString();
                    usageReport.JAT_STD_YELLOW_USED = Convert.ToDouble((tempStrForConversion == "" ? null : tempStrForConversion));
                    tempStrForConversion = dataRow["JAT_STD_BLACK_USED"].ToString();
                    usageReport.JAT_STD_BLACK_USED = Convert.ToDouble((tempStrForConversion == "" ? null : tempStrForConversion));
                    tempStrForConversion = dataRow["JAT_STD_MAINT_KIT_USED"].ToString();
                    usageReport.JAT_STD_MAINT_KIT_USED = Convert.ToDouble((tempStrForConversion == "" ? null : tempStrForConversion));

                    tempStrForConversion = dataRow["JAT_MEDIA_COST"].ToString();
                    usageReport.JAT_MEDIA_COST = Convert.ToDouble((tempStrForConversion == "" ? null : tempStrForConversion));
                    tempStrForConversion = dataRow["JAT_TOTAL_JOB_COST"].ToString();
                    usageReport.JAT_TOTAL_JOB_COST = Convert.ToDouble((tempStrForConversion == "" ? null : tempStrForConversion));
                
                    usageReportCollection.Add(usageReport);
                   
                }
                uatDataSet.Dispose();
                uatDataSet = null;
                return (usageReportCollection);
            }
            catch
            {
                if (uatDataSet != null)
                {
                    uatDataSet.Dispose();
                    uatDataSet = null;
                }
                throw;
            }
        }

        /// <summary>
        /// Totals the given records into a CUsageSummary without touching the database. The
        /// collection is passed by reference but only read.
        /// </summary>
        public CUsageSummary GetUsageSummary(ref CUsageRecordCollection usageRecordCollection)
        {
            CUsageSummary usageSummary = new CUsageSummary();

            try
            {
                long totalJobs = 0;
                long totalSheets = 0;
                long totalPaperJobs = 0;
                long totalTransparencyJobs = 0;

                double totalCost = 0.0;
                double totalTransparencyCost = 0.0;
                double totalPaperCost = 0.0;
                double sheetsPerJob = 0;
                double costPerPaper = 0;
                double costPerTransparency = 0;

                foreach (CUsageRecord usageRecord in usageRecordCollection)
                {
                    // totalPaperJobs and totalTransparencyJobs add sheets, not job counts, so the
                    // per-paper and per-transparency costs below are costs per sheet.
                    totalJobs++;
                    totalSheets += usageRecord.JAT_SHEETS_PRINTED;
                    totalCost += usageRecord.JAT_TOTAL_JOB_COST;
                    // A record counts as transparency when its media type starts with the
                    // mediaTransparency text, ignoring case. Every other record, including one
                    // with an empty media type, counts as paper.
                    if (string.Compare(usageRecord.JAT_MEDIA_TYPE, 0, mediaTransparency, 0, mediaTransparency.Length, true) == 0)
                    {
                        totalTransparencyCost += usageRecord.JAT_TOTAL_JOB_COST;
                        totalTransparencyJobs += usageRecord.JAT_SHEETS_PRINTED;
                    }
                    else
                    {
                        totalPaperCost += usageRecord.JAT_TOTAL_JOB_COST;
                        totalPaperJobs += usageRecord.JAT_SHEETS_PRINTED;
                    }
                }

                // Each ratio stays at 0 when its divisor is zero. Example: paper sheets 10 and 20
                // costing 1.0 and 2.0, plus 5 transparency sheets costing 0.5, give 3 jobs, 35
                // sheets, 11.67 sheets per job, 0.1 per paper sheet and 0.1 per transparency
                // sheet.
                if (totalJobs != 0)
                {
                    // Math.Round with two digits uses round-half-to-even by default, so a value
                    // exactly halfway goes to the even last digit.
                    sheetsPerJob = Math.Round((double)totalSheets / totalJobs, 2);
                }

                if (totalPaperJobs != 0)
                {
                    costPerPaper = Math.Round(totalPaperCost / totalPaperJobs, 2);
                }

                if (totalTransparencyJobs != 0)
                {
                    costPerTransparency = Math.Round(totalTransparencyCost / totalTransparencyJobs, 2);
                }

                usageSummary.TotalJobs = totalJobs;
                usageSummary.TotalSheets = totalSheets;
                // Only the total cost and the three ratios are rounded; the paper and transparency
                // cost totals are stored unrounded.
                usageSummary.TotalCost = Math.Round(totalCost, 2);
                usageSummary.SheetsPerJob = sheetsPerJob;
                usageSummary.CostPerPaper = costPerPaper;
                usageSummary.CostPerTransparency = costPerTransparency;
                usageSummary.TotalPaperJobs = totalPaperJobs;
                usageSummary.TotalTransparencyJobs = totalTransparencyJobs;
                usageSummary.TotalPaperJobCost = totalPaperCost;
                usageSummary.TotalTransparencyJobCost = totalTransparencyCost; 
            }
            catch
            {
                throw;
            }

            return (usageSummary);
        }

        /// <summary>
        /// Builds a report query from printer MAC addresses, user names and a whole-day date range,
        /// sorts it by validated keys, and then filters the rows in memory by printer type,
        /// protocol and media.
        /// </summary>
        public CUsageRecordCollection GetReportUsageRecords(string[] media, byte printerType, string[] protocol, StringCollection printers, StringCollection users, StringCollection sortKeys, DateTime startDate, DateTime endDate)
        {
            DataSet dataSet=null;
            string sqlString = "";
            string whereClause = "";
            string tmpUsersSearchClause ;
            string tmpPrintersSearchClause;
            string tmpDateSearchClause = "";
            string sqlOrderBy = ""; 
            CUsageRecordCollection usageRecordCollection = new CUsageRecordCollection();
 
            int errorCode;

            CUATDataSet uatDataSet=null;
            
            try
            {
                string[] dataSetTables = new string[1] { "JOB_ACC_TABLE" };                           
                uatDataSet = new CUATDataSet(dataSetTables);

                
                CUATDatabase database = new CUATDatabase();
                // The en-US provider formats the month, day and year numbers of the date range.
                CultureInfo provider = new CultureInfo("en-US", false);
                
                enErrorCodes errCode = uatDataSet.GetDataSet(ref dataSet);
                if (errCode != enErrorCodes.Success)
                {
                    UATException ex = new UATException(errCode, "");
                    uatDataSet = null;
                    throw ex;
                }
                if (dataSet == null)
                {
                    UATException uatEx = new UATException(errCode, "");
                    throw uatEx;
                }


                // Check for input parameters and build select criteria / on-the-fly filtering criteria accordingly
                if (printers == null && users == null)
                {
                    // At least one of printers and users must be non-null; otherwise the report is
                    // refused with ReportInsufficientInput before any SQL is built.
                    UATException uatEx = new UATException(enErrorCodes.ReportInsufficientInput, "");
                    throw uatEx;
                }
                
                tmpUsersSearchClause = "";
                tmpPrintersSearchClause = "";

                // Users become a parenthesised list of quoted names. Example: a and b give
                // ('a','b').
                if (users != null)
                {
                    foreach (string user in users)
                    {
                        if (tmpUsersSearchClause == "")
                        {
                            tmpUsersSearchClause += "'" + FixQuotes(user) + "'";
                        }
                        else
                        {
                            tmpUsersSearchClause += ",'" + FixQuotes(user) + "'";
                        }
                    }

                    if (users.Count != 0)
                    {
                        tmpUsersSearchClause = "(" + tmpUsersSearchClause + ")";
                    }
                }

                // With printers given, the WHERE starts with MAC_ADDRESS IN the printer list and
                // adds USER_NAME IN the user list when there is one; without printers, only the
                // user list is used.
                if (printers != null)
                {
                    foreach (string printer in printers)
                    {
                        if (tmpPrintersSearchClause == "")
                        {
                            tmpPrintersSearchClause += "'" + QuoteSqlValue(printer) + "'";
                        }
                        else
                        {
                            tmpPrintersSearchClause += ",'" + QuoteSqlValue(printer) + "'";
                        }
                    }

                    if (printers.Count != 0)
                    {
                        tmpPrintersSearchClause = "(" + tmpPrintersSearchClause + ")";
                    }

                    whereClause = "MAC_ADDRESS IN " + tmpPrintersSearchClause;

                    if (tmpUsersSearchClause != "")
                    {
                        whereClause += " AND USER_NAME IN " + tmpUsersSearchClause;
                    }
                }
                else
                {
                    whereClause = "USER_NAME IN " + tmpUsersSearchClause;
                }

               

                // Updating the query to take date ranges in consideration
                tmpDateSearchClause =   "JAT_END_TIME BETWEEN #" + startDate.Date.Month.ToString(provider) + "/" + startDate.Date.Day.ToString(provider) + "/" + startDate.Date.Year.ToString(provider) + " 00:00:00 AM" + 
                                        "# AND #" + endDate.Date.Month.ToString(provider) + "/" + endDate.Date.Day.ToString(provider) + "/" + endDate.Date.Year.ToString(provider) + " 11:59:59 PM" 
                                        + "#";


                // The date condition covers whole days: from midnight of startDate to 11:59:59 PM
                // of endDate, both written as month/day/year for the # literal and joined with AND
                // to the name conditions. Example: equal start and end select that one whole day.
                whereClause = whereClause + " AND " + tmpDateSearchClause;

                // Only sort keys that name a CUsageRecord property, ignoring case, reach ORDER BY.
                // Each one is ascending, and other keys are dropped without error.
                if (sortKeys != null && sortKeys.Count != 0)
                {
                    sqlOrderBy = "";
                    foreach (string sortKey in sortKeys)
                    {
                        if (!IsUsageRecordColumn(sortKey))
                        {
                            continue;
                        }
                        if (sqlOrderBy == "")
                        {
                            sqlOrderBy = sortKey + " ASC";
                        }
                        else
                        {
                            sqlOrderBy = sqlOrderBy + ", " + sortKey + " ASC";
                        }
                    }
                }

                // Form the SQL query
                if (sqlOrderBy != "")
                {
                    // The ORDER BY order is kept through the in-memory filters below, because
                    // Select and createTable preserve row order.
                    sqlString = string.Format("SELECT * FROM {0} WHERE {1} ORDER BY {2};", "JOB_ACC_TABLE", whereClause, sqlOrderBy);
                }
                else
                {
                    sqlString = string.Format("SELECT * FROM {0} WHERE {1};", "JOB_ACC_TABLE", whereClause);
                }

                errorCode = database.ExecuteQuery(dbConnection, sqlString, "JOB_ACC_TABLE", ref dataSet);
                if (errorCode != 0)
                {
                    UATException uatException = new UATException(enErrorCodes.ExecuteNonQueryFAILED, "");
                    throw uatException;
                }

                // Select with no filter returns every loaded row; the printer-type filters below
                // may replace that array.
                DataRow[] rows = dataSet.Tables["JOB_ACC_TABLE"].Select();

                // Filter printer records based on the printer type
                if (printerType == (int)enPrinterType.Colour)
                {                    
                     // Colour keeps rows whose cyan, magenta and yellow amounts sum above zero in
                     // either the high-capacity or the standard columns. The sums are DataColumn
                     // expressions evaluated on the loaded table.
                     string strForSelect = "JAT_HI_CAP_CYAN_USED+JAT_HI_CAP_MAGENTA_USED+JAT_HI_CAP_YELLOW_USED>0 OR JAT_STD_CYAN_USED+JAT_STD_MAGENTA_USED+JAT_STD_YELLOW_USED>0" ;

                     rows = dataSet.Tables["JOB_ACC_TABLE"].Select(strForSelect);
                }

                if (printerType == (int)enPrinterType.Mono)
                {
                    // Mono keeps rows where both sums are zero; black and kit amounts affect
                    // neither test. Any other printerType keeps every row.
                    string strForSelect = "JAT_HI_CAP_CYAN_USED+JAT_HI_CAP_MAGENTA_USED+JAT_HI_CAP_YELLOW_USED=0 and JAT_STD_CYAN_USED+JAT_STD_MAGENTA_USED+JAT_STD_YELLOW_USED=0";
                     rows = dataSet.Tables["JOB_ACC_TABLE"].Select(strForSelect);
                }

                // Filter based on printer type - logic for on-the-fly filtering
                DataTable filteredTable = createTable("PrinterType",rows);

                // Filter based on protocol
                String filter ="";
                // Protocol filtering: if the first protocol is All Protocol, no filter is set.
                // Otherwise rows with an empty protocol, or whose protocol contains any listed
                // value, are kept.
                bool noFilterFirsTime =true;

                if (protocol != null)
                {
                    foreach (string proto in protocol)
                    {
                        if ((noFilterFirsTime) && (proto == "All Protocol"))
                            break;                       

                        if (noFilterFirsTime == true)
						{
							// The first value also admits rows with an empty JAT_PROTOCOL, so jobs
							// without a protocol always pass once a filter exists. Example: values
							// a and b give JAT_PROTOCOL= ''  OR JAT_PROTOCOL LIKE '*a*' OR
							// JAT_PROTOCOL LIKE '*b*'.
							filter = "JAT_PROTOCOL= ''  OR JAT_PROTOCOL LIKE '*" + FixQuotes(proto) + "*'";
							noFilterFirsTime = false;
						}
						else
						{
							filter = filter +' '+"OR JAT_PROTOCOL LIKE '*" + FixQuotes(proto) + "*'"; //Using "*" character for partial search. //Leaving a white space after or for '*'.
						}
                    }
                }
                else if (printers != null && printers.Count > 0)// This is custom job accounting.
                {
                    // With no protocol list but some printers, only rows with an empty protocol
                    // are kept.
                    filter = "JAT_PROTOCOL= '' ";
                }

                if (filter != "")
                {
                    // The filter runs on the string-typed copy that createTable made, so the LIKE
                    // comparisons work on text.
                    rows = filteredTable.Select(filter);
                }

                filteredTable.Dispose();
                filteredTable = null;
                // The surviving rows are copied again, so the media filter runs on a fresh
                // string-typed table.
                filteredTable = createTable("protocol",rows);//final table to match the rest of the filter criteria.

                // Filter based on media type
                filter = "";                
                noFilterFirsTime = true;
                // These literals are compared with the caller's media names; the resource-based
                // mediaPaper and mediaPlain fields are not used here.
                string paper = "Paper";
                string plainpaper = "Plain Paper";
                string custom=null;
                if (media != null)
                {
                    foreach (string med in media)
                    {
                        if (med != null)
                        {
                            // All Media as the first value turns media filtering off; a null entry
                            // in the list is passed over.
                            if ((noFilterFirsTime) && (med == "All Media"))
                                break;

                            if (noFilterFirsTime)
                            {
                                // Each media name matches the job's media type or custom type
                                // joined to the size by one space; + joins text because every
                                // createTable column is a string. A name starting with Plain Paper
                                // also matches with that prefix replaced by Paper. Example: Plain
                                // Paper A4 also tries Paper A4.
                                filter = "JAT_MEDIA_TYPE+' '+JAT_MEDIA_SIZE='" + FixQuotes(med) + "'";
                                filter = filter + ' ' + "OR JAT_CUSTOM_TYPE+' '+JAT_MEDIA_SIZE='" + FixQuotes(med) + "'";
                                if (med.StartsWith(plainpaper))
                                {
                                    custom = med.Replace(med.Substring(0, plainpaper.Length), paper);
                                    filter = filter + ' ' + "OR JAT_MEDIA_TYPE+' '+JAT_MEDIA_SIZE='" + FixQuotes(custom) + "'";
                                    filter = filter + ' ' + "OR JAT_CUSTOM_TYPE+' '+JAT_MEDIA_SIZE='" + FixQuotes(custom) + "'";
                                }
                                noFilterFirsTime = false;
                            }
                            else
                            {
                                filter = filter + ' ' + "OR JAT_MEDIA_TYPE+' '+JAT_MEDIA_SIZE='" + FixQuotes(med) + "'";
                                filter = filter + ' ' + "OR JAT_CUSTOM_TYPE+' '+JAT_MEDIA_SIZE='" + FixQuotes(med) + "'";
                                if (med.StartsWith(plainpaper))
                                {
                                    custom = med.Replace(med.Substring(0, plainpaper.Length), paper);
                                    filter = filter + ' ' + "OR JAT_MEDIA_TYPE+' '+JAT_MEDIA_SIZE='" + FixQuotes(custom) + "'";
                                    filter = filter + ' ' + "OR JAT_CUSTOM_TYPE+' '+JAT_MEDIA_SIZE='" + FixQuotes(custom) + "'";
                                }
                            }
                        }
                    }
                }
                else if (printers != null && printers.Count > 0)// This is case of Custom Accounting.
                {
                    // With no media list but some printers, only rows whose media type and size
                    // join to a single space are kept, which happens when both parts are empty.
                    filter = "JAT_MEDIA_TYPE+' '+JAT_MEDIA_SIZE=' '";
                    filter += ' ' + "OR JAT_CUSTOM_TYPE+' '+JAT_MEDIA_SIZE=' '";
                }

                if (filter != "")
                {
                    rows = filteredTable.Select(filter);
                }

                // Filter based on date range	 - No filter needed as already the Query reterives only matching data.

                foreach (DataRow usageRow in rows)
                {
                    // Records are rebuilt from the filtered copy. Its fields were already
                    // converted once by createTable and are converted again here.
                    CUsageRecord usageRecord = new CUsageRecord();

                    usageRecord.MAC_ADDRESS = usageRow["MAC_ADDRESS"].ToString();
                    usageRecord.USER_NAME = usageRow["USER_NAME"].ToString();
                    usageRecord.PRINTER_MODEL = usageRow["PRINTER_MODEL"].ToString();
                    usageRecord.CT_CONSU_NAME = usageRow["CT_CONSU_NAME"].ToString();
                    usageRecord.JAT_PROTOCOL = usageRow["JAT_PROTOCOL"].ToString();
                    usageRecord.JAT_FILE_NAME = usageRow["JAT_FILE_NAME"].ToString();
                    usageRecord.JAT_JOB_NAME = usageRow["JAT_JOB_NAME"].ToString();
                    usageRecord.JAT_HOST_NAME = usageRow["JAT_HOST_NAME"].ToString();

                    string tempStrForConversion;

                    tempStrForConversion = usageRow["JAT_SHEETS_PRINTED"].ToString();
                    usageRecord.JAT_SHEETS_PRINTED = Convert.ToUInt32((tempStrForConversion == "" ? null : tempStrForConversion));
                    tempStrForConversion = usageRow["JAT_SIDES_PRINTED"].ToString();
                    usageRecord.JAT_SIDES_PRINTED = Convert.ToUInt32((tempStrForConversion == "" ? null : tempStrForConversion));

                    tempStrForConversion = usageRow["JAT_START_TIME"].ToString();
                    usageRecord.JAT_START_TIME = Convert.ToDateTime((tempStrForConversion == "" ? null : tempStrForConversion));

                    tempStrForConversion = usageRow["JAT_END_TIME"].ToString();
                    usageRecord.JAT_END_TIME = Convert.ToDateTime((tempStrForConversion == "" ? null : tempStrForConversion));

                    usageRecord.JAT_MEDIA_TYPE = usageRow["JAT_MEDIA_TYPE"].ToString();
                    usageRecord.JAT_CUSTOM_TYPE = usageRow["JAT_CUSTOM_TYPE"].ToString();
                    usageRecord.JAT_MEDIA_SIZE = usageRow["JAT_MEDIA_SIZE"].ToString();

                    tempStrForConversion = usageRow["JAT_HI_CAP_CYAN_USED"].ToString();
                    usageRecord.JAT_HI_CAP_CYAN_USED = Convert.ToDouble((tempStrForConversion == "" ? null : tempStrForConversion));
                    tempStrForConversion = usageRow["JAT_HI_CAP_MAGENTA_USED"].ToString();
                    usageRecord.JAT_HI_CAP_MAGENTA_USED = Convert.ToDouble((tempStrForConversion == "" ? null : tempStrForConversion));
                    tempStrForConversion = usageRow["JAT_HI_CAP_YELLOW_USED"].ToString();
                    usageRecord.JAT_HI_CAP_YELLOW_USED = Convert.ToDouble((tempStrForConversion == "" ? null : tempStrForConversion));
                    tempStrForConversion = usageRow["JAT_HI_CAP_BLACK_USED"].ToString();
                    usageRecord.JAT_HI_CAP_BLACK_USED = Convert.ToDouble((tempStrForConversion == "" ? null : tempStrForConversion));
                    tempStrForConversion = usageRow["JAT_HI_CAP_MAINT_KIT_USED"].ToString();
                    usageRecord.JAT_HI_CAP_MAINT_KIT_USED = Convert.ToDouble((tempStrForConversion == "" ? null : tempStrForConversion));

                    tempStrForConversion = usageRow["JAT_STD_CYAN_USED"].ToString();
                    usageRecord.JAT_STD_CYAN_USED = Convert.ToDouble((tempStrForConversion == "" ? null : tempStrForConversion));
                    tempStrForConversion = usageRow["JAT_STD_MAGENTA_USED"].ToString();
                    usageRecord.JAT_STD_MAGENTA_USED = Convert.ToDouble((tempStrForConversion == "" ? null : tempStrForConversion));
                    tempStrForConversion = usageRow["JAT_STD_YELLOW_USED"].ToString();
                    usageRecord.JAT_STD_YELLOW_USED = Convert.ToDouble((tempStrForConversion == "" ? null : tempStrForConversion));
                    tempStrForConversion = usageRow["JAT_STD_BLACK_USED"].ToString();
                    usageRecord.JAT_STD_BLACK_USED = Convert.ToDouble((tempStrForConversion == "" ? null : tempStrForConversion));
                    tempStrForConversion = usageRow["JAT_STD_MAINT_KIT_USED"].ToString();
                    usageRecord.JAT_STD_MAINT_KIT_USED = Convert.ToDouble((tempStrForConversion == "" ? null : tempStrForConversion));

                    tempStrForConversion = usageRow["JAT_MEDIA_COST"].ToString();
                    usageRecord.JAT_MEDIA_COST = Convert.ToDouble((tempStrForConversion == "" ? null : tempStrForConversion));
                    tempStrForConversion = usageRow["JAT_TOTAL_JOB_COST"].ToString();
                    usageRecord.JAT_TOTAL_JOB_COST = Convert.ToDouble((tempStrForConversion == "" ? null : tempStrForConversion));

                    usageRecordCollection.Add(usageRecord);   
                }
                uatDataSet.Dispose();
                uatDataSet = null;

                return (usageRecordCollection);
            }
            catch
            {   
                if (uatDataSet != null)
                {
                    uatDataSet.Dispose();
                    uatDataSet = null;
                }
                
                throw;
            }
        }

       
        /// <summary>
        /// Creates a table by filtering it with the given criteria.
        /// </summary>
        private DataTable createTable(string name, DataRow[] dr)
        {
            // Makes a standalone table with the given name and the JOB_ACC_TABLE columns, all
            // typed as strings, and copies the given rows into it, so that Select filters can join
            // and compare text columns.
            DataTable table = new DataTable(name);
            DataColumn column;

            column = new DataColumn();
            // Every column is System.String, including counts, times and amounts, so values
            // assigned below are stored as text.
            column.DataType = System.Type.GetType("System.String");
            column.ColumnName = "MAC_ADDRESS";
            table.Columns.Add(column);

            column = new DataColumn();
            column.DataType = System.Type.GetType("System.String");
            column.ColumnName = "USER_NAME";
            table.Columns.Add(column);

            column = new DataColumn();
            column.DataType = System.Type.GetType("System.String");
            column.ColumnName = "PRINTER_MODEL";
            table.Columns.Add(column);

            column = new DataColumn();
            column.DataType = System.Type.GetType("System.String");
            column.ColumnName = "CT_CONSU_NAME";
            table.Columns.Add(column);

            column = new DataColumn();
            column.DataType = System.Type.GetType("System.String");
            column.ColumnName = "JAT_PROTOCOL";
            table.Columns.Add(column);

            column = new DataColumn();
            column.DataType = System.Type.GetType("System.String");
            column.ColumnName = "JAT_FILE_NAME";
            table.Columns.Add(column);

            column = new DataColumn();
            column.DataType = System.Type.GetType("System.String");
            column.ColumnName = "JAT_JOB_NAME";
            table.Columns.Add(column);

            column = new DataColumn();
            column.DataType = System.Type.GetType("System.String");
            column.ColumnName = "JAT_HOST_NAME";
            table.Columns.Add(column);

            column = new DataColumn();
            column.DataType = System.Type.GetType("System.String");
            column.ColumnName = "JAT_SHEETS_PRINTED";
            table.Columns.Add(column);

            column = new DataColumn();
            column.DataType = System.Type.GetType("System.String");
            column.ColumnName = "JAT_SIDES_PRINTED";
            table.Columns.Add(column);

            column = new DataColumn();
            column.DataType = System.Type.GetType("System.String");
            column.ColumnName = "JAT_START_TIME";
            table.Columns.Add(column);

            column = new DataColumn();
            column.DataType = System.Type.GetType("System.String");
            column.ColumnName = "JAT_END_TIME";
            table.Columns.Add(column);

            column = new DataColumn();
            column.DataType = System.Type.GetType("System.String");
            column.ColumnName = "JAT_MEDIA_TYPE";
            table.Columns.Add(column);

            column = new DataColumn();
            column.DataType = System.Type.GetType("System.String");
            column.ColumnName = "JAT_CUSTOM_TYPE";
            table.Columns.Add(column);

            column = new DataColumn();
            column.DataType = System.Type.GetType("System.String");
            column.ColumnName = "JAT_MEDIA_SIZE";
            table.Columns.Add(column);

            column = new DataColumn();
            column.DataType = System.Type.GetType("System.String");
            column.ColumnName = "JAT_HI_CAP_CYAN_USED";
            table.Columns.Add(column);

            column = new DataColumn();
            column.DataType = System.Type.GetType("System.String");
            column.ColumnName = "JAT_HI_CAP_MAGENTA_USED";
            table.Columns.Add(column);

            column = new DataColumn();
            column.DataType = System.Type.GetType("System.String");
            column.ColumnName = "JAT_HI_CAP_YELLOW_USED";
            table.Columns.Add(column);

            column = new DataColumn();
            column.DataType = System.Type.GetType("System.String");
            column.ColumnName = "JAT_HI_CAP_BLACK_USED";
            table.Columns.Add(column);

            column = new DataColumn();
            column.DataType = System.Type.GetType("System.String");
            column.ColumnName = "JAT_HI_CAP_MAINT_KIT_USED";
            table.Columns.Add(column);

            column = new DataColumn();
            column.DataType = System.Type.GetType("System.String");
            column.ColumnName = "JAT_STD_CYAN_USED";
            table.Columns.Add(column);

            column = new DataColumn();
            column.DataType = System.Type.GetType("System.String");
            column.ColumnName = "JAT_STD_MAGENTA_USED";
            table.Columns.Add(column);

            column = new DataColumn();
            column.DataType = System.Type.GetType("System.String");
            column.ColumnName = "JAT_STD_YELLOW_USED";
            table.Columns.Add(column);

            column = new DataColumn();
            column.DataType = System.Type.GetType("System.String");
            column.ColumnName = "JAT_STD_BLACK_USED";
            table.Columns.Add(column);

            column = new DataColumn();
            column.DataType = System.Type.GetType("System.String");
            column.ColumnName = "JAT_STD_MAINT_KIT_USED";
            table.Columns.Add(column);

            column = new DataColumn();
            column.DataType = System.Type.GetType("System.String");
            column.ColumnName = "JAT_MEDIA_COST";
            table.Columns.Add(column);

            column = new DataColumn();
            column.DataType = System.Type.GetType("System.String");
            column.ColumnName = "JAT_TOTAL_JOB_COST";
            table.Columns.Add(column);

            // Each row is copied column by column. Numbers and times are converted first, with
            // empty text becoming 0 or DateTime.MinValue, and the string columns then store them
            // as text.
            foreach (DataRow row in dr)
            {
                string tempStrForConversion ="" ;
                DataRow newRow = table.NewRow();
                newRow["MAC_ADDRESS"] = row["MAC_ADDRESS"].ToString();
                newRow["USER_NAME"] = row["USER_NAME"].ToString();
                newRow["PRINTER_MODEL"] = row["PRINTER_MODEL"].ToString();
                newRow["CT_CONSU_NAME"] = row["CT_CONSU_NAME"].ToString();
                newRow["JAT_PROTOCOL"] = row["JAT_PROTOCOL"].ToString();
                newRow["JAT_FILE_NAME"] = row["JAT_FILE_NAME"].ToString();
                newRow["JAT_JOB_NAME"] = row["JAT_JOB_NAME"].ToString();
                newRow["JAT_HOST_NAME"] = row["JAT_HOST_NAME"].ToString();
                tempStrForConversion = row["JAT_SHEETS_PRINTED"].ToString();
                newRow["JAT_SHEETS_PRINTED"] = Convert.ToUInt32((tempStrForConversion == "" ? null : tempStrForConversion));
                tempStrForConversion = row["JAT_SIDES_PRINTED"].ToString();
                newRow["JAT_SIDES_PRINTED"] = Convert.ToUInt32((tempStrForConversion == "" ? null : tempStrForConversion));

                tempStrForConversion = row["JAT_START_TIME"].ToString();
                newRow["JAT_START_TIME"] = Convert.ToDateTime((tempStrForConversion == "" ? null : tempStrForConversion));

                tempStrForConversion = row["JAT_END_TIME"].ToString();
                newRow["JAT_END_TIME"] = Convert.ToDateTime((tempStrForConversion == "" ? null : tempStrForConversion));

                newRow["JAT_MEDIA_TYPE"] = row["JAT_MEDIA_TYPE"].ToString();
                newRow["JAT_CUSTOM_TYPE"] = row["JAT_CUSTOM_TYPE"].ToString();
                newRow["JAT_MEDIA_SIZE"] = row["JAT_MEDIA_SIZE"].ToString();

                tempStrForConversion = row["JAT_HI_CAP_CYAN_USED"].ToString();
                newRow["JAT_HI_CAP_CYAN_USED"] = Convert.ToDouble((tempStrForConversion == "" ? null : tempStrForConversion));
                tempStrForConversion = row["JAT_HI_CAP_MAGENTA_USED"].ToString();
                newRow["JAT_HI_CAP_MAGENTA_USED"] = Convert.ToDouble((tempStrForConversion == "" ? null : tempStrForConversion));
                tempStrForConversion = row["JAT_HI_CAP_YELLOW_USED"].ToString();
                newRow["JAT_HI_CAP_YELLOW_USED"] = Convert.ToDouble((tempStrForConversion == "" ? null : tempStrForConversion));
                tempStrForConversion = row["JAT_HI_CAP_BLACK_USED"].ToString();
                newRow["JAT_HI_CAP_BLACK_USED"] = Convert.ToDouble((tempStrForConversion == "" ? null : tempStrForConversion));
                tempStrForConversion = row["JAT_HI_CAP_MAINT_KIT_USED"].ToString();
                newRow["JAT_HI_CAP_MAINT_KIT_USED"] = Convert.ToDouble((tempStrForConversion == "" ? null : tempStrForConversion));

                tempStrForConversion = row["JAT_STD_CYAN_USED"].ToString();
                newRow["JAT_STD_CYAN_USED"] = Convert.ToDouble((tempStrForConversion == "" ? null : tempStrForConversion));
                tempStrForConversion = row["JAT_STD_MAGENTA_USED"].ToString();
                newRow["JAT_STD_MAGENTA_USED"] = Convert.ToDouble((tempStrForConversion == "" ? null : tempStrForConversion));
                tempStrForConversion = row["JAT_STD_YELLOW_USED"].ToString();
                newRow["JAT_STD_YELLOW_USED"] = Convert.ToDouble((tempStrForConversion == "" ? null : tempStrForConversion));
                tempStrForConversion = row["JAT_STD_BLACK_USED"].ToString();
                newRow["JAT_STD_BLACK_USED"] = Convert.ToDouble((tempStrForConversion == "" ? null : tempStrForConversion));
                tempStrForConversion = row["JAT_STD_MAINT_KIT_USED"].ToString();
                newRow["JAT_STD_MAINT_KIT_USED"] = Convert.ToDouble((tempStrForConversion == "" ? null : tempStrForConversion));

                tempStrForConversion = row["JAT_MEDIA_COST"].ToString();
                newRow["JAT_MEDIA_COST"] = Convert.ToDouble((tempStrForConversion == "" ? null : tempStrForConversion));
                tempStrForConversion = row["JAT_TOTAL_JOB_COST"].ToString();
                newRow["JAT_TOTAL_JOB_COST"] = Convert.ToDouble((tempStrForConversion == "" ? null : tempStrForConversion));
                table.Rows.Add(newRow);
            }
            return (table);
        }
        //Check Box Filtering Logic
        private string FormViewFilter( CUILayout uiLayout)
        {
            // Builds the optional time and weekday conditions from a layout. It returns an empty
            // string when m_isViewAllRecords is nonzero or when neither part is set.
            string filter="";
            string timeFilter = "";
            string daysFilter = "";
            string oneDay = "";

            // To overcome CultureSensitivity problem in DataTable class
            CultureInfo provider = new CultureInfo("en-US", false);
                     
            // Callers already skip this method when m_isViewAllRecords is 1, so this test adds
            // only the other nonzero values.
            if (uiLayout.m_isViewAllRecords != 0)
            {
                return filter;
            }

            // With different start and end times, the range uses the two exact times. Equal times
            // select the whole day of the end date, from midnight to 23:59:59. Both forms are
            // formatted with en-US for the # literal.
            if (uiLayout.m_startDate != null && uiLayout.m_endDate != null)
            {
                if (uiLayout.m_startDate.m_dateTime.CompareTo(uiLayout.m_endDate.m_dateTime) != 0)
                {                
                    timeFilter = "( JAT_END_TIME BETWEEN #" + uiLayout.m_startDate.m_dateTime.ToString(provider) + "# AND #" + uiLayout.m_endDate.m_dateTime.ToString(provider) + "#)";
                }
                else
                {
                    // When the from and to dates are the same, the entire day is selected.
                    String onlyDate = uiLayout.m_startDate.m_dateTime.Date.ToString(provider); //Takes only the date
                    String onlyTimeFrom = onlyDate; // stores the start date
                    DateTime tempTime = new DateTime(uiLayout.m_endDate.m_dateTime.Year, uiLayout.m_endDate.m_dateTime.Month, uiLayout.m_endDate.m_dateTime.Day, 23, 59, 59); //takes the end time with hours, mins and secs. and stoes it in tempTime variable.
                    String onlyTimeTo = tempTime.ToString(provider); // to store the end date
                    timeFilter = "( JAT_END_TIME BETWEEN #" + onlyTimeFrom + "# AND #" + onlyTimeTo + "#)";
                }
            }

            //checking for Sunday filter
            if (uiLayout.m_dayOfWeek.m_sunday == 1)
            {
                // DATEPART('w') numbers weekdays from Sunday = 1 to Saturday = 7 by default, so
                // each checked day adds its number, and the days are joined with OR.
                oneDay = "( DATEPART('w',JAT_END_TIME) = '1')";
                daysFilter += (daysFilter == "" ? oneDay : " OR " + oneDay);
            }

            if (uiLayout.m_dayOfWeek.m_monday == 1)
            {
                oneDay = "( DATEPART('w', JAT_END_TIME) = '2')";
                daysFilter += (daysFilter == "" ? oneDay : " OR " + oneDay);
            }

            if (uiLayout.m_dayOfWeek.m_tuesday == 1)
            {
                oneDay = "( DATEPART('w', JAT_END_TIME) = '3')";
                daysFilter += (daysFilter == "" ? oneDay : " OR " + oneDay);
            }

            if (uiLayout.m_dayOfWeek.m_wenesday == 1)
            {
                oneDay = "( DATEPART('w', JAT_END_TIME) = '4')";
                daysFilter += (daysFilter == "" ? oneDay : " OR " + oneDay);
            }

            if (uiLayout.m_dayOfWeek.m_thursday == 1)
            {
                oneDay = "( DATEPART('w', JAT_END_TIME) = '5')";
                daysFilter += (daysFilter == "" ? oneDay : " OR " + oneDay);
            }

            if (uiLayout.m_dayOfWeek.m_friday == 1)
            {
                oneDay = "( DATEPART('w', JAT_END_TIME) = '6')";
                daysFilter += (daysFilter == "" ? oneDay : " OR " + oneDay);
            }
            
            if (uiLayout.m_dayOfWeek.m_saturday == 1)
            {
                oneDay = "( DATEPART('w', JAT_END_TIME) = '7')";
                daysFilter += (daysFilter == "" ? oneDay : " OR " + oneDay);
            }

            // Example: a date range R with Monday and Friday checked gives ( R AND  ( (Monday
            // test) OR (Friday test) ) ); without a range the AND part is left out.
            if (daysFilter != "")
            {
                filter = "(" + (timeFilter == "" ? "" : timeFilter + " AND ") + " ( " + daysFilter + " ) )";
            }
            else
            {
                filter = timeFilter;
            }
            
            return (filter);
        }

        private string setSortOrder(CUILayout uiLayout)
        {
            // Turns the layout's column sort priorities into an ORDER BY clause, and always ends
            // the result with a semicolon.
            string sortOrder = "";
            if (uiLayout != null)
            {
                // Priorities are stored under string keys. The loop below reads keys 1 up to the
                // count, so priorities must run without gaps from 1 for every column to appear,
                // and two columns with the same priority make Hashtable.Add throw.
                Hashtable sortPriority = new Hashtable();
                for (int colCount = 0; colCount < uiLayout.m_columns.Length; colCount++)
                {
                    // Only columns with a nonzero priority whose name is a CUsageRecord property
                    // are used, so only property names reach the SQL.
                    if (uiLayout.m_columns[colCount].m_sortPriority != 0 && IsUsageRecordColumn(uiLayout.m_columns[colCount].m_name))
                    {
                        sortPriority.Add(uiLayout.m_columns[colCount].m_sortPriority.ToString(), uiLayout.m_columns[colCount].m_name);
                    }
                }

                if (sortPriority.Count != 0)
                {
                    sortOrder = " ORDER BY ";
                    for (int sortCount = 1; sortCount <= sortPriority.Count; sortCount++)
                    {
                        // Example: priority 1 on USER_NAME and priority 2 on JAT_END_TIME give
                        // ORDER BY USER_NAME,JAT_END_TIME; with the database's default ascending
                        // order.
                        sortOrder = sortOrder + sortPriority[sortCount.ToString()];
                        if (sortCount < sortPriority.Count)
                        {
                            sortOrder += ",";
                        }
                    }
                    sortOrder += ";";
                }
            }
            else
            {   // Changed this because of CultureSensitive Date Time in the table
                // Usage report page was crashing because of this.
                sortOrder = " ORDER BY JAT_END_TIME;";
            }
            // A layout without usable priorities ends the query with a bare semicolon.
            if (sortOrder == "")
            {
                return ";";
            }
            return(sortOrder);
        }

        /// <summary>
        /// If input contains a quote, the sql string should include the quote twice, or else
        /// an error would occur while retrieving.
        /// </summary>
        public static string FixQuotes(string name)
        {   
           // Example: it's becomes it''s, which SQL reads back as one quote inside a quoted
           // literal. A null name throws, so callers that may pass null use QuoteSqlValue.
           return name.Replace("'", "''");       
        }

        /// <summary>
        /// Tells whether the given name is a column of the usage records.
        /// </summary>
        private static bool IsUsageRecordColumn(string name)
        {
            // A name is accepted when CUsageRecord has a public instance property of that name,
            // ignoring case. Null is rejected first because GetProperty throws on a null name.
            return name != null &&
                typeof(CUsageRecord).GetProperty(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.IgnoreCase) != null;
        }

        /// <summary>
        /// Prepares a value to be placed between quotes in a sql string.
        /// </summary>
        private static string QuoteSqlValue(string value)
        {
            // Null becomes an empty string; any other value has its quotes doubled by FixQuotes.
            return value == null ? "" : FixQuotes(value);
        }

        /// <summary>
        ///  This method deletes the usage records from the database which
        ///  are between startDate and endDate. Ex: Date1 BETWEEN startDate AND endDate
        /// </summary>
         public int DeleteUsageDatabetweenDates(CPrinterCollection printerCollection, DateTime startDate, DateTime endDate,bool selectAllRecs)
         {
             // Deletes job rows whose end time falls within whole days from startDate to endDate,
             // either for all printers or only for the given ones, and returns 0; failures are
             // thrown.
             string cmd;
             DataSet dataSet=null; 
             CUATDataSet uatDataSet = null;

             try
             {
                string[] dataSetTables = new String[1] {"JOB_ACC_TABLE"};                           
                uatDataSet = new CUATDataSet(dataSetTables);
                
                CUATDatabase database = new CUATDatabase();

                uatDataSet.GetDataSet(ref dataSet);

                CultureInfo provider = new CultureInfo("en-US", false);

                // selectAllRecs ignores printerCollection and deletes the rows of every printer in
                // the range.
                if (selectAllRecs)
                {
                    string sDate, eDate;
                    // Dates are built as month/day/year for the # literal, and the time parts
                    // stretch the range to whole days.
                    sDate = startDate.Date.Month + "/" + startDate.Date.Day + "/" + startDate.Date.Year + " 00:00:00 AM";
                    eDate = endDate.Date.Month + "/" + endDate.Date.Day + "/" + endDate.Date.Year + " 11:59:59 PM";
                    cmd =  string.Format("DELETE FROM JOB_ACC_TABLE WHERE (JAT_END_TIME BETWEEN #{0}# AND #{1}#);", sDate, eDate);    
                }
                else
                {
                    cmd = "DELETE FROM JOB_ACC_TABLE WHERE (";

                    foreach (CPrinter printerInfo in printerCollection)
                    {
                        // Each printer adds MAC_ADDRESS='x' OR. The final four characters, the
                        // last ' OR ', are removed below before the date condition is appended.
                        cmd += "MAC_ADDRESS='" + QuoteSqlValue(printerInfo.MacAddress) + "' OR ";
                    }

                    // Removing four characters leaves the list ending with the last address's
                    // closing quote.
                    cmd = cmd.Remove(cmd.Length - 4, 4);
                    
                    string sDate, eDate;
                    sDate = startDate.Date.Month + "/" + startDate.Date.Day + "/" + startDate.Date.Year + " 00:00:00 AM";
                    eDate = endDate.Date.Month + "/" + endDate.Date.Day + "/" + endDate.Date.Year + " 11:59:59 PM";
                    
                    // Example: printers x and y give DELETE FROM JOB_ACC_TABLE WHERE
                    // (MAC_ADDRESS='x' OR MAC_ADDRESS='y') AND (JAT_END_TIME BETWEEN #start# AND
                    // #end#);
                    cmd = cmd + ") AND (JAT_END_TIME BETWEEN #" + sDate + "# AND #" + eDate + "#);";
                }

                int errorCode = database.ExecuteNonQuery(dbConnection, cmd,"JOB_ACC_TABLE", ref dataSet);
                
                if (errorCode != 0)
                {
                    UATException uatException = new UATException(enErrorCodes.ExecuteNonQueryFAILED, "");
                    throw uatException;
                }   

                if (uatDataSet != null)
                {
                    uatDataSet.Dispose();
                    uatDataSet = null;
                }
                
                // A return of 0 means the delete ran; any nonzero database code has already been
                // thrown as ExecuteNonQueryFAILED.
                return 0;
            }
            catch
            {
                if (uatDataSet != null)
                {
                    uatDataSet.Dispose();
                    uatDataSet = null;
                }
                throw;
            }
         }

        /// <summary>
        /// Collects the custom media of the new job records and adds their costs to the cost table.
        /// </summary>
        public void customData(CPrinter printer,CDownloadedJobRecordCollection jobRecordCollection)
        {
            
            // Gathers the distinct custom media of newly downloaded jobs and passes them to
            // updateConsumableCostCollection, so that cost entries exist for them.
            string CustomMedia = "";
            string MediaSize = "";
            DateTime lastJobEndDate = DateTime.MinValue;
            DateTime firstJobEndDate = DateTime.MinValue;
            // Stored rows come back oldest first, so index 0 gives the earliest end time and the
            // last index the latest. Jobs ending in that range are skipped, as in
            // AddJobRecordsToDatabase.
            CUsageRecordCollection usageRecordCollection = GetPrinterUsageRecords(printer.MacAddress, null);
            if(usageRecordCollection != null && usageRecordCollection.Count != 0)
            {
                lastJobEndDate = usageRecordCollection[0].JAT_END_TIME;
                firstJobEndDate = usageRecordCollection[usageRecordCollection.Count -1].JAT_END_TIME;

            }
            
            CDownloadedCustomJobRecordCollection customCostCollection = new CDownloadedCustomJobRecordCollection();
            
            foreach(CDownloadedJobRecord jobRecord in jobRecordCollection)
            {
                // With no stored rows, both bounds stay at DateTime.MinValue, and only a job
                // ending exactly then is skipped.
                if (jobRecord.EndTime >= lastJobEndDate && jobRecord.EndTime <= firstJobEndDate)
                {
                    continue;
                }

                string custMedia=jobRecord.CustomMediaType;
                // Only jobs whose custom type is non-empty and not a lone underscore are
                // collected.
                if(!custMedia.Equals("") && custMedia !=null && custMedia.Equals("_")==false)
                {
                    // MediaSize receives the paper type and CustomMedia the paper size; each is
                    // trimmed into the property of the same meaning on the new record.
                    MediaSize = jobRecord.PaperType.ToString();
                    CustomMedia = jobRecord.PaperSize.ToString() ;
                    CDownloadedCustomJobRecord objCustManCost = new CDownloadedCustomJobRecord();
                    objCustManCost.PaperType = MediaSize.Trim();
                    objCustManCost.PaperSize = CustomMedia.Trim();
                    objCustManCost.CustomMediaType = custMedia.Trim();
                    // A record is added when the collection does not already contain it, as judged
                    // by the collection's Contains method.
                    if(customCostCollection.Count== 0)
                    {
                        customCostCollection.Add(objCustManCost);
                    }
                    else if ((customCostCollection.Count > 0) && (!customCostCollection.Contains(objCustManCost)))
                    {
                        customCostCollection.Add(objCustManCost);
                    }
                }
            }
            // The cost table is touched only when at least one custom media was found.
            if(customCostCollection.Count > 0)
                {
                    updateConsumableCostCollection(customCostCollection,printer);
                }

        }

        /// <summary>
        /// update the custom cost collection with the value of the CustomMediaType
        /// </summary>
        public void updateConsumableCostCollection(CDownloadedCustomJobRecordCollection CustomCostCollection, CPrinter printer)
        {
            // Reads the printer model's COST_TABLE rows and, for each custom media triple, derives
            // a new cost entry from the first row whose name starts with the paper type and size,
            // unless a custom row for that triple already exists. The collected entries are then
            // inserted.
            string sqlString="";
            string paper="";
            int errorCode; int indx;
            string retentionPeriod="";
            DataSet dataSet=null;
            CUATDataSet uatDataSet=null;
            // OldConsume is rebuilt for each matching row; ConsumableCostCollection keeps one
            // entry per consumable name.
            CConsumableCost OldConsume=null ;
            string custPaperType="";
            string custMedtype="";
            string custName="";
            string baseMedia="";           
            
            CUATDatabase database = new CUATDatabase();
            CConsumableCostCollection ConsumableCostCollection = new CConsumableCostCollection();
            CDownloadedCustomJobRecordCollection downloadedCustomJobRecordCollection = new CDownloadedCustomJobRecordCollection();
            // To overcome CultureSensitivity problem in DataTable class
            CultureInfo provider = new CultureInfo("en-US", false);
            // A null collection skips everything except the final dispose.
            if (CustomCostCollection != null)
            {
                try
                {
                    string[] dataSetTables = new String[1] { "COST_TABLE" };
                    uatDataSet = new CUATDataSet(dataSetTables);
                    enErrorCodes errCode = uatDataSet.GetDataSet(ref dataSet);
                    if (errCode != enErrorCodes.Success)
                    {
                        UATException ex = new UATException(errCode, "");
                        uatDataSet = null;
                        throw ex;
                    }
                    if (dataSet == null)
                    {
                        UATException uatEx = new UATException(errCode, "");
                        throw uatEx;
                    }

                    // Rows come back media first (CT_CONSU_IS_MEDIA descending) and then by name,
                    // and the first matching row in this order decides each triple.
                    sqlString = "SELECT * FROM {0} WHERE {1} = '{2}' ORDER BY {3} DESC, {4} ASC;";
                    sqlString = string.Format(sqlString, "COST_TABLE", "PRINTER_MODEL", QuoteSqlValue(printer.PrinterModel), "CT_CONSU_IS_MEDIA", "CT_CONSU_NAME");
                    errorCode = database.ExecuteQuery(dbConnection, sqlString, "COST_TABLE", ref dataSet);
                    if (errorCode != 0)
                    {
                        UATException uatException = new UATException(enErrorCodes.ExecuteNonQueryFAILED, "");
                        throw uatException;
                    }
                    foreach (CDownloadedCustomJobRecord CustManCost in CustomCostCollection)
                    {
                        // For each triple, custPaperType, custName and custMedtype hold the
                        // trimmed paper type, paper size and custom type.
                        custPaperType = CustManCost.PaperType.ToString().Trim();
                        custName = CustManCost.PaperSize.ToString().Trim();
                        custMedtype = CustManCost.CustomMediaType.ToString().Trim();
                        foreach (DataRow dataRow in dataSet.Tables["COST_TABLE"].Rows)
                        {
                            // sqlString is reused to hold the row's consumable name, and paper
                            // holds the row's base media type.
                            sqlString = dataRow["CT_CONSU_NAME"].ToString();
                            paper = dataRow["CT_BASEMEDIA_TYPE"].ToString();  // this section will take care of the cost for the media size and type that are in the combo box but not in the database.
                            // A row with a base media type whose base plus name equals paper type,
                            // custom type and size already describes this custom media, so the
                            // search stops without creating an entry. Example: paper type P,
                            // custom C and size S match a row with base P named C S.
                            if(string.IsNullOrEmpty(paper)==false && paper!="")
                            {
                                string Temp= custPaperType + " " + custMedtype + " " + custName;
                                string med=paper + " "+ sqlString;
                                if (Temp.Trim().Equals(med.Trim()))
                                {
                                    break;
                                }
                            }

                            // Otherwise, a row whose name starts with the paper type and size,
                            // ignoring case, supplies the price. The new entry is named custom
                            // type plus size and takes the paper type as its base. Example: a row
                            // P S priced 10 for 100 gives entry C S with base P, cost 10 and
                            // quantity 100.
                            baseMedia = custPaperType + " " + custName;
                            if (string.Compare(sqlString, 0, baseMedia, 0, baseMedia.Length, true) == 0)
                            {
                                OldConsume = new CConsumableCost();
                                OldConsume.PrinterModel = printer.PrinterModel;
                                OldConsume.ConsumableName = custMedtype + " " + custName;
                                OldConsume.CustomBaseType = custPaperType;
                                // retentionPeriod only holds each column's text in turn.
                                // CT_CONSU_IS_MEDIA counts as true when it reads TRUE in any
                                // letter case.
                                retentionPeriod = dataRow["CT_CONSU_IS_MEDIA"].ToString();
                                if (string.Compare(retentionPeriod, "TRUE", true) == 0)
                                {
                                    OldConsume.ConsumableMedia = true;
                                }
                                else
                                {
                                    OldConsume.ConsumableMedia = false;
                                }
                                retentionPeriod = dataRow["CT_EFFECTIVE_DATE"].ToString();

                                // Missing values fall back to DateTime.MinValue for the date, 1
                                // for the quantity and 0 for the cost; present values are parsed
                                // in the current culture.
                                if (retentionPeriod != "")
                                {
                                    OldConsume.EffectiveDate = Convert.ToDateTime(retentionPeriod);
                                }
                                else
                                {
                                    OldConsume.EffectiveDate = DateTime.MinValue;
                                }

                                retentionPeriod = dataRow["CT_QNTY"].ToString();
                                if (retentionPeriod != "")
                                {
                                    OldConsume.Quantity = Convert.ToUInt32(retentionPeriod);
                                    
                                }
                                else
                                {
                                    OldConsume.Quantity = 1;
                                }

                                retentionPeriod = dataRow["CT_COST"].ToString();
                                if (retentionPeriod != "")
                                {
                                    OldConsume.Cost = Convert.ToDouble(retentionPeriod);
                                    
                                }
                                else
                                {
                                    OldConsume.Cost =0;
                                }
                                // A name not yet collected is added. A name already present is
                                // replaced only when the new row's effective date is later. Either
                                // way, the row search for this triple ends.
                                indx = ConsumableCostCollection.IndexOf(OldConsume.ConsumableName);
                                if (indx < 0)
                                {
                                    ConsumableCostCollection.Add(OldConsume);
                                    break;
                                }
                                CConsumableCost MyConsume = ConsumableCostCollection[indx];
                                if (MyConsume.EffectiveDate < OldConsume.EffectiveDate)
                                {
                                    ConsumableCostCollection.RemoveAt(indx);
                                    ConsumableCostCollection.Add(OldConsume);
                                }
                                break;
                            }
                        }
                    }
                }
                catch
                {
                    // An exception while reading disposes the wrapper without rethrowing, and the
                    // inserts below run for the entries collected up to then.
                    if (uatDataSet != null)
                    {
                        uatDataSet.Dispose();
                        uatDataSet = null;
                    }
                }

                foreach (CConsumableCost OldConsumable in ConsumableCostCollection)
                {
                    // Each entry becomes one INSERT with quoted text, True or False for the media
                    // flag, an en-US short date inside #, and the cost formatted with en-US so the
                    // decimal separator is a point.
                    sqlString = "INSERT INTO {0} ({1}, {2},{3}, {4}, {5}, {6}, {7}) VALUES ('{8}', '{9}', '{10}',{11}, #{12}#, {13}, {14});";
                    sqlString = String.Format(sqlString, "COST_TABLE", "PRINTER_MODEL", "CT_CONSU_NAME", "CT_BASEMEDIA_TYPE", "CT_CONSU_IS_MEDIA",
                        "CT_EFFECTIVE_DATE", "CT_QNTY", "CT_COST", QuoteSqlValue(OldConsumable.PrinterModel), QuoteSqlValue(OldConsumable.ConsumableName), QuoteSqlValue(OldConsumable.CustomBaseType),
                        (OldConsumable.ConsumableMedia == true ? "True" : "False"), OldConsumable.EffectiveDate.ToString("d", provider), OldConsumable.Quantity, OldConsumable.Cost.ToString(provider));
                    // A failed insert throws at once, so the entries after it are not inserted.
                    errorCode = database.ExecuteNonQuery(dbConnection, sqlString, "COST_TABLE", ref dataSet);
                    if (errorCode != 0)
                    {
                        UATException uatException = new UATException(enErrorCodes.ExecuteNonQueryFAILED, "");
                        throw uatException;
                    }
                }
            }
            // The wrapper is disposed here when the reading finished without an exception and
            // every insert succeeded.
            if (uatDataSet != null)
            {
                uatDataSet.Dispose();
                uatDataSet = null;
            }
        }
	}
}
