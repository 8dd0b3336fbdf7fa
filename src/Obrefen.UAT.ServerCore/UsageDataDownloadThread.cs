/*
 * Runs one printer's job accounting download and records the outcome in downloadStatus, which
 * DownloadStatus exposes once JobDataDownloadThreadProc has returned. The proc first takes a named
 * system mutex, so downloads from every instance, and from any process on the machine using that
 * name, run one at a time. It asks the printer over SNMP whether download is enabled, looks up the
 * printer's model to get its field separator and MIB, then tries an XML download, an HTTP download
 * and finally SNMP. Records that arrive are written to the job database, and GetPrinterDate
 * decides between a date-mismatch and a completed status.
 */
using System;
using System.IO;
using System.Threading;
using Obrefen.UAT.BusinessObjects;


namespace Obrefen.UAT.ServerCore	
{
	/// <summary>
	/// A JobDataDownloadThread object manages a single printer download.
	/// </summary>
	internal class CJobDataDownloadThread
	{
		/// <summary>
		/// Creates a JobDataDownloadThread Instance
		/// </summary>
		/// <param name="printer">Printer information</param>
		public CJobDataDownloadThread(CPrinter printer)
		{												
			// Kept for the proc, which reads its IP address and model and passes it to each
			// downloader and the database.
			this.printer = printer;
		}        

		/// <summary>
		/// Method providing the download thread
		/// </summary>
		public void JobDataDownloadThreadProc()
		{			
			CJobDataDownload            jobDataDownload = null;
			CUATConfigFile.AppSettings.DiscoverySettings.SupportedPrinterModel[] supportedModels = null;			
			CDownloadedJobRecordCollection jobs = null;			
			string strMib = null;
			// Stays a tab unless a matching supported model supplies its own separator for the
			// HTTP parse.
			char separator = '\t';

			// Wait for mutex
			try
			{		
				// Retries the 500 ms wait until the mutex is acquired, so the proc blocks for as
				// long as another download holds it.
				do
				{
				} 
				while(!mutexJobDataDownload.WaitOne(cMutexTimeOut,false));

				// The enabled check is best effort: any exception here is swallowed and the
				// download goes ahead.
				try
				{
					CUATConfig config = new CUATConfig();
					string communityString = config.GetSNMPCommunityName();

					// Query whether printer has download enabled
					System.Text.StringBuilder vout = new System.Text.StringBuilder(cOIDHrDownloadEnabled, DiscoveryHelper.OID_MAX);
					DiscoveryHelper.SNMPDataType result = new DiscoveryHelper.SNMPDataType();
					string strIPAddress = GetIPAddressToUse(printer.IPAddress);
					bool retval = DiscoveryHelper.InteropDoGetOneOID(communityString, communityString, strIPAddress, ref vout, out result);
					// An address with ':' but no '%' zone suffix is treated as IPv6; the zone ID
					// is appended and the query is retried once.
					if(!retval && (strIPAddress.IndexOf(':') != -1) && (strIPAddress.LastIndexOf('%') == -1))
					{
						string strZoneID = "";
						if(DiscoveryHelper.GetIPv6ZoneID(out strZoneID))
							strIPAddress = strIPAddress + strZoneID;
						retval = DiscoveryHelper.InteropDoGetOneOID(communityString, communityString, strIPAddress, ref vout, out result);
					}
					if(retval)
					{
						if(result.m_type == DiscoveryHelper.SNMPDATATYPE_INTEGER)
						{						
							// Only an integer reply other than 3 stops the download; a failed
							// query or a non-integer reply lets it continue.
							if(result.m_lData != 3)
							{
								downloadStatus = JOB_DATA_DOWNLOAD_STATUS.JobDataDownloadDisabled;
								mutexJobDataDownload.ReleaseMutex();
								return;
							}
						}
					}
				}
				catch
				{
				}

				CJobDatabase   jobDB = new CJobDatabase();
				CUATConfig uatConfig = new CUATConfig();
				
				downloadStatus = JOB_DATA_DOWNLOAD_STATUS.JobDataDownloadProgress;
				supportedModels = uatConfig.GetSupportedPrinterModels();	
				bool isXMLData = false;
				// Matching does not stop until a model with xmlData is found, so a later entry
				// with the same name overrides separator and MIB.
				foreach(CUATConfigFile.AppSettings.DiscoverySettings.SupportedPrinterModel model in supportedModels)
				{
					if(model.modelName == printer.PrinterModel)
					{
						separator = Convert.ToChar(model.separator);
						strMib = model.mib;
						if(model.xmlData)
						{
							isXMLData = true;
							break;
						}	
					}
				}

				bool failed = false;
				bool SNMP = false;

				// Falls back from XML to HTTP when the model isn't XML, the XML download returns
				// null or its parse returns null.
				if(isXMLData)
				{
					jobDataDownload = new CXMLJobDataDownload();
					string xmlFile = jobDataDownload.DownloadJobRecords(printer);
					if(xmlFile == null)
						failed = true;
					else
					{
						jobs = jobDataDownload.Parse(xmlFile,'\0'); //this function reads name value pair from the xml file
						if(jobs==null)
							failed = true;
						File.Delete(xmlFile);
					}
				}				
				else
					failed = true;
	
				if(failed)
				{
					jobDataDownload = new CHttpJobDataDownload();
					string dataFile = jobDataDownload.DownloadJobRecords(printer);
					// SNMP is tried only when the HTTP download returns no file; a null HTTP parse
					// leaves jobs null and ends as a failure.
					if(dataFile == null)
						SNMP = true;
					else
					{
						jobs = jobDataDownload.Parse(dataFile, separator);
						File.Delete(dataFile);
					}
				}
				
				if(SNMP)
					{
						CSNMPJobDataDownload snmpDownload = new CSNMPJobDataDownload();
                        // strMib is still null here when no supported model matched the printer.
                        jobs = snmpDownload.DownloadJobRecords(printer, strMib);
					}
					
				// A date mismatch outranks both complete and no-records, even after records were
				// stored.
				if(jobs!=null)
				{					
					bool warnings = false;
					if(jobs.Count!=0)
					{
						jobDB.customData(printer,jobs);
						jobDB.AddJobRecords(printer,jobs,ref warnings);
					}
					else
						downloadStatus = JOB_DATA_DOWNLOAD_STATUS.JobDataDownloadNoRecordsToUpdate;

					//Check if printer date is today
					if(GetPrinterDate(printer.IPAddress) != DateTime.Today)
						downloadStatus = JOB_DATA_DOWNLOAD_STATUS.JobDataDownloadDateMismatch;
                    else if(jobs.Count != 0)
						downloadStatus = JOB_DATA_DOWNLOAD_STATUS.JobDataDownloadComplete;
                    else
                        downloadStatus = JOB_DATA_DOWNLOAD_STATUS.JobDataDownloadNoRecordsToUpdate;
				}
				else
					downloadStatus = JOB_DATA_DOWNLOAD_STATUS.JobDataDownloadFailure;
                
				mutexJobDataDownload.ReleaseMutex();
		}
				catch(Exception)
				{
					// Any exception after the mutex was taken ends as a failure, and the mutex is
					// released.
					downloadStatus = JOB_DATA_DOWNLOAD_STATUS.JobDataDownloadFailure;
					mutexJobDataDownload.ReleaseMutex();
				}
		}

