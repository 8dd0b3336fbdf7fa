using System;
using System.Collections;
using System.Collections.Specialized;
using System.IO;
using System.Xml.Serialization;	// XmlSerializer
using System.Diagnostics;		// tracing
using Obrefen.UAT.BusinessObjects;
using System.Globalization;

namespace Obrefen.UAT.ServerCore	
{
	/// <summary>
	/// The Job Agent Server (JAS) provides a set of APIs to manage the usage data of the printers. 
	/// The JAS APIs are implemented as part of the ServerCore class library. 
	/// The user interface (MMC snap-in or web) consumes the APIs provided by the JAS.
	/// </summary>	
	public class CUsageDataManager : IUsageDataManager
	{	
		public const string UI_LAYOUT_FILE = "views.xml";
		/// <summary>
		/// Static, so one flag is shared by every instance and thread in the process.
		/// </summary>
		public static bool isCancelClick = false;		

		public CUsageDataManager() : base()
		{
		}


		/// <summary>
		/// This method resets the isCancelClick flag which will set during the perfoamence of any grid click.
		/// </summary>
		/// <param name="isCancelClicked">Set the flag to TRUE or FALSE</param>
		/// <returns>Returns the error code. CUsageDataManager.Success indicates successful completion.</returns>
		public int IsCancelClicked(bool isCancelClicked)
		{		
			try
			{
				isCancelClick = isCancelClicked;			
			}			
			catch (Exception)
			{			
				return (int)enPgmErrorCode.UM_UNEXPECTED_ERROR;
			}
			return (int)enPgmErrorCode.UM_SUCCESS;
		}



		/// <summary>
		/// This method starts downloading of the usage data(job accounting data) from the printer.
		/// </summary>
		/// <param name="printerMacOrGroupName">Mac Address of the printer.</param>
		/// <returns>Returns the error code. CUsageDataManager.Success indicates successful completion.</returns>		
		public int StartJobDataDownload(string printerMacOrGroupName)
		{	
			try
			{				
				CPrintersData printersData = new CPrintersData();
				CThreadManager manager = CThreadManager.GetInstance();
				// An empty name starts every downloadable printer in model groups only. Printers
				// that sit only in other groups are not started here.
				if(printerMacOrGroupName == null || printerMacOrGroupName == "")
				{
					CPrinterGroupCollection printerGroupCollection = printersData.GetPrinterGroups();
					foreach(CPrinterGroup printerGroup in printerGroupCollection)
					{
						if(printerGroup.IsModelGroup)
						{
							foreach(CPrinter p in printerGroup.printerCollection)
								if(p.CanDownload)
									manager.StartJobDataDownloadThread(p);
						}
					}					
				}
				else
				{
					// Group names are looked up before MAC addresses, so a group whose name equals
					// a MAC address wins.
					CPrinterGroup printerGroup = printersData.GetPrinterGroup(printerMacOrGroupName);
					if(printerGroup == null)
					{
						CPrinter printer = printersData.GetPrinter(printerMacOrGroupName);
						if(printer == null)
						{
							// An unknown name or MAC throws ERROR_PRINTER_NOT_FOUND. A known
							// printer with CanDownload false is skipped, and success is still
							// returned.
							Exception e = new UATException(enErrorCodes.ERROR_PRINTER_NOT_FOUND, "");
							throw e;
						}
						else if(printer.CanDownload)
							manager.StartJobDataDownloadThread(printer);
					}
					else
					{
						foreach(CPrinter p in printerGroup.printerCollection)
						{
							if(p.CanDownload)
								manager.StartJobDataDownloadThread(p);
						}
					}
				}
			}
			catch(UATException e)
			{
				throw e;
			}	
			catch (Exception e)
			{				
				throw e;
			}

			return (int)enPgmErrorCode.UM_SUCCESS;
		}


