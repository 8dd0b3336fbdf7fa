/*
 * Creates, renames and deletes printer groups of type "P", links printers to them through
 * PRINTER_GROUP rows, moves links between groups, and reads groups and printers back into
 * CPrinterGroup and CPrinter objects. Each data method follows one shape: it builds a CUATDataSet
 * over the tables it needs, gets a DataSet from it, sends SQL text through a new CUATDatabase
 * using the connection string read once in the constructor, turns any nonzero return into a
 * UATException, and disposes the CUATDataSet on both the normal and the exception path. Every
 * lookup by group name also filters on GROUP_TYPE "P", and the GROUP_ID found that way is what
 * PRINTER_GROUP rows are keyed on. Caller-supplied values placed inside quoted SQL literals go
 * through EscapeQuotes, except printer names in the update, which use CJobDatabase.FixQuotes.
 * AddPrinters calls PrinterGroupExist and AddPrinterGroup before loading its own DataSet, so group
 * creation runs through separate calls ahead of the printer rows.
 */
using System;
using System.Collections.Specialized;
using Obrefen.UAT.UATDataManager;
using Obrefen.UAT.BusinessObjects;

namespace Obrefen.UAT.ServerCore
{
	/// <summary>
	/// This class deals with addtion/removal printers/groups of printers to/from tables
	/// as well as moving printers/groups around
	/// </summary>
	public class CPrintersData
	{
        /// <summary>
        /// Constructor
        /// </summary>
		public CPrintersData()
		{
			// CUATConfig is created only to read the connection string. The string is kept in
			// dbConnection and passed to every CUATDatabase call in this class, so a changed
			// configuration is picked up only by instances created afterwards.
			CUATConfig uatConfig = new CUATConfig();
			dbConnection = uatConfig.GetDBConnectionString();
		}

        #region Methods

        /// <summary>
        /// Add a new printer group to the DB
        /// </summary>
        /// <param name="groupName">Group Name</param>
        public void AddPrinterGroup(string groupName)
        {
            System.Data.DataSet dsList = null;
            string strQuery;
            string groupID;
            int iRetVal;
            CUATDataSet uatDataSetGroup = null;

            try
            {
                // Only GROUPS is requested; dsList must contain a table of that name because the
                // duplicate check below indexes Tables["GROUPS"].
                string[] strTableName = { "GROUPS" };
                uatDataSetGroup = new CUATDataSet(strTableName);
                // A new CUATDatabase is made per call; it holds no connection string of its own,
                // which is why dbConnection is passed on each query.
                CUATDatabase uatDataBase = new CUATDatabase();

                // GetDataSet fills dsList through the ref argument; any code other than UAT_OK
                // stops the method before any SQL is sent.
                enErrorCodes result = uatDataSetGroup.GetDataSet(ref dsList);

                if (result != enErrorCodes.UAT_OK)
                {
                    // Clearing the reference before throwing means the catch block skips Dispose
                    // for a CUATDataSet whose GetDataSet failed. Every method in this class
                    // repeats this pattern, so keep it when adding new ones.
                    uatDataSetGroup = null;
                    throw new UATException(result);
                }

                // At this point result is UAT_OK, so the exception raised for a null DataSet
                // carries that code rather than a specific error code.
                if (dsList == null)
                {
                    throw new UATException(result);
                }

                System.Data.DataRow drEmpty = dsList.Tables["GROUPS"].NewRow();

                // Names longer than 255 characters are cut to their first 255, and a null
                // groupName throws on Length before any query runs. Example: a 300-character name
                // gets Remove(255, 45) and ends up 255 characters long.
                if (groupName.Length > 255) groupName = groupName.Remove(255, groupName.Length - 255);

                // The ID is the name prefixed with "P". For a full 255-character name the last
                // character is dropped first, so the ID also stays at 255 characters; a
                // 10-character name gives an 11-character ID. At the 255 limit, two names that
                // differ only in their final character therefore produce the same ID.
                if (groupName.Length == 255)
                {
                    groupID = "P" + groupName.Substring(0, groupName.Length - 1);
                }
                else
                {
                    groupID = "P" + groupName;
                }

                // The existence check uses the possibly truncated name, so it tests exactly the
                // name that the insert would store.
                strQuery = String.Format("SELECT * FROM {0} WHERE {1} = '{2}' AND {3} = '{4}';",
                    "GROUPS", "GROUP_NAME", EscapeQuotes(groupName), "GROUP_TYPE", "P");

                iRetVal = uatDataBase.ExecuteQuery(dbConnection, strQuery, "GROUPS", ref dsList);
                if (iRetVal != 0)
                {
                    throw new UATException(enErrorCodes.UAT_DATABASE_ERROR);
                }

                // Any existing "P" group with this name stops the method with UAT_GROUP_EXIST, and
                // nothing is inserted.
                if (dsList.Tables["GROUPS"].Rows.Count != 0)
                {
                    throw new UATException(enErrorCodes.UAT_GROUP_EXIST);
                }

                // ID, name and the fixed type "P" are written in one INSERT statement. The ID is
                // derived only from the name, so this insert is the single place where GROUP_ID
                // values for "P" groups are produced in this class.
                strQuery = String.Format("INSERT INTO {0} ({1}, {2}, {3}) VALUES ('{4}', '{5}', '{6}');",
                    "GROUPS", "GROUP_ID", "GROUP_NAME", "GROUP_TYPE", EscapeQuotes(groupID), EscapeQuotes(groupName), "P");

                iRetVal = uatDataBase.ExecuteNonQuery(dbConnection, strQuery, "GROUPS", ref dsList);

                if (iRetVal != 0)
                {
                    throw new UATException(enErrorCodes.UAT_DATABASE_ERROR);
                }

                // Dispose runs here on success and in the catch block on failure, so the
                // CUATDataSet is released once on either path.
                uatDataSetGroup.Dispose();
                uatDataSetGroup = null;
            }
            catch
            {
                // Any exception, including the UATExceptions raised above, is rethrown with a bare
                // throw after cleanup, which keeps its original stack trace.
                if (uatDataSetGroup != null)
                {
                    uatDataSetGroup.Dispose();
                    uatDataSetGroup = null;
                }
                throw;
            }
        }

        /// <summary>
        /// Add printer to the DB
        /// </summary>
        /// <param name="prnCollection">printer collection</param>
        /// <param name="groupName">group name</param>
        public void AddPrintersToGroup(CPrinterCollection prnCollection, string groupName)
        {
            System.Data.DataSet dsList = null;
            string strQuery;
            string groupID;
            int iRetVal;
            CUATDataSet uatDataSetGroup = null;

            try
            {
                // Both tables are loaded because the group ID comes from GROUPS and the existing
                // memberships come from PRINTER_GROUP.
                string[] strTableName = { "GROUPS", "PRINTER_GROUP" };
                uatDataSetGroup = new CUATDataSet(strTableName);
                CUATDatabase uatDataBase = new CUATDatabase();

                enErrorCodes result = uatDataSetGroup.GetDataSet(ref dsList);

                if (result != enErrorCodes.UAT_OK)
                {
                    uatDataSetGroup = null;
                    throw new UATException(result);
                }

                if (dsList == null)
                {
                    throw new UATException(result);
                }

                strQuery = string.Format("SELECT * FROM {0} WHERE {1} = '{2}' AND {3} = '{4}';",
                    "GROUPS", "GROUP_NAME", EscapeQuotes(groupName), "GROUP_TYPE", "P");
                iRetVal = uatDataBase.ExecuteQuery(dbConnection, strQuery, "GROUPS", ref dsList);
                if (iRetVal != 0)
                {
                    throw new UATException(enErrorCodes.UAT_DATABASE_ERROR);
                }

                // The group must already exist. Unlike AddPrinters, this method never creates one
                // and raises UAT_INVALID_GROUP_NAME instead.
                if (dsList.Tables["GROUPS"].Rows.Count == 0)
                {
                    throw new UATException(enErrorCodes.UAT_INVALID_GROUP_NAME);
                }

                // Only the first returned row is used, so if several "P" groups share the name,
                // the first row's ID decides the target group.
                groupID = dsList.Tables["GROUPS"].Rows[0]["GROUP_ID"].ToString();

                // Every current member of the group is loaded so the loop below can skip printers
                // that are already linked.
                strQuery = string.Format("SELECT * FROM {0} WHERE {1} = '{2}';",
                                            "PRINTER_GROUP", "GROUP_ID", EscapeQuotes(groupID));
                iRetVal = uatDataBase.ExecuteQuery(dbConnection, strQuery, "PRINTER_GROUP", ref dsList);
                if (iRetVal != 0)
                {
                    throw new UATException(enErrorCodes.UAT_DATABASE_ERROR);
                }

                CPrinterCollection newCollection = new CPrinterCollection();

                // MAC addresses are compared ignoring case. Only stored rows are checked, not the
                // incoming collection itself, so a MAC listed twice in prnCollection produces two
                // new rows. Example: stored "AA" with incoming "aa" and "BB" queues only "BB".
                foreach (CPrinter prn in prnCollection)
                {
                    bool printerExist = false;

                    foreach (System.Data.DataRow dr in dsList.Tables["PRINTER_GROUP"].Rows)
                    {
                        if (String.Compare(dr["MAC_ADDRESS"].ToString(), prn.MacAddress, true) == 0)
                        {
                            printerExist = true;
                        }
                    }
                    if (!printerExist)
                    {
                        newCollection.Add(prn);
                    }
                }

                // New links are marked IS_MODEL_GROUP "False", so RenamePrinterGroup and
                // MovePrinter, which refuse only on TRUE, do not treat these memberships as
                // blocking.
                foreach (CPrinter prn in newCollection)
                {
                    System.Data.DataRow drEmpty = dsList.Tables["PRINTER_GROUP"].NewRow();
                    drEmpty["GROUP_ID"] = groupID;
                    drEmpty["MAC_ADDRESS"] = prn.MacAddress;
                    drEmpty["IS_MODEL_GROUP"] = Convert.ToString("False");
                    dsList.Tables["PRINTER_GROUP"].Rows.Add(drEmpty);
                }

                // The empty query string is passed together with dsList, whose PRINTER_GROUP table
                // now holds the loaded members plus the rows added above. A nonzero result is
                // raised as UAT_DATABASE_ERROR.
                iRetVal = uatDataBase.ExecuteNonQuery(dbConnection, "", "PRINTER_GROUP", ref dsList);

                if (iRetVal != 0)
                {
                    throw new UATException(enErrorCodes.UAT_DATABASE_ERROR);
                }

                uatDataSetGroup.Dispose();
                uatDataSetGroup = null;
            }
            catch
            {
                if (uatDataSetGroup != null)
                {
                    uatDataSetGroup.Dispose();
                    uatDataSetGroup = null;
                }
                throw;
            }
        }