		/// <summary>
		/// Returns printer date
		/// </summary>
		/// <param name="printerIP">IP address of printer</param>
		/// <returns></returns>
		public DateTime GetPrinterDate(string printerIP)
		{
			// Returned unchanged if the SNMP read fails or throws, so an unreadable date counts as
			// today in the caller's check.
			DateTime dt = DateTime.Today;
			CUATConfig config = new CUATConfig();
			string communityString = config.GetSNMPCommunityName();
			char [] Data = null;

			int day = 0, month =0; UInt32 year = 0;
			try
			{
				System.Text.StringBuilder vout = new System.Text.StringBuilder(cOIDHrSystemDate, DiscoveryHelper.OID_MAX);
				DiscoveryHelper.SNMPDataType result = new DiscoveryHelper.SNMPDataType();
					
                string strIPAddress = GetIPAddressToUse(printerIP);
				bool retval = DiscoveryHelper.InteropDoGetOneOID(communityString, communityString, strIPAddress, ref vout, out result);
				if(!retval && (strIPAddress.IndexOf(':') != -1) && (strIPAddress.LastIndexOf('%') == -1))
				{
					string strZoneID = "";
					if(DiscoveryHelper.GetIPv6ZoneID(out strZoneID))
						strIPAddress = strIPAddress + strZoneID;
					retval = DiscoveryHelper.InteropDoGetOneOID(communityString, communityString, strIPAddress, ref vout, out result);
				}
				if(retval)
				{
					if(result.m_type == DiscoveryHelper.SNMPDATATYPE_STRING)
					{
						if(result.m_Data != null)
						{
							Data = result.m_Data.ToCharArray();						
						
							// The year is the first two characters read as high and low byte, for
							// example 1 and 2 give 258; the third character is the month and the
							// fourth the day.
							year = Data[0];
							year = year << 8;
							year += Data[1];
							month = Data[2];
							day = Data[3];						
							// An out-of-range month or day throws into the empty catch, which
							// leaves the result as today.
							dt = new DateTime((int)year,month,day);
						}
					}
				}									
			}
			catch
			{}		
			return(dt);
		}

		/// <summary>
		/// Prefers the IPv4 address, then IPv6, and returns an empty string when GetIPAddresses
		/// yields neither.
		/// </summary>
		public static string GetIPAddressToUse(string ip)
        {
            string strIPv4 = null;
            string strIPv6 = null;
            DiscoveryHelper.GetIPAddresses(ip, out strIPv4, out strIPv6);
            if(strIPv4 != "")
                return strIPv4;
            else if(strIPv6 != "")
                return strIPv6;
            return "";
        }

		public JOB_DATA_DOWNLOAD_STATUS DownloadStatus
		{
			get
			{
				return downloadStatus;
			}
		}

		private const int cMutexTimeOut = 500;
		private const string cOIDHrSystemDate = "1.3.6.1.2.1.25.1.2.0";
		private const string cOIDHrDownloadEnabled = "1.3.6.1.4.1.253.8.83.1.1.2.1.7.1";
		private CPrinter printer;
		private JOB_DATA_DOWNLOAD_STATUS downloadStatus;
		/// <summary>
		/// Each instance opens its own unowned handle, but the shared name makes all of them one
		/// mutex.
		/// </summary>
		private Mutex mutexJobDataDownload = new Mutex(false, "Obrefen.UAT.JobDataDownload");
	}
}