		/// <summary>
		/// This method gets the usage data(job accounting data) download status
		/// </summary>
		/// <param name="printerMacAddress">Mac Address of the printer.</param>
		/// <param name="downloadStatus">Returns the usage data download status.</param>
		/// <returns>Returns the error code. CUsageDataManager.Success indicates successful completion.</returns>		
		public int GetJobDataDownloadStatus(string printerMacAddress, out int downloadStatus)
		{
			try
			{				
				CThreadManager manager	= CThreadManager.GetInstance();
				// Unlike most methods here, errors are returned as codes rather than thrown, with
				// the status set to JobDataDownloadFailure.
				downloadStatus			= (int)manager.GetJobDataDownloadStatus(printerMacAddress);
			}
			catch (UATException e)
			{
				downloadStatus			= (int)JOB_DATA_DOWNLOAD_STATUS.JobDataDownloadFailure;
				return (int)e.ErrorCode;			
			}
			catch(Exception)
			{
				downloadStatus			= (int)JOB_DATA_DOWNLOAD_STATUS.JobDataDownloadFailure;
				return (int)enPgmErrorCode.UM_UNEXPECTED_ERROR;
			}

			return (int)enPgmErrorCode.UM_SUCCESS;
		}
		/// <summary>
		/// This method gets the usage data(job accounting data) for the specified user.
		/// </summary>
		/// <param name="userName">Name of the user.</param>
		/// <param name="usageData">Returns the usage data.</param>
		/// <param name="uiLayoutName">UI layout to be used for sorting the usage data.</param>
		/// <param name="usageSummary">Returns the usage data summary.</param>
		/// <returns>Returns the error code. CUsageDataManager.Success indicates successful completion.</returns>		
		public int GetUserUsageData    (string userName, string uiLayoutName, out string usageData, out string usageSummary)
		{
			try
			{
				CJobDatabase usageDb = new CJobDatabase();
				CUILayoutManager uiLayoutMgr = new CUILayoutManager();
				// An empty or unknown layout name gives a null layout, which is passed on to the
				// database as is.
				CUILayout uiLayout = GetLayout(uiLayoutName);
				
				CUsageRecordCollection usageRecords = usageDb.GetUserUsageRecords(userName, uiLayout);
				// usageData is serialized before GetUsageSummary receives the collection by ref.
				// Any change it makes to the records is therefore not in usageData.
				usageData    = usageRecords.Serialize("");				
				usageSummary = SerializeUsageSummary(usageDb.GetUsageSummary(ref usageRecords));								
			}			
			catch (UATException e)
			{
				throw e;
			}	
			catch (Exception e)
			{				
				throw e;
			}
			return (int)enPgmErrorCode.UM_SUCCESS;
		}


		/// <summary>
		/// This method gets the usage data(job accounting data) for the specified printer.
		/// </summary>
		/// <param name="printerMacAddress">Mac Address of the printer.</param>
		/// <param name="usageData">Returns the usage data.</param>
		/// <param name="uiLayoutName">UI layout to be used for sorting the usage data.</param>
		/// <param name="usageSummary">Returns the usage data summary.</param>
		/// <returns>Returns the error code. CUsageDataManager.Success indicates successful completion.</returns>		
		public int GetPrinterUsageData (string printerMacAddress, string uiLayoutName, out string usageData, out string usageSummary)
		{
			if(printerMacAddress == null || printerMacAddress == "")
			{
				usageData = "";
				usageSummary = "";
				return (int)enPgmErrorCode.UM_INVALID_PRINTER_MAC_ADDRESS;
			}

			try
			{
				CJobDatabase usageDb = new CJobDatabase();
				CUILayoutManager uiLayoutMgr = new CUILayoutManager();
				CUILayout uiLayout = GetLayout(uiLayoutName);
				
				CUsageRecordCollection usageRecords = usageDb.GetPrinterUsageRecords(printerMacAddress, uiLayout);
				usageData    = usageRecords.Serialize("");
				usageSummary = SerializeUsageSummary(usageDb.GetUsageSummary(ref usageRecords));								
			}			
			catch (UATException e)
			{
				throw e;
			}	
			catch (Exception e)
			{				
				throw e;
			}

			return (int)enPgmErrorCode.UM_SUCCESS;
		}