        /// <summary>
        /// Add printers to groups
        /// </summary>
        /// <param name="printerMacAddress">Mac Address</param>
        /// <param name="printerGroups">Group Collections</param>
        public void AddPrinterToGroups(string printerMacAddress, CPrinterGroupCollection printerGroups)
        {
            System.Data.DataSet dsList = null;
            string strQuery;
            // strGroupCol collects the IDs of groups the printer still has to join. Writing waits
            // until every listed group has been checked.
            StringCollection strGroupCol = new StringCollection();
            int iRetVal;
            CUATDataSet uatDataSetGroup = null;

            try
            {
                string[] strTableName = { "GROUPS", "PRINTER_GROUP" };
                uatDataSetGroup = new CUATDataSet(strTableName);
                CUATDatabase uatDataBase = new CUATDatabase();

                enErrorCodes result = uatDataSetGroup.GetDataSet(ref dsList);

                if (result != enErrorCodes.UAT_OK)
                {
                    uatDataSetGroup = null;
                    throw new UATException(result);
                }

                if (dsList == null)
                {
                    throw new UATException(result);
                }

                //get the group IDs
                foreach (CPrinterGroup prnGroup in printerGroups)
                {
                    // Both tables are emptied on each pass, so Rows[0] and the Rows.Count test
                    // below refer only to the current group's lookup.
                    dsList.Tables["GROUPS"].Rows.Clear();
                    dsList.Tables["PRINTER_GROUP"].Rows.Clear();
                    strQuery = String.Format("SELECT * FROM {0} WHERE {1} = '{2}' AND {3} = '{4}';",
                        "GROUPS", "GROUP_NAME", EscapeQuotes(prnGroup.GroupName), "GROUP_TYPE", "P");

                    iRetVal = uatDataBase.ExecuteQuery(dbConnection, strQuery, "GROUPS", ref dsList);
                    if (iRetVal != 0)
                    {
                        throw new UATException(enErrorCodes.UAT_DATABASE_ERROR);
                    }

                    // A missing group stops the whole call with UAT_PRINTER_GROUP_DOES_NOT_EXIST
                    // before any link is written, because writing only starts after this loop.
                    if (dsList.Tables["GROUPS"].Rows.Count == 0)
                    {
                        throw new UATException(enErrorCodes.UAT_PRINTER_GROUP_DOES_NOT_EXIST);
                    }

                    // The member lookup is narrowed to this printer's MAC, so an empty result
                    // means exactly that the printer is not yet in this group.
                    strQuery = String.Format("SELECT * FROM {0} WHERE {1} = '{2}' AND {3} = '{4}';",
                        "PRINTER_GROUP", "GROUP_ID",
                        EscapeQuotes(dsList.Tables["GROUPS"].Rows[0]["GROUP_ID"].ToString()),
                        "MAC_ADDRESS", EscapeQuotes(printerMacAddress));

                    iRetVal = uatDataBase.ExecuteQuery(dbConnection, strQuery, "PRINTER_GROUP", ref dsList);
                    if (iRetVal != 0)
                    {
                        throw new UATException(enErrorCodes.UAT_DATABASE_ERROR);
                    }

                    // A group ID is collected only when no link for this MAC exists yet. Example:
                    // for groups A and B where the printer is already in A, only B's ID is
                    // collected. A group listed twice in printerGroups is collected twice.
                    if (dsList.Tables["PRINTER_GROUP"].Rows.Count == 0)
                    {
                        strGroupCol.Add(dsList.Tables["GROUPS"].Rows[0]["GROUP_ID"].ToString());
                    }
                }

                //now add the printer
                foreach (string strGroup in strGroupCol)
                {
                    // New rows go into PRINTER_GROUP as it stands after the last lookup in the
                    // loop, each marked IS_MODEL_GROUP "False" like the links made by
                    // AddPrintersToGroup.
                    System.Data.DataRow drEmpty = dsList.Tables["PRINTER_GROUP"].NewRow();
                    drEmpty["GROUP_ID"] = strGroup;
                    drEmpty["MAC_ADDRESS"] = printerMacAddress;
                    drEmpty["IS_MODEL_GROUP"] = Convert.ToString("False");
                    dsList.Tables["PRINTER_GROUP"].Rows.Add(drEmpty);
                }

                // This write is also called when strGroupCol is empty, for example for an empty
                // printerGroups, in which case no new rows were added to dsList.
                iRetVal = uatDataBase.ExecuteNonQuery(dbConnection, "", "PRINTER_GROUP", ref dsList);

                if (iRetVal != 0)
                {
                    throw new UATException(enErrorCodes.UAT_DATABASE_ERROR);
                }

                uatDataSetGroup.Dispose();
                uatDataSetGroup = null;
            }
            catch
            {
                if (uatDataSetGroup != null)
                {
                    uatDataSetGroup.Dispose();
                    uatDataSetGroup = null;
                }
                throw;
            }
        }

