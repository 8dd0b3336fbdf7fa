/*
 * Downloads per-job accounting data from a printer over SNMP and turns each job into a
 * CDownloadedJobRecord. DownloadJobRecords looks up the OID list for the requested MIB name in the
 * job accounting configuration, then either reads a record count and fetches jobs 1 to that count
 * (gpid) or walks job numbers upward from 1 until the printer returns an empty row (the pwg
 * names). Each row goes through FillJobRecord, which matches returned OIDs to configured ones and
 * hands them to SetOIDValueToProperty to set properties by reflection, translating paper codes
 * through the two tables built in the constructor.
 */
using System;
using System.Text;
using Obrefen.UAT.BusinessObjects;
using System.Collections;
using System.Reflection;
using System.Diagnostics;
using Obrefen.UAT.UATDataManager;


namespace Obrefen.UAT.ServerCore
{
    class CSNMPJobDataDownload
    {
        /// <summary>
        /// Integer paper type codes mapped to display text; a reported code missing here yields a
        /// null PaperType.
        /// </summary>
        Hashtable paperTypeMap;
        Hashtable paperSizeMap;
        /// <summary>
        /// MIB names compared against the mib argument and the configured entries; gpid selects the
        /// counted download, the four pwg names the open-ended walk.
        /// </summary>
        public const string gpidMIB = "gpid";
        public const string pwgMIB = "pwg";
        public const string pwgMIBLaser = "pwgLaser";
		public const string pwgMIBLaserMonochrome = "pwgMonochrome";
        public const string pwgM3_6 = "pwg_Mercury_3.6";

        /// <summary>
        /// Hashtable.Add throws on a duplicate key, so each code may appear only once per table.
        /// </summary>
        public CSNMPJobDataDownload()
        {
            paperTypeMap = new Hashtable();
            paperSizeMap = new Hashtable();
            paperTypeMap.Add(3, "Paper");
            paperTypeMap.Add(5, "Transparency");
            paperTypeMap.Add(6, "Coated Paper");
            paperTypeMap.Add(7, "Card or Envelope");
            paperTypeMap.Add(8, "Label");
            paperTypeMap.Add(9, "Fabric Transfer");
            paperTypeMap.Add(10, "Paper 2nd Side");
            paperTypeMap.Add(11, "Envelope");
            paperTypeMap.Add(101, "Clear Film");
            paperTypeMap.Add(102, "White Film");
            paperTypeMap.Add(103, "Transfer Film");
            paperTypeMap.Add(104, "Film");
			paperTypeMap.Add(-20, "Mixed Media");
			paperTypeMap.Add(2, "Unknown");

            paperSizeMap.Add(3, "Letter");
            paperSizeMap.Add(4, "Legal");
            paperSizeMap.Add(5, "C6 Envelope");
            paperSizeMap.Add(6, "DL Envelope");
            paperSizeMap.Add(7, "#6 3/4 Envelope");
            paperSizeMap.Add(8, "#10 Envelope");
            paperSizeMap.Add(9, "Executive");
            paperSizeMap.Add(15, "Tabloid");
            paperSizeMap.Add(23, "A0");
            paperSizeMap.Add(24, "A1");
            paperSizeMap.Add(25, "A2");
            paperSizeMap.Add(26, "A3");
            paperSizeMap.Add(27, "A4");
            paperSizeMap.Add(28, "A5");
            paperSizeMap.Add(29, "A6");
            paperSizeMap.Add(34, "B4");
            paperSizeMap.Add(35, "B5");            
            paperSizeMap.Add(36, "B6");
            paperSizeMap.Add(37, "C5");
            paperSizeMap.Add(38, "SRA3");
            paperSizeMap.Add(101, "Tabloid Extra");
            paperSizeMap.Add(102, "Letter Extra");
            paperSizeMap.Add(103, "Tabloid Maximum");
            paperSizeMap.Add(104, "Tabloid Plus");
            paperSizeMap.Add(124, "JIS B1");
            paperSizeMap.Add(125, "JIS B2");
            paperSizeMap.Add(126, "JIS B3");
            paperSizeMap.Add(127, "JIS B4");
            paperSizeMap.Add(134, "ANSI C");
            paperSizeMap.Add(135, "ANSI D");
            paperSizeMap.Add(136, "ANSI E");
            paperSizeMap.Add(143, "Architeture B");
            paperSizeMap.Add(144, "Architeture C");
            paperSizeMap.Add(145, "Architeture D");
            paperSizeMap.Add(146, "Architeture E");
            paperSizeMap.Add(147, "Film 8x10 inches");
            paperSizeMap.Add(148, "Film 10x12 inches");
            paperSizeMap.Add(149, "Film 11x14 inches");
            paperSizeMap.Add(150, "Film 14x17 inches");
            paperSizeMap.Add(157, "30x42 inches");
            paperSizeMap.Add(160, "Monarch Envelope");
            paperSizeMap.Add(161, "Postcard");
            paperSizeMap.Add(162, "COM-10 Envelope");
            paperSizeMap.Add(163, "Statement");
            paperSizeMap.Add(164, "8x10 inches");
            paperSizeMap.Add(165, "Letter Tabs");
            paperSizeMap.Add(166, "A4 Tabs");
            paperSizeMap.Add(167, "Folio");
            paperSizeMap.Add(168, "Special Folio");
            paperSizeMap.Add(169, "312.5x440 mm");
            paperSizeMap.Add(170, "12 x 18 inches");
            paperSizeMap.Add(171, "12.5 x 18 inches");
            paperSizeMap.Add(172, "13 x 8 inches");
            paperSizeMap.Add(173, "C4 Envelope");
            paperSizeMap.Add(174, "C5 Envelope");
            paperSizeMap.Add(175, "Choukei 3 Envelope");
            paperSizeMap.Add(176, "Kakugata 2 Envelope");
            paperSizeMap.Add(177, "Choukei 4 Envelope"); 
            paperSizeMap.Add(999, "Custom");
            paperSizeMap.Add(-20, "Mixed Media");
            paperSizeMap.Add(2, "Unknown");
            
                }