		/// <summary>
		/// This method gets the usage data(job accounting data) for the specified user group.
		/// </summary>
		/// <param name="userGroupName">Name of the user group.</param>
		/// <param name="usageData">Returns the usage data.</param>
		/// <param name="uiLayoutName">UI layout to be used for sorting the usage data.</param>
		/// <param name="bAllCustomGroups">Flag indicating what usage data to be used TRUE for custom groups and FALSE for printers</param>
		/// <param name="usageSummary">Returns the usage data summary.</param>
		/// <returns>Returns the error code. CUsageDataManager.Success indicates successful completion.</returns>				
		public int GetUserGroupUsageData(string userGroupName, string uiLayoutName, bool bAllCustomGroups, 
			                             out string usageData, out string usageSummary)
		{					
			try
			{
				CJobDatabase usageDb = new CJobDatabase();
				CUILayoutManager uiLayoutMgr = new CUILayoutManager();
				CUILayout uiLayout = GetLayout(uiLayoutName);
				
				CUsageRecordCollection usageRecords = usageDb.GetUserGroupUsageRecords(userGroupName, uiLayout, bAllCustomGroups);
				usageData = usageRecords.Serialize("");
				usageSummary = SerializeUsageSummary(usageDb.GetUsageSummary(ref usageRecords));								
			}			
			catch (UATException e)
			{
				throw e;
			}	
			catch (Exception e)
			{				
				throw e;
			}

			return (int)enPgmErrorCode.UM_SUCCESS;
		}

		/// <summary>
		/// This method gets the usage data(job accounting data) for the specified printer group.
		/// </summary>
		/// <param name="printerGroupName">Name of the printer group.</param>
		/// <param name="usageData">Returns the usage data.</param>
		/// <param name="uiLayoutName">UI layout to be used for sorting the usage data.</param>
		/// <param name="bAllCustomGroups">Flag indicating what usage data to be used TRUE for custom groups and FALSE for printers</param>
		/// <param name="usageSummary">Returns the usage data summary.</param>
		/// <returns>Returns the error code. CUsageDataManager.Success indicates successful completion.</returns>				
		public int GetPrinterGroupUsageData		   (string printerGroupName, string uiLayoutName, bool bAllCustomGroups,string typeofnode,
			out string usageData, out string usageSummary)
		{
			try
			{
				CJobDatabase usageDb = new CJobDatabase();				
				CUILayoutManager uiLayoutMgr = new CUILayoutManager();
				CUILayout uiLayout = GetLayout(uiLayoutName);
				
				CUsageRecordCollection usageRecords = usageDb.GetPrinterGroupUsageRecords(printerGroupName, uiLayout, bAllCustomGroups,typeofnode);
				usageData = usageRecords.Serialize("");
				usageSummary = SerializeUsageSummary(usageDb.GetUsageSummary(ref usageRecords));								
			}			
			catch (UATException e)
			{
				throw e;
			}	
			catch (Exception e)
			{				
				throw e;
			}

			return (int)enPgmErrorCode.UM_SUCCESS;
		}

		/// <summary>
		/// This method gets the usage data(job accounting data) for the specified printer.
		/// </summary>
		/// <param name="media">Filter Options For Media Size</param>
		/// <param name="printerType">Filter Options For Printer Type Printer/System/Both</param>
		/// <param name="protocol">Filter Options For Protocol</param>
		/// <param name="printers">Printers For Which We Want the Data</param>
		/// <param name="users">Users For Which We Want the Data</param>
		/// <param name="sortKeys">Sortorder of Report</param>
		/// <param name="startDate">Start date of Report</param>
		/// <param name="endDate">End Date of Report</param>
		/// <param name="usageData">Returns the usage data.</param>
		/// <returns>Returns the error code. CUsageDataManager.Success indicates successful completion.</returns>				
		public int GetReportUsageRecords(string[] media,byte printerType,string[] protocol,StringCollection printers,
			StringCollection users,StringCollection sortKeys, string startDate, string endDate,out CUsageRecordCollection usageRecordCollection)
		{
			try
			{
				// Dates are always parsed with en-US rules, so the text must be month-first
				// whatever the server culture. A bad string throws FormatException, which is
				// rethrown.
				CultureInfo culture = new CultureInfo("en-US",false);
				CJobDatabase usageDb = new CJobDatabase();
				usageRecordCollection = usageDb.GetReportUsageRecords(media,printerType,protocol,printers,users,sortKeys,Convert.ToDateTime(startDate,culture),Convert.ToDateTime(endDate,culture));
			}				
			catch (UATException e)
			{
				throw e;
			}	
			catch (Exception e)
			{				
				throw e;
			}

			return (int)enPgmErrorCode.UM_SUCCESS;
		}

        
		