        /// <summary>
        /// Add printers in a group
        /// </summary>
        /// <param name="printerGroup">Printer Group</param>
        /// <param name="isManualImport">Manual Import Flag</param>
        /// <returns>Number of printers added</returns>
        public int AddPrinters(CPrinterGroup printerGroup, bool isManualImport)
        {
            System.Data.DataSet dsList = null;
            string strQuery;
            string groupID;
            // iCount is the return value: one for each printer newly linked to the group plus one
            // for each existing member whose name or IP changed. Example: three incoming printers,
            // one new, one with a changed IP and one unchanged, return 2.
            int iRetVal, iCount = 0;
            CUATDataSet uatDataSetGroup = null;

            try
            {
                string[] strTableName = { "PRINTER", "GROUPS", "PRINTER_GROUP" };
                uatDataSetGroup = new CUATDataSet(strTableName);
                CUATDatabase uatDataBase = new CUATDatabase();

                // newCollection holds incoming printers not yet linked to this group; they are
                // written in the second phase after the comparison loop.
                CPrinterCollection newCollection = new CPrinterCollection();

                //the group has to be there
                if (!PrinterGroupExist(printerGroup.GroupName))
                {
                    // Group creation uses its own CUATDataSet instances and database calls, and
                    // runs before this method loads its own DataSet.
                    AddPrinterGroup(printerGroup.GroupName);
                }

                enErrorCodes result = uatDataSetGroup.GetDataSet(ref dsList);

                if (result != enErrorCodes.UAT_OK)
                {
                    uatDataSetGroup = null;
                    throw new UATException(result);
                }

                if (dsList == null)
                {
                    throw new UATException(result);
                }

                strQuery = string.Format("SELECT * FROM {0} WHERE {1} = '{2}' AND {3} = '{4}';",
                    "GROUPS", "GROUP_NAME", EscapeQuotes(printerGroup.GroupName), "GROUP_TYPE", "P");
                // This lookup must run after the group was ensured above, because Rows[0] is read
                // without a row count check.
                iRetVal = uatDataBase.ExecuteQuery(dbConnection, strQuery, "GROUPS", ref dsList);
                if (iRetVal != 0)
                {
                    throw new UATException(enErrorCodes.UAT_DATABASE_ERROR);
                }

                groupID = dsList.Tables["GROUPS"].Rows[0]["GROUP_ID"].ToString();
                strQuery = String.Format("SELECT * FROM {0} WHERE {1} = '{2}';",
                                            "PRINTER_GROUP", "GROUP_ID", EscapeQuotes(groupID));
                // All current members are loaded so each incoming printer can be matched against
                // them.
                iRetVal = uatDataBase.ExecuteQuery(dbConnection, strQuery, "PRINTER_GROUP", ref dsList);

                if (iRetVal != 0)
                {
                    throw new UATException(enErrorCodes.UAT_DATABASE_ERROR);
                }

                // Each incoming printer either matches an existing member, where it is compared
                // and possibly updated, or is queued in newCollection. The break after a match
                // ends the member scan for that printer.
                foreach (CPrinter prn in printerGroup.printerCollection)
                {
                    bool printerExist = false; //do we need to create a new entry in the Printer_Group table

                    foreach (System.Data.DataRow dr in dsList.Tables["PRINTER_GROUP"].Rows)
                    {
                        // MACs are matched through ToUpper on both sides, so the match ignores
                        // letter case as in AddPrintersToGroup.
                        if (dr["MAC_ADDRESS"].ToString().ToUpper() == prn.MacAddress.ToUpper())
                        {
                            //already in the group, just update everything just in case
                            dsList.Tables["PRINTER"].Rows.Clear();

                            // PRINTER was emptied just before this query, so Rows[0] below is this
                            // printer's record.
                            strQuery = string.Format("SELECT * FROM {0} WHERE {1} = '{2}';",
                                                        "PRINTER", "MAC_ADDRESS", EscapeQuotes(prn.MacAddress));
                            iRetVal = uatDataBase.ExecuteQuery(dbConnection, strQuery, "PRINTER", ref dsList);
                            if (iRetVal != 0)
                            {
                                throw new UATException(enErrorCodes.UAT_DATABASE_ERROR);
                            }
                            
                            // Text from the first '%' onward is dropped before comparing, so
                            // "abc%4" becomes "abc". The change is made on the incoming CPrinter
                            // object itself, so the caller sees the trimmed value.
                            int iPos = prn.IPAddress.IndexOf('%');

                            if ( iPos != -1)
                            {
                                prn.IPAddress = prn.IPAddress.Remove(iPos);
                            }

                            // Rows[0] assumes the member has a PRINTER row. The stored PRINTER_IP
                            // may hold two parts joined by ";", as built below.
                            string ipAddress = dsList.Tables["PRINTER"].Rows[0]["PRINTER_IP"].ToString();

                            // An update happens only when the stored name or the full stored IP
                            // string differs from the incoming one; both comparisons are
                            // case-sensitive.
                            if (dsList.Tables["PRINTER"].Rows[0]["PRINTER_NAME"].ToString() != prn.PrinterName ||
                                ipAddress != prn.IPAddress )
                            {
                                //one of the values are different, update except the mac address
                                string strIpAddress = "", strStatelessIpAddress = "";
                                // GetIPAddresses splits a value into two outputs, the address and
                                // the stateless address, and is applied to both the incoming and
                                // the stored value.
                                DiscoveryHelper.GetIPAddresses(prn.IPAddress, out strIpAddress, out strStatelessIpAddress);

                                string strOldIPAddress = "", strOldStatelessIpAddress = "";
                                DiscoveryHelper.GetIPAddresses(ipAddress, out strOldIPAddress, out strOldStatelessIpAddress);

                                // Each part prefers the incoming value and falls back to the
                                // stored one. Example: incoming parts ("A", "") with stored parts
                                // ("C", "B") give "A;B"; incoming ("", "") with stored ("C", "")
                                // give "C". When neither side has a stateless part, no ";" is
                                // appended.
                                if (strIpAddress != "")
                                {
                                    prn.IPAddress = strIpAddress;
                                }
                                else if (strOldIPAddress != "")
                                {
                                    prn.IPAddress = strOldIPAddress;
                                }
                                else
                                {
                                    prn.IPAddress = "";
                                }

                                if (strStatelessIpAddress != "")
                                {
                                    prn.IPAddress += ";" + strStatelessIpAddress;
                                }
                                else if (strOldStatelessIpAddress != "")
                                {
                                    prn.IPAddress += ";" + strOldStatelessIpAddress;
                                }

                                // The name goes through CJobDatabase.FixQuotes while IP and MAC go
                                // through EscapeQuotes. MAC_ADDRESS is only the key of the update
                                // and is never changed.
                                strQuery = string.Format("UPDATE {0} SET {1} = '{2}', {3} = '{4}' WHERE {5} = '{6}';",
                                                            "PRINTER", "PRINTER_NAME", CJobDatabase.FixQuotes(prn.PrinterName), 
                                                            "PRINTER_IP", EscapeQuotes(prn.IPAddress), 
                                                            "MAC_ADDRESS", EscapeQuotes(prn.MacAddress));
                                iRetVal = uatDataBase.ExecuteNonQuery(dbConnection, strQuery, "PRINTER", ref dsList);
                                if (iRetVal != 0)
                                {
                                    throw new UATException(enErrorCodes.UAT_DATABASE_ERROR);
                                }
                                // Counted only when the stored name or IP differed; unchanged
                                // members leave iCount as it is.
                                iCount++;
                            }
                            printerExist = true;
                            break;
                        }
                    }
                    //printer does not exist - create a new one
                    if (!printerExist)
                    {
                        // A printer not yet in this group is counted here even if a PRINTER row
                        // for it already exists through another group.
                        newCollection.Add(prn);
                        iCount++;
                    }
                }

                // Both tables are emptied so that rows loaded during the comparison phase are not
                // among the rows passed to the two writes at the end.
                dsList.Tables["PRINTER_GROUP"].Rows.Clear();
                dsList.Tables["PRINTER"].Rows.Clear();

                //add it to the tables
                foreach (CPrinter prn in newCollection)
                {
                    //a printer already in the printer table (through another group) only joins this group
                    strQuery = string.Format("SELECT * FROM {0} WHERE {1} = '{2}';",
                                                "PRINTER", "MAC_ADDRESS", EscapeQuotes(prn.MacAddress));
                    iRetVal = uatDataBase.ExecuteQuery(dbConnection, strQuery, "PRINTER", ref dsList);
                    if (iRetVal != 0)
                    {
                        throw new UATException(enErrorCodes.UAT_DATABASE_ERROR);
                    }
                    // DOWNLOAD_STATUS and CAN_DOWNLOAD depend on isManualImport: manual imports
                    // get 0 and false, other imports get 1 and true. RemovePrinterFromGroup later
                    // relies on CAN_DOWNLOAD being false to delete manual imports.
                    System.Data.DataRow drEmpty = dsList.Tables["PRINTER"].NewRow();
                    drEmpty["PRINTER_NAME"] = prn.PrinterName;
                    drEmpty["PRINTER_MODEL"] = prn.PrinterModel;
                    drEmpty["MAC_ADDRESS"] = prn.MacAddress;
                    drEmpty["PRINTER_IP"] = prn.IPAddress;
                    if (isManualImport)
                    {
                        drEmpty["DOWNLOAD_STATUS"] = 0;
                        drEmpty["CAN_DOWNLOAD"] = false;
                    }
                    else
                    {
                        drEmpty["DOWNLOAD_STATUS"] = 1;
                        drEmpty["CAN_DOWNLOAD"] = true;
                    }
                    // Rows.Find searches by the table's primary key, so this relies on the PRINTER
                    // table from CUATDataSet having one. When Find returns a row, drEmpty is
                    // dropped and the existing record keeps its download settings. The same check
                    // skips a second copy of a MAC listed twice in the incoming group.
                    if (dsList.Tables["PRINTER"].Rows.Find(prn.MacAddress) == null)
                    {
                        dsList.Tables["PRINTER"].Rows.Add(drEmpty);
                    }

                    drEmpty = dsList.Tables["PRINTER_GROUP"].NewRow();
                    drEmpty["GROUP_ID"] = groupID;
                    drEmpty["MAC_ADDRESS"] = prn.MacAddress;
                    // Links made here are marked IS_MODEL_GROUP "True", unlike those from
                    // AddPrintersToGroup and AddPrinterToGroups. Because of this, MovePrinter
                    // refuses to move these printers and RenamePrinterGroup refuses to rename the
                    // group.
                    drEmpty["IS_MODEL_GROUP"] = Convert.ToString("True");
                    dsList.Tables["PRINTER_GROUP"].Rows.Add(drEmpty);
                }

                // PRINTER is written before PRINTER_GROUP, and each write is skipped when its
                // table is empty, for example when every incoming printer was already a member.
                if (dsList.Tables["PRINTER"].Rows.Count != 0)
                {
                    iRetVal = uatDataBase.ExecuteNonQuery(dbConnection, "", "PRINTER", ref dsList);
                    if (iRetVal != 0)
                    {
                        throw new UATException(enErrorCodes.UAT_DATABASE_ERROR);
                    }
                }
                if (dsList.Tables["PRINTER_GROUP"].Rows.Count != 0)
                {
                    iRetVal = uatDataBase.ExecuteNonQuery(dbConnection, "", "PRINTER_GROUP", ref dsList);
                    if (iRetVal != 0)
                    {
                        throw new UATException(enErrorCodes.UAT_DATABASE_ERROR);
                    }
                }

                uatDataSetGroup.Dispose();
                uatDataSetGroup = null;
            }
            catch (Exception)
            {
                // Cleanup on failure matches the other methods. Writes already made by the update
                // loop or by AddPrinterGroup are not undone here.
                if (uatDataSetGroup != null)
                {
                    uatDataSetGroup.Dispose();
                    uatDataSetGroup = null;
                }
                throw;
            }
            // Reached only when both writes succeeded; any failure leaves through the rethrow
            // above instead.
            return iCount;
        }