        /// <summary>
        /// Returns an empty collection, not null, when no jobs are read or when the MIB name is
        /// configured but is neither gpid nor a pwg name. Throws UATException with
        /// UAT_PRINTER_MIB_NOT_FOUND when no configuration entry has this MIB name.
        /// </summary>
        public CDownloadedJobRecordCollection DownloadJobRecords(CPrinter printer, string mib)
        {
			try
			{
				CDownloadedJobRecordCollection downloadedJobRecords = new CDownloadedJobRecordCollection();

				// The same community name is passed for both community arguments of every SNMP
				// call below.
				CUATConfig configFile = new CUATConfig();
				CUATConfigFile.AppSettings.CJobAccountingSettings.CSNMPOID[] OIDs = null;
				string communityName = configFile.GetSNMPCommunityName();
				string recordCountOID = null;
				int recordCount = 0;

				CUATConfigFile.AppSettings.CJobAccountingSettings snmpSetting = configFile.GetJobAccountingSettings();

				// Public instance properties of the record type, read once and reused for every
				// job so configured property names can be matched.
				Type t = typeof(CDownloadedJobRecord);
				PropertyInfo[] pi = t.GetProperties(BindingFlags.Public | BindingFlags.Instance);

				bool bMIBFound = false;
				// The first configuration entry with a matching MIB name wins; later ones are
				// ignored.
				foreach (CUATConfigFile.AppSettings.CJobAccountingSettings.CSNMPJobAccounting snmpJASetting in snmpSetting.snmpJASettings)
				{
					if (snmpJASetting.mib == mib)
					{
						bMIBFound = true;
						OIDs = snmpJASetting.snmpOIDs;
						recordCountOID = snmpJASetting.recordCountOID;
						break;
					}
				}
				if (bMIBFound == false)
				{
					//Printer is not supported for job data download
					UATException ex = new UATException(enErrorCodes.UAT_PRINTER_MIB_NOT_FOUND, "");
					throw ex;
				}

				if (mib == gpidMIB)
				{
					string ipAddrToUse = "";
					if (recordCountOID != null && recordCountOID != "")
					{
						StringBuilder recordCountObj = new StringBuilder(recordCountOID, DiscoveryHelper.OID_MAX);
						DiscoveryHelper.SNMPDataType recordCountDataType = new DiscoveryHelper.SNMPDataType();
						// The address chosen here, including any zone ID appended by the retry, is
						// reused for every record fetch in this branch.
						ipAddrToUse = CJobDataDownloadThread.GetIPAddressToUse(printer.IPAddress);
						bool snmpResult = DiscoveryHelper.InteropDoGetOneOID(communityName, communityName, ipAddrToUse, ref recordCountObj, out recordCountDataType);
						// An address containing ':' but no '%' is treated as IPv6 without a zone
						// ID; the zone ID is appended when one is available and the query is tried
						// once more.
						if (snmpResult == false && ipAddrToUse.IndexOf(':') != -1 && ipAddrToUse.LastIndexOf('%') == -1)
						{
							string zoneID="";
							if(DiscoveryHelper.GetIPv6ZoneID(out zoneID))
							{
								ipAddrToUse = ipAddrToUse + zoneID; 										
							}
							snmpResult = DiscoveryHelper.InteropDoGetOneOID(communityName, communityName, ipAddrToUse, ref recordCountObj, out recordCountDataType);
						}
						if (snmpResult == true)
						{
							// A count not reported as an SNMP integer leaves recordCount at 0.
							if (recordCountDataType.m_type == DiscoveryHelper.SNMPDATATYPE_INTEGER)
							{
								recordCount = (int)recordCountDataType.m_lData;
							}
						}
					}
					// recordCount stays 0 when no count OID is configured or the query fails, so
					// no jobs are fetched.
					if (recordCount != 0)
					{
						try
						{
							// Job numbers are 1-based; each configured OID template is formatted
							// with the job number, so a template ending in '.{0}' asks for '.3' on
							// job 3.
							for (int i = 1; i <= recordCount; i++)
							{
								DiscoveryHelper.SimpleObject[] simpleObjects = new DiscoveryHelper.SimpleObject[OIDs.Length];
								for (int j = 0; j < OIDs.Length; j++)
								{
									simpleObjects[j].m_oid = String.Format(OIDs[j].oid, i);
								}
								CDownloadedJobRecord jobRecord = new CDownloadedJobRecord();
								// A failed fetch skips that job and moves on to the next number
								// instead of ending the loop.
								if (DiscoveryHelper.InteropDoExecuteMultOID(communityName, communityName, ipAddrToUse, ref simpleObjects) == true)
								{
									FillJobRecord(simpleObjects, OIDs, i, pi, ref jobRecord);
									// FillJobRecord sets jobRecord to null when a value is
									// rejected, so only accepted records are added.
									if (jobRecord != null)
									{
										downloadedJobRecords.Add(jobRecord);
									}
								}
							}
						}
						catch
						{
							// Any exception in the fetch loop returns the records gathered so far
							// instead of propagating.
							return downloadedJobRecords;
						}
					}
				}
				// The pwg names share one walk that has no record count and stops at the first
				// empty response.
				if (mib == pwgMIB || mib == pwgMIBLaser || mib == pwgMIBLaserMonochrome || mib == pwgM3_6)
				{
					string ipAddrToUse = "";
					bool doneGetData = false;
					int jobNumber = 1;
					while (doneGetData == false)
					{
						DiscoveryHelper.SimpleObject[] simpleObjects = new DiscoveryHelper.SimpleObject[OIDs.Length];
						for (int j = 0; j < OIDs.Length; j++)
						{
							simpleObjects[j].m_oid = String.Format(OIDs[j].oid, jobNumber);
						}
						CDownloadedJobRecord jobRecord = null;
						try
						{
							jobRecord = new CDownloadedJobRecord();
							// The address is resolved on the first pass only and kept, with any
							// appended zone ID, for later job numbers.
							if (ipAddrToUse == "")
							{
								ipAddrToUse = CJobDataDownloadThread.GetIPAddressToUse(printer.IPAddress);
							}
							bool snmpResult = DiscoveryHelper.InteropDoExecuteMultOID(communityName, communityName, ipAddrToUse, ref simpleObjects);
							// Same single IPv6 zone-ID retry as in the gpid branch; end of data is
							// judged from the returned values below rather than from snmpResult.
							if (snmpResult == false && ipAddrToUse.IndexOf(':') != -1 && ipAddrToUse.LastIndexOf('%') == -1)
							{
								string zoneID="";
								if(DiscoveryHelper.GetIPv6ZoneID(out zoneID))
								{
									ipAddrToUse = ipAddrToUse + zoneID;
								}																
								snmpResult = DiscoveryHelper.InteropDoExecuteMultOID(communityName, communityName, ipAddrToUse, ref simpleObjects);
							}
							// A null value in the first returned object ends the walk, and nothing
							// is added for this job number.
							if (simpleObjects[0].m_DataType.m_Data == null)
							{
								//This happen at the end of all job data records
								doneGetData = true;
								continue;
							}

							// The walk also ends when every returned object has zero length.
							int totalNonNullValues = simpleObjects.Length;
							bool allValuesEmpty = true;
							for (uint k = 0; k < totalNonNullValues; k++)
							{
								if (simpleObjects[k].m_DataType.m_length != 0)
								{
									allValuesEmpty = false;
									break;
								}
							}
							if (allValuesEmpty)
							{
								doneGetData = true;
								continue;
							}
						}
						catch (Exception ex)
						{
							// Any failure while querying is written to the Windows event log under
							// the source UAT and ends the walk, keeping the records already
							// collected.
							EventLog.WriteEntry("UAT", ex.Message);
							doneGetData = true;
							continue;
						}
						// The static cancel flag is checked once per job; when set, the gathered
						// records are discarded and an empty collection is returned.
						if(CUsageDataManager.isCancelClick == true)
						{
							downloadedJobRecords.Clear();
							return downloadedJobRecords;
						}
						FillJobRecord(simpleObjects, OIDs, jobNumber, pi, ref jobRecord);
						if (jobRecord != null)
						{
							downloadedJobRecords.Add(jobRecord);
						}
						// jobNumber advances only after a row was read, whether or not
						// FillJobRecord kept the record.
						jobNumber = jobNumber + 1;
					}
				}
				return downloadedJobRecords;
			}
			catch(UATException ex)
			{
				// Both handlers rethrow, so anything not handled inside the branches reaches the
				// caller.
				throw ex;
			}
			catch(Exception ex)
			{
				throw ex;
			}
        }