		/// <summary>
		/// This method enables the printer for collecting the usage data.
		/// </summary>
		/// <param name="printerMacAddress">Mac Address of the printer.</param>
		/// <param name="bEnable">Whether to enable the download or not. TRUE : enable, FALSE : disable download.</param>
		/// <returns>Returns the error code. CUsageDataManager.Success indicates successful completion.</returns>				
		public int EnablePrinter(string printerMacAddress, bool bEnable)
		{
			if(printerMacAddress == null || printerMacAddress == "")
			{				
				return (int)enPgmErrorCode.UM_INVALID_PRINTER_MAC_ADDRESS;
			}

			try
			{
				CPrintersData printersData = new CPrintersData();
				printersData.EnablePrinterForDownload(printerMacAddress, bEnable);				
			}			
			catch (UATException e)
			{
				throw e;
			}	
			catch (Exception e)
			{				
				throw e;
			}

			return (int)enPgmErrorCode.UM_SUCCESS;
		}

		/// <summary>
		/// This method gets the SNMP community name. This community name is used by JAS to talk SNMP interface of the printer.
		/// </summary>
		/// <param name="communityName">Name of the SNMP community</param>
		/// <param name="CSVFilePath">Location of hte usage CSV file</param>
		/// <param name="IsCSVEnabled">Indicates whether the usage data needs to be dumped to file or not. </param>
		/// <returns>Returns the error code. CUsageDataManager.Success indicates successful completion.</returns>				
		public int GetSNMPCommunityName(out string communityName, out string CSVFilePath, out bool IsCSVEnabled)
		{
			try
			{
				CUATConfig config = new CUATConfig();
				communityName	= config.GetSNMPCommunityName();
				CSVFilePath		= config.GetCSVFilePath();
				IsCSVEnabled	= config.GetIsCSVEnabled();
			}			
			catch (UATException e)
			{
				throw e;
			}	
			catch (Exception e)
			{				
				throw e;
			}
			return (int)enPgmErrorCode.UM_SUCCESS;
		}

		/// <summary>
		/// This method sets the SNMP community name. This community name is used by the JAS to talk the SNMP interface of the printer.
		/// </summary>
		/// <param name="communityName">Name of the SNMP community</param>
		/// <param name="CSVFilePath">Location of hte usage CSV file</param>
		/// <param name="IsCSVEnabled">Indicates whether the usage data needs to be dumped to file or not. </param>
		/// <returns>Returns the error code. CUsageDataManager.Success indicates successful completion.</returns>				
		public int SetSNMPCommunityName(string communityName, string CSVFilePath, bool IsCSVEnabled)
		{			
			try
			{
				CUATConfig config = new CUATConfig();
				config.SetSNMPCommunityName(communityName);
				// An empty path leaves the stored CSV path as it was, while a null path is passed
				// on.
				if(CSVFilePath != "")
				{
					config.SetCSVFilePath(CSVFilePath);
				}
				config.SetIsCSVEnabled(IsCSVEnabled);
			}			
			catch (UATException e)
			{
				// Setter failures come back as codes, whereas GetSNMPCommunityName rethrows them.
				return (int)e.ErrorCode;
			}	
			catch (Exception)
			{				
				return (int)enPgmErrorCode.UM_UNEXPECTED_ERROR;
			}
			return (int)enPgmErrorCode.UM_SUCCESS;
		}

		/// <summary>
		/// Serializes the usage data to the XML file. This function is for internal usage of the ServerCore only.
		/// It is used by the APIs returning serialized usage data in the XML string. Like GetUserUsageData and GetPrinterUsageData etc.
		/// </summary>
		/// <param name="usageSummary">Usage data summary</param>		
		/// <returns>Returns XML formatted string containing the usage data.</returns>		
		private string SerializeUsageSummary(CUsageSummary usageSummary)
		{
			try
			{
				// Only one summary is serialized at a time on this instance. StringWriter keeps
				// its text after Close, so ToString afterwards still returns it.
				lock (this)
				{
					XmlSerializer serUsage = new XmlSerializer(typeof(CUsageSummary)); 
					StringWriter writer = new StringWriter();
		
					// Serialize the object and write it out to the string.
					serUsage.Serialize(writer, usageSummary);
					writer.Close();	
					string strUsage = writer.ToString();
					return strUsage;
				}
			}
			catch(Exception e)
			{
				// Any serialization error surfaces as ERROR_GENERAL, carrying only the original
				// message.
				Exception uatException = new UATException(enErrorCodes.ERROR_GENERAL, e.Message);
				throw uatException;
			}
		}