        /// <summary>
        /// Remove a printer from the DB
        /// </summary>
        /// <param name="printerMacAddress">Mac Address</param>
        /// <param name="groupName">Group Name</param>
        /// <param name="isManualImport">Manual Import Flag</param>
        public void RemovePrinterFromGroup(string printerMacAddress, string groupName, 
            bool isManualImport)
        {
            System.Data.DataSet dsList = null;
            string strQuery;
            CUATDataSet uatDataSetGroup = null;

            try
            {
                // JOB_ACC_TABLE is requested because the manual-import branch at the end deletes
                // from it.
                string[] strTableName = { "GROUPS", "PRINTER_GROUP", "PRINTER", "JOB_ACC_TABLE" };
                uatDataSetGroup = new CUATDataSet(strTableName);
                CUATDatabase uatDataBase = new CUATDatabase();

                enErrorCodes result = uatDataSetGroup.GetDataSet(ref dsList);

                if (result != enErrorCodes.UAT_OK)
                {
                    uatDataSetGroup = null;
                    throw new UATException(result);
                }

                if (dsList == null)
                {
                    throw new UATException(result);
                }

                // The lookup only reads the group. Removing its last member leaves the GROUPS row
                // in place.
                strQuery = string.Format("SELECT * FROM {0} WHERE {1}='{2}' AND {3}='{4}';",
                    "GROUPS", "GROUP_NAME", EscapeQuotes(groupName), "GROUP_TYPE", "P"); //we dont want to physically delete hte printer group

                int iRetVal = uatDataBase.ExecuteQuery(dbConnection, strQuery, "GROUPS", ref dsList);
                if (iRetVal != 0)
                {
                    throw new UATException(enErrorCodes.UAT_DATABASE_ERROR);
                }

                // A missing group raises the same UAT_PRINTER_NOT_FOUND_IN_GROUP as a missing
                // link, so callers cannot tell the two cases apart by the error code.
                if (dsList.Tables["GROUPS"].Rows.Count == 0)
                {
                    throw new UATException(enErrorCodes.UAT_PRINTER_NOT_FOUND_IN_GROUP);
                }

                string groupID = dsList.Tables["GROUPS"].Rows[0]["GROUP_ID"].ToString();

                strQuery = string.Format("SELECT * FROM {0} WHERE {1} = '{2}' AND {3} = '{4}';",
                                            "PRINTER_GROUP", "GROUP_ID", EscapeQuotes(groupID), "MAC_ADDRESS", EscapeQuotes(printerMacAddress));
                iRetVal = uatDataBase.ExecuteQuery(dbConnection, strQuery, "PRINTER_GROUP", ref dsList);
                if (iRetVal != 0)
                {
                    throw new UATException(enErrorCodes.UAT_DATABASE_ERROR);
                }

                // The link must exist before it is deleted. Otherwise the call fails without
                // changing anything.
                if (dsList.Tables["PRINTER_GROUP"].Rows.Count == 0)
                {
                    throw new UATException(enErrorCodes.UAT_PRINTER_NOT_FOUND_IN_GROUP);
                }

                // Only the link between this group and this MAC is removed. The DELETE is sent
                // through ExecuteQuery and gets the same nonzero check as the other calls.
                strQuery = string.Format("DELETE FROM {0} WHERE {1} = '{2}' AND {3}='{4}';",
                    "PRINTER_GROUP", "GROUP_ID", EscapeQuotes(groupID), "MAC_ADDRESS", EscapeQuotes(printerMacAddress));

                iRetVal = uatDataBase.ExecuteQuery(dbConnection, strQuery, "PRINTER_GROUP", ref dsList);

                if (iRetVal != 0)
                {
                    throw new UATException(enErrorCodes.UAT_DATABASE_ERROR);
                }

                /*
                 *  we want to remove it from the DB if it is a manual import as we cannot arrange the printers 
                 *  in the discovery groups.
                 *  Remove the printer, just in case this is the only member of the group. We dont need to worry if
                 *  the printer is a member of another group as we do not take them off auto discovery
                 */
                if (isManualImport)
                {
                    // CAN_DOWNLOAD is compared to an unquoted False, so only printers marked as
                    // not downloadable, which AddPrinters stores for manual imports, lose their
                    // PRINTER row. Example: a printer whose CAN_DOWNLOAD is true keeps its row
                    // even when isManualImport is set.
                    strQuery = string.Format("DELETE FROM {0} WHERE {1} = '{2}' AND {3}={4};",
                        "PRINTER", "MAC_ADDRESS", EscapeQuotes(printerMacAddress), "CAN_DOWNLOAD", "False");

                    iRetVal = uatDataBase.ExecuteQuery(dbConnection, strQuery, "PRINTER", ref dsList);
                    if (iRetVal != 0)
                    {
                        throw new UATException(enErrorCodes.UAT_DATABASE_ERROR);
                    }

                    // JOB_ACC_TABLE rows for the MAC are deleted whenever isManualImport is set,
                    // whether or not the PRINTER delete above matched a row.
                    strQuery = string.Format("DELETE FROM {0} WHERE {1} = '{2}';", "JOB_ACC_TABLE",
                        "MAC_ADDRESS", EscapeQuotes(printerMacAddress));

                    iRetVal = uatDataBase.ExecuteQuery(dbConnection, strQuery, "JOB_ACC_TABLE", ref dsList);

                    if (iRetVal != 0)
                    {
                        throw new UATException(enErrorCodes.UAT_DATABASE_ERROR);
                    }
                }

                uatDataSetGroup.Dispose();
                uatDataSetGroup = null;
            }
            catch
            {
                if (uatDataSetGroup != null)
                {
                    uatDataSetGroup.Dispose();
                    uatDataSetGroup = null;
                }
                throw;
            }
        }

        /// <summary>
        /// Remove printer group from the DB
        /// </summary>
        /// <param name="groupName">Group name</param>
        public void RemovePrinterGroup(string groupName)
        {
            System.Data.DataSet dsList = null;
            string strQuery;
            CUATDataSet uatDataSetGroup = null;

            try
            {
                string[] strTableName = { "GROUPS", "PRINTER_GROUP" };
                uatDataSetGroup = new CUATDataSet(strTableName);
                CUATDatabase uatDataBase = new CUATDatabase();

                enErrorCodes result = uatDataSetGroup.GetDataSet(ref dsList);

                if (result != enErrorCodes.UAT_OK)
                {
                    uatDataSetGroup = null;
                    throw new UATException(result);
                }

                if (dsList == null)
                {
                    throw new UATException(result);
                }

                strQuery = string.Format("SELECT * FROM {0} WHERE {1}='{2}' AND {3}='{4}';",
                    "GROUPS", "GROUP_NAME", EscapeQuotes(groupName), "GROUP_TYPE", "P");

                int iRetVal = uatDataBase.ExecuteQuery(dbConnection, strQuery, "GROUPS", ref dsList);
                if (iRetVal != 0)
                {
                    throw new UATException(enErrorCodes.UAT_DATABASE_ERROR);
                }

                // An unknown name raises UAT_PRINTER_GROUP_DOES_NOT_EXIST before any membership
                // check.
                if (dsList.Tables["GROUPS"].Rows.Count == 0)
                {
                    throw new UATException(enErrorCodes.UAT_PRINTER_GROUP_DOES_NOT_EXIST);
                }

                string groupID = dsList.Tables["GROUPS"].Rows[0]["GROUP_ID"].ToString();

                // All links of the group are loaded only to count them.
                strQuery = string.Format("SELECT * FROM {0} WHERE {1}='{2}';",
                    "PRINTER_GROUP", "GROUP_ID", EscapeQuotes(groupID));

                iRetVal = uatDataBase.ExecuteQuery(dbConnection, strQuery, "PRINTER_GROUP", ref dsList);
                if (iRetVal != 0)
                {
                    throw new UATException(enErrorCodes.UAT_DATABASE_ERROR);
                }

                // Only an empty group can be deleted. Callers must first remove every member, for
                // example through RemovePrinterFromGroup, or UAT_PRINTER_GROUP_NOT_EMPTY is
                // raised.
                if (dsList.Tables["PRINTER_GROUP"].Rows.Count > 0)
                {
                    throw new UATException(enErrorCodes.UAT_PRINTER_GROUP_NOT_EMPTY);
                }

                //delete it from the database
                strQuery = string.Format("DELETE FROM {0} WHERE {1} = '{2}';",
                                "GROUPS", "GROUP_ID", EscapeQuotes(groupID));
                // The delete is by GROUP_ID, so only the row found above is removed even if other
                // group types share the name.
                iRetVal = uatDataBase.ExecuteQuery(dbConnection, strQuery, "GROUPS", ref dsList);
                if (iRetVal != 0)
                {
                    throw new UATException(enErrorCodes.UAT_DATABASE_ERROR);
                }

                uatDataSetGroup.Dispose();
                uatDataSetGroup = null;
            }
            catch
            {
                if (uatDataSetGroup != null)
                {
                    uatDataSetGroup.Dispose();
                    uatDataSetGroup = null;
                }
                throw;
            }
        }