        /// <summary>
        /// Matches each returned object to its configured OID by comparing m_oid with every
        /// template formatted for jobIndex, and passes matched values whose propertyName is
        /// non-empty to SetOIDValueToProperty. The work grows as returned objects times configured
        /// OIDs. On the first rejected value, or on any exception, jobRecord is set to null so the
        /// caller drops the record.
        /// </summary>
        void FillJobRecord(DiscoveryHelper.SimpleObject[] simpleObjects, CUATConfigFile.AppSettings.CJobAccountingSettings.CSNMPOID[] snmpOIDs, int jobIndex, PropertyInfo[] jobRecordPropertyInfo, ref CDownloadedJobRecord jobRecord)
        {
            try
            {
                uint total = (uint)simpleObjects.Length;
                string ExpectedOID;
                for (uint j = 0; j < total; j++)
                {
                    for (int i = 0; i < snmpOIDs.Length; i++)
                    {
                        ExpectedOID = String.Format(snmpOIDs[i].oid, jobIndex);
                        if (simpleObjects[j].m_oid == ExpectedOID)
                        {
                            // OIDs with no property name are fetched but not stored.
                            if (snmpOIDs[i].propertyName != null && snmpOIDs[i].propertyName != "")
                            {
                                if (SetOIDValueToProperty(simpleObjects[j], snmpOIDs[i].propertyName, jobRecordPropertyInfo, ref jobRecord) == false)
                                {
                                    jobRecord = null;
                                    return;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
                jobRecord = null;
            }
        }

        /// <summary>
        /// Finds the record property whose name equals propertyName and converts the SNMP value by
        /// a switch on that name. Returns false, which makes the caller discard the whole record,
        /// for a negative count, time or standard/high-capacity usage value and on any exception. A
        /// value of another SNMP type leaves the property at its default and still returns true, as
        /// does a name no case handles.
        /// </summary>
        bool SetOIDValueToProperty(DiscoveryHelper.SimpleObject simpleObject, string propertyName, PropertyInfo[] jobRecordPropertyInfo, ref CDownloadedJobRecord jobRecord)
        {
            try
            {
                string paperTypeData = null;
                string paperSizeData = null;
                for (int i = 0; i < jobRecordPropertyInfo.Length; i++)
                {
                    if (jobRecordPropertyInfo[i].Name == propertyName)
                    {
                        switch (jobRecordPropertyInfo[i].Name)
                        {
                            case "JobIndex":
                            case "SheetsPrinted":
                            case "SidesPrinted":
                                // Counts are accepted only as non-negative integers and stored as
                                // long.
                                if (simpleObject.m_DataType.m_type == DiscoveryHelper.SNMPDATATYPE_INTEGER)
                                {
                                    int value = (int)simpleObject.m_DataType.m_lData;
                                    if (value < 0) { return false; }
                                    jobRecordPropertyInfo[i].SetValue(jobRecord, Convert.ToInt64(value), null);
                                }
                                break;
                            case "UserName":
                            case "Protocol":
                            case "FileName":
                            case "JobName":
                            case "HostName":
                            case "CyanSize":
                            case "MagentaSize":
                            case "YellowSize":
                            case "BlackSize":
                            case "MaintenanceKitSize":
                                // Strings are stored only when the SNMP type is string; other
                                // types leave the property unchanged.
                                if (simpleObject.m_DataType.m_type == DiscoveryHelper.SNMPDATATYPE_STRING)
                                {
                                    jobRecordPropertyInfo[i].SetValue(jobRecord, simpleObject.m_DataType.m_Data, null);
                                }
                                break;
                            case "StartTime":
                            case "EndTime":
                            case "Duration":
                                if (simpleObject.m_DataType.m_type == DiscoveryHelper.SNMPDATATYPE_INTEGER)
                                {
                                    int value = (int)simpleObject.m_DataType.m_lData;
                                    if (value < 0) { return false; }
                                    DateTime data;                                    
                                    // 86400 is the number of seconds in a day: a smaller value is
                                    // treated as elapsed time from 0001-01-01, so 3600 gives
                                    // 01:00:00 on that date, and a larger one as seconds since
                                    // 1970-01-01, so 86400 gives 1970-01-02 00:00:00.
                                    if (value < 86400)
                                     {
                                        data = new DateTime(0).AddSeconds(value);
                                    }
                                    else
                                    {
                                        data = new DateTime(1970, 1, 1, 0, 0, 0).AddSeconds(value);
                                    }
                                    jobRecordPropertyInfo[i].SetValue(jobRecord, data, null);
                                }
                                break;
                            case "PaperType":
                                if (simpleObject.m_DataType.m_type == DiscoveryHelper.SNMPDATATYPE_INTEGER)
                                {
                                    int value = (int)simpleObject.m_DataType.m_lData;
                                    // The Hashtable indexer returns null for a missing key, so an
                                    // unlisted code sets PaperType to null; non-integer data is
                                    // stored as received.
                                    paperTypeData = (string)paperTypeMap[value];
                                }
                                else
                                {
                                    paperTypeData = simpleObject.m_DataType.m_Data;
                                }
                                jobRecordPropertyInfo[i].SetValue(jobRecord, paperTypeData, null);
                                break;
                            case "CustomMediaType":
                                if (simpleObject.m_DataType.m_type == DiscoveryHelper.SNMPDATATYPE_STRING)
                                {
                                    jobRecordPropertyInfo[i].SetValue(jobRecord, simpleObject.m_DataType.m_Data, null);
                                }
                                break;
                            case "PaperSize":
                                if (simpleObject.m_DataType.m_type == DiscoveryHelper.SNMPDATATYPE_INTEGER)
                                {
                                    int value = (int)simpleObject.m_DataType.m_lData;                                    
                                    paperSizeData = (string)paperSizeMap[value];
                                }
                                else
                                {
                                    // Only the text after the first '-' is kept, so 'abc-def'
                                    // becomes 'def'; a string without '-' is kept whole. A null
                                    // string here throws, and the catch below returns false.
                                    paperSizeData = simpleObject.m_DataType.m_Data;
                                    int enumNameStart = paperSizeData.IndexOf('-');                                    
                                    if (enumNameStart >= 0)
                                    {
                                        paperSizeData = paperSizeData.Substring(enumNameStart + 1);
                                    }
                                }
                                jobRecordPropertyInfo[i].SetValue(jobRecord, paperSizeData, null);
                                break;
                            case "HiCapCyanUsed":
                            case "HiCapMagentaUsed":
                            case "HiCapYellowUsed":
                            case "HiCapBlackUsed":
                            case "StdCyanUsed":
                            case "StdMagentaUsed":
                            case "StdYellowUsed":
                            case "StdBlackUsed":
                                if (simpleObject.m_DataType.m_type == DiscoveryHelper.SNMPDATATYPE_INTEGER)
                                {
                                    int value = (int)simpleObject.m_DataType.m_lData;
                                    if (value < 0)
                                    {
                                        return false;
                                    }
                                    else
                                    {
                                        // Scaled by 10,000,000, so 25,000,000 is stored as 2.5; a
                                        // negative value instead rejects the record.
                                        jobRecordPropertyInfo[i].SetValue(jobRecord, (double)value / 10000000, null);
                                    }
                                }
                                break;
                            case "StdMaintenanceKitUsed":
                            case "ExtMaintenanceKitUsed":
                                if (simpleObject.m_DataType.m_type == DiscoveryHelper.SNMPDATATYPE_INTEGER)
                                {
                                    int value = (int)simpleObject.m_DataType.m_lData;
                                    if (value < 0)
                                    {
                                        // For maintenance kits a negative value is stored as 0 and
                                        // the record is kept.
                                        jobRecordPropertyInfo[i].SetValue(jobRecord, (double)0, null);
                                    }
                                    else
                                    {
                                        jobRecordPropertyInfo[i].SetValue(jobRecord, (double)value / 10000000, null);
                                    }
                                }
                                break;

                        }
                    }
                }
                // Also reached when no property has the given name, in which case nothing is set.
                return true;
            }
            catch
            {
                // A failed conversion or reflection call rejects the record through FillJobRecord.
                return false;
            }
        }
    }
}