		/// <summary>
		/// Gets the UI layout object corresponding to the layout name.
		/// </summary>
		/// <param name="layoutName">Name of the UI layout</param>		
		/// <returns>Returns UI layout object as CUILayout.</returns>		
		private CUILayout GetLayout(string layoutName)
		{
			if(layoutName == null || layoutName == "")
				return null;

			// Reads views.xml on every call and uses the first exact name match.
			CUILayoutCollection views = CUILayoutCollection.DeSerialize(UI_LAYOUT_FILE, true);			
			if(views != null && views.Count > 0)
			{						
				foreach(CUILayout view in views)
				{
					if(view.m_viewName == layoutName)
					{
						return view;
					}
				}
			}
			return null;
		}

		/// <summary>
		/// strprinterCollection is the XML form of a CPrinterCollection, and both date strings are
		/// parsed with en-US rules. The database result is returned unchanged.
		/// </summary>
		public int DeleteUsageData(string strprinterCollection,string strstartDate,string strendDate,bool selectAllRecs)
		{
			try
			{
				CJobDatabase usageDb = new CJobDatabase();
				CPrinterCollection printer = null;
				XmlSerializer serPrinter = new XmlSerializer(typeof(CPrinterCollection));
				TextReader tr1 = new StringReader(strprinterCollection);
				printer = (CPrinterCollection)serPrinter.Deserialize(tr1);
				tr1.Close();
				CultureInfo culture   = new CultureInfo("en-US",false);
				DateTime startDate = Convert.ToDateTime(strstartDate,culture);
				DateTime endDate = Convert.ToDateTime(strendDate,culture);
				int retval = usageDb.DeleteUsageDatabetweenDates(printer,startDate,endDate,selectAllRecs);
				return retval;
			}				
			catch (Exception e)
			{
				// Every failure here, including a bad date or a database error, is reported as
				// ERROR_XML_INVALID.
				Exception uatException = new UATException(enErrorCodes.ERROR_XML_INVALID, e.Message);
				throw uatException;
			}
		}

		/// <summary>
		/// There is no try block, so configuration errors propagate to the caller.
		/// </summary>
		public int GetIsMediaCostIncluded(string printerModel,out bool IsMediaCost)
		{			
			CUATConfig config = new CUATConfig();
			IsMediaCost = config.IsIncludeMediaCost(printerModel);
			return (int)enPgmErrorCode.UM_SUCCESS;
		}