        /// <summary>
        /// Rename printer group
        /// </summary>
        /// <param name="oldGroupName">Old Group Name</param>
        /// <param name="newGroupName">New group name</param>
        public void RenamePrinterGroup(string oldGroupName, string newGroupName)
        {
            System.Data.DataSet dsList = null;
            string strQuery;
            CUATDataSet uatDataSetGroup = null;

            try
            {
                string[] strTableName = { "GROUPS", "PRINTER_GROUP" };
                uatDataSetGroup = new CUATDataSet(strTableName);
                CUATDatabase uatDataBase = new CUATDatabase();

                enErrorCodes result = uatDataSetGroup.GetDataSet(ref dsList);

                if (result != enErrorCodes.UAT_OK)
                {
                    uatDataSetGroup = null;
                    throw new UATException(result);
                }

                if (dsList == null)
                {
                    throw new UATException(result);
                }

                strQuery = string.Format("SELECT * FROM {0} WHERE {1}='{2}' AND {3}='{4}';",
                    "GROUPS", "GROUP_NAME", EscapeQuotes(oldGroupName), "GROUP_TYPE", "P");

                int iRetVal = uatDataBase.ExecuteQuery(dbConnection, strQuery, "GROUPS", ref dsList);
                if (iRetVal != 0)
                {
                    throw new UATException(enErrorCodes.UAT_DATABASE_ERROR);
                }

                // An unknown old name raises UAT_GROUP_DOES_NOT_EXIST.
                if (dsList.Tables["GROUPS"].Rows.Count == 0)
                {
                    throw new UATException(enErrorCodes.UAT_GROUP_DOES_NOT_EXIST);
                }

                string groupID = dsList.Tables["GROUPS"].Rows[0]["GROUP_ID"].ToString();

                strQuery = string.Format("SELECT * FROM {0} WHERE {1} = '{2}';",
                                            "PRINTER_GROUP", "GROUP_ID", EscapeQuotes(groupID));

                iRetVal = uatDataBase.ExecuteQuery(dbConnection, strQuery, "PRINTER_GROUP", ref dsList);
                if (iRetVal != 0)
                {
                    throw new UATException(enErrorCodes.UAT_DATABASE_ERROR);
                }

                // Any member link with IS_MODEL_GROUP "TRUE", compared ignoring case, blocks the
                // rename with UAT_RENAME_AUTO_GROUP. A group that AddPrinters has filled therefore
                // cannot be renamed while it has those members.
                foreach (System.Data.DataRow dr in dsList.Tables["PRINTER_GROUP"].Rows)
                {
                    if (String.Compare(dr["IS_MODEL_GROUP"].ToString(), "TRUE", true) == 0)
                    {
                        throw new UATException(enErrorCodes.UAT_RENAME_AUTO_GROUP);
                    }
                }
                // GROUPS is emptied so the count tested below reflects only the lookup for
                // newGroupName.
                dsList.Tables["GROUPS"].Rows.Clear();

                strQuery = string.Format("SELECT * FROM {0} WHERE {1}='{2}' AND {3}='{4}';",
                    "GROUPS", "GROUP_NAME", EscapeQuotes(newGroupName), "GROUP_TYPE", "P");

                iRetVal = uatDataBase.ExecuteQuery(dbConnection, strQuery, "GROUPS", ref dsList);
                if (iRetVal != 0)
                {
                    throw new UATException(enErrorCodes.UAT_DATABASE_ERROR);
                }

                // A clash is reported only when a "P" group with the new name exists and the
                // trimmed new name differs from the old one in more than letter case. Example:
                // renaming "Lab" to "LAB " passes the check because the trimmed, lowered names
                // match. The UPDATE then stores "LAB " with its trailing space.
                if ( !newGroupName.Trim().ToLower().Equals(oldGroupName.ToLower()) && 
                    !newGroupName.Trim().ToUpper().Equals(oldGroupName.ToUpper()) &&
                    dsList.Tables["GROUPS"].Rows.Count != 0)
                {
                    throw new UATException(enErrorCodes.UAT_CANNOT_RENAME_GROUP);
                }

                //rename it
                strQuery = string.Format("UPDATE {0} SET {1} = '{2}' WHERE {3} = '{4}';",
                                            "GROUPS", "GROUP_NAME", EscapeQuotes(newGroupName), "GROUP_ID", EscapeQuotes(groupID));
                // Only GROUP_NAME changes. GROUP_ID keeps its earlier value, so the PRINTER_GROUP
                // rows keyed on it still belong to the renamed group.
                iRetVal = uatDataBase.ExecuteNonQuery(dbConnection, strQuery, "GROUPS", ref dsList);
                if (iRetVal != 0)
                {
                    throw new UATException(enErrorCodes.UAT_DATABASE_ERROR);
                }

                uatDataSetGroup.Dispose();
                uatDataSetGroup = null;
            }
            catch
            {
                if (uatDataSetGroup != null)
                {
                    uatDataSetGroup.Dispose();
                    uatDataSetGroup = null;
                }
                throw;
            }
        }

        /// <summary>
        /// Move printer around between groups
        /// </summary>
        /// <param name="printerMacAddress">Printer Mac Address</param>
        /// <param name="srcGroup">Source Group</param>
        /// <param name="dstGroup">Destination Group</param>
        public void MovePrinter(string printerMacAddress, string srcGroup, string dstGroup)
        {
            System.Data.DataSet dsList = null;
            string strQuery;
            string strSrcID;
            string strTmp;
            string strDstID;
            string srcIsModelGroup;
            string dstIsModelGroup;
            // Only the last two flags decide the outcome. printerIsAutoDiscovery is set and tested
            // right away in the source check.
            bool printerIsAutoDiscovery = false,
                printerIsInDestinationGroup = false,
                printerAutoDiscGroupExistsInDstGroup = false;
            int iRetVal;
            CUATDataSet uatDataSetGroup = null;

            try
            {
                // The names are compared ordinally, so a move from "Lab" to "lab" is not cut short
                // here and goes through the full checks.
                if (srcGroup == dstGroup )
                {
                    return;
                }

                string[] strTableName = { "GROUPS", "PRINTER_GROUP" };
                uatDataSetGroup = new CUATDataSet(strTableName);
                CUATDatabase uatDataBase = new CUATDatabase();

                enErrorCodes result = uatDataSetGroup.GetDataSet(ref dsList);

                if (result != enErrorCodes.UAT_OK)
                {
                    uatDataSetGroup = null;
                    throw new UATException(result);
                }

                if (dsList == null)
                {
                    throw new UATException(result);
                }

                // First validate source group exists
                strQuery = string.Format("SELECT * FROM {0} WHERE {1}='{2}' AND {3}='{4}';",
                    "GROUPS", "GROUP_NAME", EscapeQuotes(srcGroup), "GROUP_TYPE", "P");

                iRetVal = uatDataBase.ExecuteQuery(dbConnection, strQuery, "GROUPS", ref dsList);

                if (iRetVal != 0)
                {
                    throw new UATException(enErrorCodes.UAT_DATABASE_ERROR);
                }

                if (dsList.Tables["GROUPS"].Rows.Count == 0)
                {
                    throw new UATException(enErrorCodes.UAT_CANNOT_MOVE_PRINTER);
                }

                strSrcID = "";
                // The row whose GROUP_NAME equals srcGroup exactly, including letter case,
                // supplies strSrcID. If no returned row matches that way, strSrcID stays empty.
                foreach (System.Data.DataRow dr in dsList.Tables["GROUPS"].Rows)
                {
                    if (dr["GROUP_NAME"].ToString() == srcGroup)
                    {
                        strSrcID = dr["GROUP_ID"].ToString();
                        break;
                    }
                }
                // Validate printerMacAddress exists in this source group

                strQuery = string.Format("SELECT * FROM {0} WHERE {1}='{2}';",
                    "PRINTER_GROUP", "GROUP_ID", EscapeQuotes(strSrcID));

                iRetVal = uatDataBase.ExecuteQuery(dbConnection, strQuery, "PRINTER_GROUP", ref dsList);

                if (iRetVal != 0)
                {
                    throw new UATException(enErrorCodes.UAT_DATABASE_ERROR);
                }

                // A source group with no links raises UAT_CANNOT_MOVE_PRINTER before the printer
                // itself is searched for.
                if (dsList.Tables["PRINTER_GROUP"].Rows.Count == 0)
                {
                    throw new UATException(enErrorCodes.UAT_CANNOT_MOVE_PRINTER);
                }
                srcIsModelGroup = "";
                // This finds the printer's link in the source group, comparing MACs ignoring case.
                // When there is no link, srcIsModelGroup stays empty and UAT_CANNOT_MOVE_PRINTER
                // is raised.
                foreach (System.Data.DataRow dr in dsList.Tables["PRINTER_GROUP"].Rows)
                {
                    if (dr["GROUP_ID"].ToString() == strSrcID &&
                        String.Compare(dr["MAC_ADDRESS"].ToString(), printerMacAddress, true) == 0)
                    {
                        srcIsModelGroup = dr["IS_MODEL_GROUP"].ToString();
                        break;
                    }
                }
                if (srcIsModelGroup == "")
                {
                    throw new UATException(enErrorCodes.UAT_CANNOT_MOVE_PRINTER);
                }
                else
                {
                    // A source link marked TRUE in any letter case, as AddPrinters writes, raises
                    // UAT_CANNOT_MOVE_DISCOVERY_PRINTER, so such a printer stays in its group.
                    if (String.Compare(srcIsModelGroup, "TRUE", true) == 0)
                    {
                        printerIsAutoDiscovery = true;
                    }
                    else
                    {
                        printerIsAutoDiscovery = false;
                    }

                    //if the printer is autodiscovery, dont move
                    if (printerIsAutoDiscovery)
                    {
                        throw new UATException(enErrorCodes.UAT_CANNOT_MOVE_DISCOVERY_PRINTER);
                    }
                }

                // GROUPS is emptied so the destination lookup's rows are not mixed with the source
                // group's row.
                dsList.Tables["GROUPS"].Rows.Clear();

                // Get Dst Group ID
                strQuery = string.Format("SELECT * FROM {0} WHERE {1}='{2}' AND {3}='{4}';",
                    "GROUPS", "GROUP_NAME", EscapeQuotes(dstGroup), "GROUP_TYPE", "P");

                iRetVal = uatDataBase.ExecuteQuery(dbConnection, strQuery, "GROUPS", ref dsList);

                if (iRetVal != 0)
                {
                    throw new UATException(enErrorCodes.UAT_DATABASE_ERROR);
                }

                // A missing destination group raises UAT_CANNOT_MOVE_PRINTER before anything is
                // deleted.
                if (dsList.Tables["GROUPS"].Rows.Count == 0)
                {
                    throw new UATException(enErrorCodes.UAT_CANNOT_MOVE_PRINTER);
                }

                strDstID = "";
                // Same exact-match rule as for the source; strDstID stays empty if no returned
                // name is identical to dstGroup.
                foreach (System.Data.DataRow dr in dsList.Tables["GROUPS"].Rows)
                {
                    if (dr["GROUP_NAME"].ToString() == dstGroup)
                    {
                        strDstID = dr["GROUP_ID"].ToString();
                        break;
                    }
                }

                // does this printer already exist in the dst group
                dsList.Tables["PRINTER_GROUP"].Rows.Clear();
                strQuery = string.Format("SELECT * FROM {0} WHERE {1}='{2}';",
                    "PRINTER_GROUP", "GROUP_ID", EscapeQuotes(strDstID));
                iRetVal = uatDataBase.ExecuteQuery(dbConnection, strQuery, "PRINTER_GROUP", ref dsList);
                if (iRetVal != 0)
                {
                    throw new UATException(enErrorCodes.UAT_DATABASE_ERROR);
                }

                // Are we trying to move it to the Autodiscovery ?
                printerIsInDestinationGroup = false; //do we need to create a new entry in the Printer_Group table
                // The scan stops at the first row marked TRUE or at the printer's own row,
                // whichever comes first. Example: rows A False, printer False, B True stop at the
                // printer's row, so B is never checked and the move goes ahead; rows B True, A
                // False stop at B and the move is refused. An empty destination never blocks.
                if (dsList.Tables["PRINTER_GROUP"].Rows.Count != 0)
                {
                    // dstIsModelGroup is overwritten on each examined row and is only read inside
                    // this loop.
                    dstIsModelGroup = "TRUE";
                    printerAutoDiscGroupExistsInDstGroup = false;
                    foreach (System.Data.DataRow dr in dsList.Tables["PRINTER_GROUP"].Rows)
                    {
                        if (dr["GROUP_ID"].ToString() == strDstID)
                        {
                            if (String.Compare(dr["MAC_ADDRESS"].ToString(), printerMacAddress, true) == 0)
                            {
                                printerIsInDestinationGroup = true;
                            }
                            
                            dstIsModelGroup = dr["IS_MODEL_GROUP"].ToString();
                            
                            if (String.Compare(dstIsModelGroup, "TRUE", true) == 0)
                            {
                                printerAutoDiscGroupExistsInDstGroup = true;
                                break;
                            }
                        }

                        if (printerIsInDestinationGroup)
                        {
                            break;
                        }
                    }
                }
                else
                {
                    printerAutoDiscGroupExistsInDstGroup = false;
                }

                // A TRUE link reached before the scan stopped refuses the move, including the case
                // where that link is the printer's own row in the destination.
                if (printerAutoDiscGroupExistsInDstGroup)
                {
                    throw new UATException(enErrorCodes.UAT_CANNOT_MOVE_DISCOVERY_PRINTER);
                }

                // The source link is deleted first. When the printer is already in the
                // destination, this delete is the only change, so the move becomes a plain removal
                // from the source.
                strTmp = string.Format("DELETE FROM {0} WHERE {1} = '{2}' AND {3} = '{4}';",
                    "PRINTER_GROUP", "GROUP_ID", EscapeQuotes(strSrcID), "MAC_ADDRESS", EscapeQuotes(printerMacAddress));
                iRetVal = uatDataBase.ExecuteQuery(dbConnection, strTmp, "PRINTER_GROUP", ref dsList);
                if (iRetVal != 0)
                {
                    throw new UATException(enErrorCodes.UAT_DATABASE_ERROR);
                }

                if (!printerIsInDestinationGroup)
                {
                    // The new link stores an unquoted False for IS_MODEL_GROUP, which is the value
                    // the TRUE checks above ignore, so the moved printer can be moved again later.
                    strTmp = string.Format("INSERT INTO {0} ({1}, {2}, {3}) VALUES ('{4}', '{5}', {6});",
                            "PRINTER_GROUP", "GROUP_ID", "MAC_ADDRESS", "IS_MODEL_GROUP",
                        EscapeQuotes(strDstID), EscapeQuotes(printerMacAddress), "False");

                    iRetVal = uatDataBase.ExecuteNonQuery(dbConnection, strTmp, "PRINTER_GROUP", ref dsList);

                    if (iRetVal != 0)
                    {
                        throw new UATException(enErrorCodes.UAT_DATABASE_ERROR);
                    }
                }

                uatDataSetGroup.Dispose();
                uatDataSetGroup = null;
            }
            catch
            {
                if (uatDataSetGroup != null)
                {
                    uatDataSetGroup.Dispose();
                    uatDataSetGroup = null;
                }
                throw;
            }
        }