		/// <summary>
		/// Imports job records from an XML file and registers the printer if its MAC is new. Any
		/// exception ends as UM_JAR_FAILURE, including a null parse result reaching the Count
		/// check.
		/// </summary>
		public int ImportJAR(string macAddress,string printerName,string printerIPAddress,string xmlFile)
		{			
			try
			{			
				CDownloadedJobRecordCollection jobCollection = null;
				CPrinterGroupCollection prtGrpCollection = new CPrinterGroupCollection();
				Hashtable printerTable = new Hashtable();
				CUATConfigFile.AppSettings.DiscoverySettings.SupportedPrinterModel[] supportedModels = null;
				CUATConfigFile.AppSettings.DiscoverySettings.UnsupportedPrinterModel[] unsupportedModels = null;
				CSNMPSearch snmpSearch;
				CJobDataDownload dataDownload = null;
				CUATConfig config = new CUATConfig();
				CJobDatabase Database = new CJobDatabase();
								
				CPrinter prt = new CPrinter();
				CPrintersData printersData = new CPrintersData();
				prt.MacAddress = macAddress;
				prt.PrinterName = printerName;
				prt.IPAddress = printerIPAddress;

				dataDownload = new CXMLJobDataDownload();				
				// A file with no records returns UISvrErr_No_JobRecords before any printer is
				// added.
				jobCollection = dataDownload.Parse(xmlFile,'\0');				
				
				//Printer model information is mandatory for job accounting
				if(jobCollection.Count == 0)
				{											
					return (int)enPgmErrorCode.UISvrErr_No_JobRecords;
				}
				
				// The model comes from the first record with a non-empty ModelName.
				if(prt.PrinterModel == "")
				{					
					foreach(CDownloadedJobRecord jobs in jobCollection)
					{
						prt.PrinterModel = jobs.ModelName;												
						if(prt.PrinterModel != "")
							break;
					}		
				}

				string modelToBeUsed = null;
				supportedModels = config.GetSupportedPrinterModels();
				foreach(CUATConfigFile.AppSettings.DiscoverySettings.SupportedPrinterModel model in supportedModels)
				{
					// The model name must match a supported entry exactly. Otherwise
					// ERROR_UNSUPPORTED_PRINTER is returned and nothing is stored.
					if(prt.PrinterModel == model.modelName)
					{
						modelToBeUsed = model.modelName;
						break;
					}						
				}
							
				if(modelToBeUsed != null && modelToBeUsed != "")
				{
					//This printer and this model will be put into corresponding printer group.
					if(prt.PrinterName == "")
						prt.PrinterName = modelToBeUsed;

					// An empty printer name has already fallen back to the model name before the
					// group is built.
					snmpSearch = new CSNMPSearch();
					snmpSearch.AddPrinterInformationToCollection(prt, modelToBeUsed, ref prtGrpCollection);
				}
				else
				{
					return (int)enPgmErrorCode.ERROR_UNSUPPORTED_PRINTER;
				}
				
				if(prtGrpCollection != null && prtGrpCollection.Count != 0)
				{
					supportedModels = config.GetSupportedPrinterModels();
					unsupportedModels = config.GetUnsupportedPrinterModels();

					// Unsupported models are keyed by sysObjectID and supported ones by modelName,
					// in the same Hashtable. Hashtable.Add throws on a repeated key, which ends
					// the import as UM_JAR_FAILURE.
					foreach(CUATConfigFile.AppSettings.DiscoverySettings.UnsupportedPrinterModel model in unsupportedModels)
					{							
						CPrinterModel prtModel;
						prtModel.modelName			= model.modelName;
						prtModel.sysObjectID		= model.sysObjectID;
						prtModel.supportedModel		= false;												
						prtModel.canDiscover		= false;
						printerTable.Add(model.sysObjectID, prtModel);
					}						

					foreach(CUATConfigFile.AppSettings.DiscoverySettings.SupportedPrinterModel model in supportedModels)
					{						
						CPrinterModel prtModel;
						prtModel.modelName			= model.modelName;
						prtModel.sysObjectID		= model.sysObjectID;
						prtModel.supportedModel		= true;												
						prtModel.canDiscover		= model.canDiscover;
						printerTable.Add(prtModel.modelName, prtModel);
					}															

					foreach(CPrinterGroup prtGroup in prtGrpCollection)
					{						
						// Groups match only when their name equals a key. A group with no match,
						// an unsupported model or canDiscover false adds no printer, but the
						// records are still imported below.
						if(printerTable.ContainsKey(prtGroup.GroupName))
						{
							CPrinterModel model = (CPrinterModel)printerTable[prtGroup.GroupName];
							
							if(model.supportedModel)
							{
								if(model.canDiscover)
								{
									bool canManage = true;

									if(!printersData.PrinterMacAddressExist(prt.MacAddress))
									{
										printersData.AddPrinters(prtGroup, canManage);
									}
									else
									{
										// A known MAC stops the import before any records are
										// stored.
										return (int)enPgmErrorCode.ERROR_PRINTER_ALREADY_EXIST;
									}
								}
							}
						}						
					}
				}

				if(jobCollection != null)
				{					
					bool bWarnings = false;
					if(jobCollection.Count != 0)
					{
						// customData runs before AddJobRecords, in the same order as in the
						// download thread.
						Database.customData(prt,jobCollection);
						Database.AddJobRecords(prt,jobCollection,ref bWarnings);
					}
					else
					{
						return (int)enPgmErrorCode.UISvrErr_No_JobRecords;
					}
					
					return (int)enPgmErrorCode.UM_SUCCESS;
				}
				else
				{
					return (int)enPgmErrorCode.UM_JAR_FAILURE;
				}
			}
			catch(Exception)
			{
				return (int)enPgmErrorCode.UM_JAR_FAILURE;
			}
		}	
	}
}