        /// <summary>
        /// Get all printer groups
        /// </summary>
        /// <returns>Printer group collection</returns>
        public CPrinterGroupCollection GetPrinterGroups()
        {
            System.Data.DataSet dsList = null;
            string strQuery;
            string strTmp;
            CUATDataSet uatDataSetGroup = null;

            try
            {
                string[] strTableName = { "GROUPS", "PRINTER_GROUP", "PRINTER" };
                uatDataSetGroup = new CUATDataSet(strTableName);
                CUATDatabase uatDataBase = new CUATDatabase();

                // The groups are built in three passes: group rows, then membership rows, then
                // printer details. Each pass uses a single query over a whole table.
                CPrinterGroupCollection groupCollection = new CPrinterGroupCollection();

                enErrorCodes result = uatDataSetGroup.GetDataSet(ref dsList);

                if (result != enErrorCodes.UAT_OK)
                {
                    uatDataSetGroup = null;
                    throw new UATException(result);
                }

                if (dsList == null)
                {
                    throw new UATException(result);
                }

                // ORDER BY GROUP_NAME sorts the returned collection by name. The later passes keep
                // that order because they only fill entries that already exist.
                strQuery = string.Format("SELECT * FROM {0} WHERE {1} = '{2}' ORDER BY {3};",
                    "GROUPS", "GROUP_TYPE", "P", "GROUP_NAME");

                int iRetVal = uatDataBase.ExecuteQuery(dbConnection, strQuery, "GROUPS", ref dsList);
                if (iRetVal != 0)
                {
                    throw new UATException(enErrorCodes.UAT_DATABASE_ERROR);
                }

                foreach (System.Data.DataRow dr in dsList.Tables["GROUPS"].Rows)
                {
                    CPrinterGroup prtGroup = new CPrinterGroup();
                    prtGroup.GroupID = dr["GROUP_ID"].ToString();
                    prtGroup.GroupName = dr["GROUP_NAME"].ToString();
                    groupCollection.Add(prtGroup);
                }

                strQuery = string.Format("SELECT * FROM {0};", "PRINTER_GROUP");

                iRetVal = uatDataBase.ExecuteQuery(dbConnection, strQuery, "PRINTER_GROUP", ref dsList);
                if (iRetVal != 0)
                {
                    throw new UATException(enErrorCodes.UAT_DATABASE_ERROR);
                }

                // Each membership row is matched to its group by a linear search over
                // groupCollection, so the work grows with links times groups. Rows whose GROUP_ID
                // belongs to no "P" group are skipped.
                foreach (System.Data.DataRow dr in dsList.Tables["PRINTER_GROUP"].Rows)
                {
                    for (int i = 0; i < groupCollection.Count; i++)
                    {
                        if (groupCollection[i].GroupID == dr["GROUP_ID"].ToString())
                        {
                            // IsModelGroup is overwritten for each link, so a group's final flag
                            // comes from its last link in the query's row order. Example: links
                            // True then False leave it false. A group without links keeps the
                            // CPrinterGroup default.
                            strTmp = dr["IS_MODEL_GROUP"].ToString();

                            if (String.Compare(strTmp, "TRUE", true) == 0)
                            {
                                groupCollection[i].IsModelGroup = true;
                            }
                            else
                            {
                                groupCollection[i].IsModelGroup = false;
                            }

                            // Only the MAC is known at this stage; the third pass fills the other
                            // printer fields from PRINTER.
                            CPrinter printer = new CPrinter();
                            printer.MacAddress = dr["MAC_ADDRESS"].ToString();
                            groupCollection[i].printerCollection.Add(printer);
                        }
                    }
                }

                // All PRINTER rows are loaded once, instead of one query per member as in
                // GetPrinterGroup.
                strQuery = string.Format("SELECT * FROM {0};", "PRINTER");

                iRetVal = uatDataBase.ExecuteQuery(dbConnection, strQuery, "PRINTER", ref dsList);
                if (iRetVal != 0)
                {
                    throw new UATException(enErrorCodes.UAT_DATABASE_ERROR);
                }

                for (int i = 0; i < groupCollection.Count; i++)
                {
                    for (int j = 0; j < groupCollection[i].printerCollection.Count; j++)
                    {
                        string macAddress = groupCollection[i].printerCollection[j].MacAddress;
                        // Rows.Find looks up the MAC through the PRINTER table's primary key,
                        // which the DataSet from CUATDataSet must define. A member without a
                        // PRINTER row keeps only its MAC.
                        System.Data.DataRow dr = dsList.Tables["PRINTER"].Rows.Find(macAddress);

                        if (dr != null)
                        {
                            groupCollection[i].printerCollection[j].IPAddress = dr["PRINTER_IP"].ToString();
                            groupCollection[i].printerCollection[j].PrinterName = dr["PRINTER_NAME"].ToString();
                            groupCollection[i].printerCollection[j].PrinterModel = dr["PRINTER_MODEL"].ToString();
                            // CAN_DOWNLOAD becomes true only for "TRUE" in any letter case. Any
                            // other text, including the empty string a database null turns into,
                            // gives false.
                            strTmp = dr["CAN_DOWNLOAD"].ToString();
                            if (String.Compare(strTmp, "TRUE", true) == 0)
                            {
                                groupCollection[i].printerCollection[j].CanDownload = true;
                            }
                            else
                            {
                                groupCollection[i].printerCollection[j].CanDownload = false;
                            }
                            // A database null turns into an empty string, which Convert.ToInt32
                            // rejects with a FormatException. A null DOWNLOAD_STATUS therefore
                            // stops the whole call.
                            groupCollection[i].printerCollection[j].DownloadStatus =
                                Convert.ToInt32(dr["DOWNLOAD_STATUS"].ToString());

                            // A non-empty value is parsed with Convert.ToDateTime under the
                            // current culture. An empty one, as from a database null, is replaced
                            // by a fixed fallback date parsed from a literal, so every printer
                            // found in PRINTER gets a LastJobDate.
                            strTmp = dr["LAST_JOB_DATE"].ToString();
                            if (strTmp != "")
                            {
                                groupCollection[i].printerCollection[j].LastJobDate = Convert.ToDateTime(strTmp);
                            }
                            else
                            {
                                groupCollection[i].printerCollection[j].LastJobDate = Convert.ToDateTime("01/01/1900");
                            }

                            // Same empty-to-fallback rule as for LastJobDate.
                            strTmp = dr["LAST_DOWNLOAD_DATE"].ToString();
                            if (strTmp != "")
                            {
                                groupCollection[i].printerCollection[j].LastDownloadDate = Convert.ToDateTime(strTmp);
                            }
                            else
                            {
                                groupCollection[i].printerCollection[j].LastDownloadDate = Convert.ToDateTime("01/01/1900");
                            }
                        }
                    }
                }

                uatDataSetGroup.Dispose();
                uatDataSetGroup = null;

                // The CUATDataSet is disposed before returning. The returned groups and printers
                // are new objects filled with values read above.
                return groupCollection;
            }
            catch
            {
                if (uatDataSetGroup != null)
                {
                    uatDataSetGroup.Dispose();
                    uatDataSetGroup = null;
                }
                throw;
            }
        }

        /// <summary>
        /// Get a printer group
        /// </summary>
        /// <param name="groupName">Group Name to get</param>
        /// <returns>Group</returns>
        public CPrinterGroup GetPrinterGroup(string groupName)
        {
            System.Data.DataSet dsList = null;
            string strQuery;
            string groupID, strTmp;
            CUATDataSet uatDataSetGroup = null;

            try
            {
                string[] strTableName = { "GROUPS", "PRINTER_GROUP", "PRINTER" };
                uatDataSetGroup = new CUATDataSet(strTableName);
                CUATDatabase uatDataBase = new CUATDatabase();

                CPrinterGroup printerGroup = new CPrinterGroup();

                enErrorCodes result = uatDataSetGroup.GetDataSet(ref dsList);

                if (result != enErrorCodes.UAT_OK)
                {
                    uatDataSetGroup = null;
                    throw new UATException(result);
                }

                if (dsList == null)
                {
                    throw new UATException(result);
                }

                printerGroup.GroupName = "";

                // The same name and "P" type filter as the write methods, so a name that
                // AddPrinterGroup rejected as existing is found here.
                strQuery = string.Format("SELECT * FROM {0} WHERE {1} = '{2}' AND {3} = '{4}';",
                    "GROUPS", "GROUP_TYPE", "P", "GROUP_NAME", EscapeQuotes(groupName));
                int iRetVal = uatDataBase.ExecuteQuery(dbConnection, strQuery, "GROUPS", ref dsList);
                if (iRetVal != 0)
                {
                    throw new UATException(enErrorCodes.UAT_DATABASE_ERROR);
                }

                // An unknown group name returns null after disposal instead of raising an error,
                // unlike the write methods.
                if (dsList.Tables["GROUPS"].Rows.Count == 0)
                {
                    uatDataSetGroup.Dispose();
                    uatDataSetGroup = null;
                    return null;
                }

                groupID = dsList.Tables["GROUPS"].Rows[0]["GROUP_ID"].ToString();

                // GroupName is taken from the argument as given, not from the stored row, so its
                // letter case and spacing are the caller's.
                printerGroup.GroupName = groupName;
                printerGroup.GroupID = groupID;

                strQuery = string.Format("SELECT * FROM {0} WHERE {1} = '{2}';",
                                            "PRINTER_GROUP", "GROUP_ID", EscapeQuotes(groupID));
                iRetVal = uatDataBase.ExecuteQuery(dbConnection, strQuery, "PRINTER_GROUP", ref dsList);
                if (iRetVal != 0)
                {
                    throw new UATException(enErrorCodes.UAT_DATABASE_ERROR);
                }

                // A group without members is returned with an empty printer collection and
                // IsModelGroup left at its default.
                if (dsList.Tables["PRINTER_GROUP"].Rows.Count == 0)
                {
                    uatDataSetGroup.Dispose();
                    uatDataSetGroup = null;
                    return printerGroup;
                }

                foreach (System.Data.DataRow dr in dsList.Tables["PRINTER_GROUP"].Rows)
                {
                    // As in GetPrinterGroups, the flag from the last link read decides
                    // IsModelGroup.
                    strTmp = dr["IS_MODEL_GROUP"].ToString();

                    if (String.Compare(strTmp, "TRUE", true) == 0)
                    {
                        printerGroup.IsModelGroup = true;
                    }
                    else
                    {
                        printerGroup.IsModelGroup = false;
                    }

                    CPrinter printer = new CPrinter();
                    printer.MacAddress = dr["MAC_ADDRESS"].ToString();
                    printerGroup.printerCollection.Add(printer);
                }

                // One PRINTER query runs per member, with the table emptied each time so Rows[0]
                // is this member's record. Unlike GetPrinterGroups, the two date fields are not
                // read here.
                for (int i = 0; i < printerGroup.printerCollection.Count; i++)
                {
                    dsList.Tables["PRINTER"].Rows.Clear();
                    strQuery = string.Format("SELECT * FROM {0} WHERE {1} = '{2}';",
                                                "PRINTER", "MAC_ADDRESS", EscapeQuotes(printerGroup.printerCollection[i].MacAddress));
                    iRetVal = uatDataBase.ExecuteQuery(dbConnection, strQuery, "PRINTER", ref dsList);
                    if (iRetVal != 0)
                    {
                        throw new UATException(enErrorCodes.UAT_DATABASE_ERROR);
                    }

                    if (dsList.Tables["PRINTER"].Rows.Count != 0)
                    {
                        System.Data.DataRow dr = dsList.Tables["PRINTER"].Rows[0];
                        
                        printerGroup.printerCollection[i].IPAddress = dr["PRINTER_IP"].ToString();
                        printerGroup.printerCollection[i].PrinterName = dr["PRINTER_NAME"].ToString();
                        printerGroup.printerCollection[i].PrinterModel = dr["PRINTER_MODEL"].ToString();
                       
                        strTmp = dr["CAN_DOWNLOAD"].ToString();
                        
                        if (String.Compare(strTmp, "TRUE", true) == 0)
                        {
                            printerGroup.printerCollection[i].CanDownload = true;
                        }
                        else
                        {
                            printerGroup.printerCollection[i].CanDownload = false;
                        }

                        // As in GetPrinterGroups, a null DOWNLOAD_STATUS makes Convert.ToInt32
                        // throw.
                        printerGroup.printerCollection[i].DownloadStatus =
                            Convert.ToInt32(dr["DOWNLOAD_STATUS"].ToString());
                    }
                }

                uatDataSetGroup.Dispose();
                uatDataSetGroup = null;

                return printerGroup;
            }
            catch
            {
                if (uatDataSetGroup != null)
                {
                    uatDataSetGroup.Dispose();
                    uatDataSetGroup = null;
                }
                throw;
            }
        }

        /// <summary>
        /// Get a printer
        /// </summary>
        /// <param name="printerMacAddress">Printer's Mac Address</param>
        /// <returns>Printer</returns>
        public CPrinter GetPrinter(string printerMacAddress)
        {
            System.Data.DataSet dsList = null;
            string strQuery;
            CUATDataSet uatDataSetGroup = null;
            string strTmp;

            try
            {
                string[] strTableName = { "PRINTER" };
                uatDataSetGroup = new CUATDataSet(strTableName);
                CUATDatabase uatDataBase = new CUATDatabase();

                CPrinter printer = new CPrinter();

                enErrorCodes result = uatDataSetGroup.GetDataSet(ref dsList);

                if (result != enErrorCodes.UAT_OK)
                {
                    uatDataSetGroup = null;
                    throw new UATException(result);
                }

                if (dsList == null)
                {
                    throw new UATException(result);
                }

                // A single-row lookup by MAC; it works whether or not the printer belongs to any
                // group.
                strQuery = string.Format("SELECT * FROM {0} WHERE {1} = '{2}';",
                                            "PRINTER", "MAC_ADDRESS", EscapeQuotes(printerMacAddress));
                int iRetVal = uatDataBase.ExecuteQuery(dbConnection, strQuery, "PRINTER", ref dsList);
                if (iRetVal != 0)
                {
                    throw new UATException(enErrorCodes.UAT_DATABASE_ERROR);
                }

                // An unknown MAC returns null after disposal.
                if (dsList.Tables["PRINTER"].Rows.Count == 0)
                {
                    uatDataSetGroup.Dispose();
                    uatDataSetGroup = null;
                    return null;
                }

                System.Data.DataRow dr = dsList.Tables["PRINTER"].Rows[0];

                printer.IPAddress = dr["PRINTER_IP"].ToString();
                printer.PrinterName = dr["PRINTER_NAME"].ToString();
                printer.PrinterModel = dr["PRINTER_MODEL"].ToString();
                strTmp = dr["CAN_DOWNLOAD"].ToString();
                if (String.Compare(strTmp, "TRUE", true) == 0)
                {
                    printer.CanDownload = true;
                }
                else
                {
                    printer.CanDownload = false;
                }
                printer.DownloadStatus =
                    Convert.ToInt32(dr["DOWNLOAD_STATUS"].ToString());
                // MacAddress comes from the stored row, so its letter case is the database's
                // rather than the argument's.
                printer.MacAddress = dr["MAC_ADDRESS"].ToString();
                // Both dates follow the same rule as in GetPrinterGroups: parsed when present,
                // otherwise a fixed fallback date.
                strTmp = dr["LAST_JOB_DATE"].ToString();
                if (strTmp != "")
                {
                    printer.LastJobDate = Convert.ToDateTime(strTmp);
                }
                else
                {
                    printer.LastJobDate = Convert.ToDateTime("01/01/1900");
                }
                strTmp = dr["LAST_DOWNLOAD_DATE"].ToString();
                if (strTmp != "")
                {
                    printer.LastDownloadDate = Convert.ToDateTime(strTmp);
                }
                else
                {
                    printer.LastDownloadDate = Convert.ToDateTime("01/01/1900");
                }

                uatDataSetGroup.Dispose();
                uatDataSetGroup = null;

                return printer;
            }
            catch
            {
                if (uatDataSetGroup != null)
                {
                    uatDataSetGroup.Dispose();
                    uatDataSetGroup = null;
                }
                throw;
            }
        }

        /// <summary>
        /// Enable/Disable prntiner for download
        /// </summary>
        /// <param name="printerMacAddress">Mac Address</param>
        /// <param name="bEnable">True if Enable else disable</param>
        public void EnablePrinterForDownload(string printerMacAddress, bool bEnable)
        {
            System.Data.DataSet dsList = null;
            string strQuery;
            CUATDataSet uatDataSetGroup = null;

            try
            {
                string[] strTableName = { "PRINTER" };
                uatDataSetGroup = new CUATDataSet(strTableName);
                CUATDatabase uatDataBase = new CUATDatabase();

                enErrorCodes result = uatDataSetGroup.GetDataSet(ref dsList);

                if (result != enErrorCodes.UAT_OK)
                {
                    uatDataSetGroup = null;
                    throw new UATException(result);
                }

                if (dsList == null)
                {
                    throw new UATException(result);
                }

                strQuery = string.Format("SELECT * FROM {0} WHERE {1}='{2}';","PRINTER",
                    "MAC_ADDRESS", EscapeQuotes(printerMacAddress));

                int iRetVal = uatDataBase.ExecuteQuery(dbConnection, strQuery, "PRINTER", ref dsList);

                if (iRetVal != 0)
                {
                    throw new UATException(enErrorCodes.UAT_DATABASE_ERROR);
                }

                // A MAC with no PRINTER row raises UAT_PRINTER_NOT_EXIST before the update.
                if (dsList.Tables["PRINTER"].Rows.Count == 0)
                {
                    throw new UATException(enErrorCodes.UAT_PRINTER_NOT_EXIST);
                }

                // bool.ToString gives "True" or "False", inserted without quotes as a boolean
                // literal. DOWNLOAD_STATUS is left as it is.
                strQuery = string.Format("UPDATE {0} SET {1} = {2} WHERE {3} = '{4}';",
                                            "PRINTER", "CAN_DOWNLOAD", bEnable.ToString(),
                                            "MAC_ADDRESS", EscapeQuotes(printerMacAddress));
                iRetVal = uatDataBase.ExecuteNonQuery(dbConnection, strQuery, "PRINTER", ref dsList);
                if (iRetVal != 0)
                {
                    throw new UATException(enErrorCodes.UAT_DATABASE_ERROR);
                }

                uatDataSetGroup.Dispose();
                uatDataSetGroup = null;
            }
            catch
            {
                if (uatDataSetGroup != null)
                {
                    uatDataSetGroup.Dispose();
                    uatDataSetGroup = null;
                }
                throw;
            }
        }

        /// <summary>
        /// Does printer group exists
        /// </summary>
        /// <param name="groupName">Group Name</param>
        /// <returns>True/False</returns>
        public bool PrinterGroupExist(string groupName)
        {
            System.Data.DataSet dsList = null;
            string strQuery;
            CUATDataSet uatDataSetGroup = null;

            try
            {
                string[] strTableName = { "GROUPS" };
                uatDataSetGroup = new CUATDataSet(strTableName);
                CUATDatabase uatDataBase = new CUATDatabase();

                enErrorCodes result = uatDataSetGroup.GetDataSet(ref dsList);

                if (result != enErrorCodes.UAT_OK)
                {
                    uatDataSetGroup = null;
                    throw new UATException(result);
                }

                if (dsList == null)
                {
                    throw new UATException(result);
                }

                // Only "P" groups count, matching how AddPrinterGroup checks for duplicates; the
                // result is true when at least one row matches.
                strQuery = String.Format("SELECT * FROM {0} WHERE {1} = '{2}' AND {3} = '{4}';",
                    "GROUPS", "GROUP_NAME", EscapeQuotes(groupName), "GROUP_TYPE", "P");

                int iRetVal = uatDataBase.ExecuteQuery(dbConnection, strQuery, "GROUPS", ref dsList);
                if (iRetVal != 0)
                {
                    throw new UATException(enErrorCodes.UAT_DATABASE_ERROR);
                }

                // Both return paths dispose the CUATDataSet themselves before returning.
                if (dsList.Tables["GROUPS"].Rows.Count == 0)
                {
                    uatDataSetGroup.Dispose();
                    uatDataSetGroup = null;
                    return false;
                }

                uatDataSetGroup.Dispose();
                uatDataSetGroup = null;
                return true;
            }
            catch
            {
                if (uatDataSetGroup != null)
                {
                    uatDataSetGroup.Dispose();
                    uatDataSetGroup = null;
                }
                throw;
            }
        }

        /// <summary>
        /// Does printer exist in group
        /// </summary>
        /// <param name="groupName">Group name</param>
        /// <returns>True/False</returns>
        public bool PrinterMacAddressExist(string groupName)
        {
            System.Data.DataSet dsList = null;
            string strQuery;
            CUATDataSet uatDataSetGroup = null;

            try
            {
                string[] strTableName = { "PRINTER_GROUP" };
                uatDataSetGroup = new CUATDataSet(strTableName);
                CUATDatabase uatDataBase = new CUATDatabase();

                enErrorCodes result = uatDataSetGroup.GetDataSet(ref dsList);

                if (result != enErrorCodes.UAT_OK)
                {
                    uatDataSetGroup = null;
                    throw new UATException(result);
                }

                if (dsList == null)
                {
                    throw new UATException(result);
                }

                // The argument is matched against MAC_ADDRESS, not a group name, and only links
                // with IS_MODEL_GROUP True count. Example: a printer linked only through
                // AddPrintersToGroup, stored with "False", returns false.
                strQuery = String.Format("SELECT * FROM {0} WHERE {1} = '{2}' AND {3} = {4};",
                    "PRINTER_GROUP", "MAC_ADDRESS", EscapeQuotes(groupName), "IS_MODEL_GROUP", "True");

                int iRetVal = uatDataBase.ExecuteQuery(dbConnection, strQuery, "PRINTER_GROUP", ref dsList);
                if (iRetVal != 0)
                {
                    throw new UATException(enErrorCodes.UAT_DATABASE_ERROR);
                }

                // True as soon as one such link exists; the number of groups involved does not
                // matter.
                if (dsList.Tables["PRINTER_GROUP"].Rows.Count == 0)
                {
                    uatDataSetGroup.Dispose();
                    uatDataSetGroup = null;
                    return false;
                }

                uatDataSetGroup.Dispose();
                uatDataSetGroup = null;
                return true;
            }
            catch
            {
                if (uatDataSetGroup != null)
                {
                    uatDataSetGroup.Dispose();
                    uatDataSetGroup = null;
                }
                throw;
            }
        }

        /// <summary>
        /// Doubles single quotes so a value can be placed inside a SQL string literal
        /// </summary>
        /// <param name="value">Value to escape</param>
        /// <returns>Escaped value</returns>
        private static string EscapeQuotes(string value)
        {
            // A null value is returned as null. String.Format renders a null argument as an empty
            // string, so a null name appears as '' in the SQL text.
            if (value == null)
            {
                return null;
            }
            // Doubling each quote keeps the value inside a single SQL literal: "it's" becomes
            // "it''s". All other characters pass through unchanged.
            return value.Replace("'", "''");
        }
        #endregion


        /// <summary>
        /// Set once by the constructor and read by every data method. It is the class's only state,
        /// so each call builds its own CUATDataSet and CUATDatabase.
        /// </summary>
        private string dbConnection;
    }
}
