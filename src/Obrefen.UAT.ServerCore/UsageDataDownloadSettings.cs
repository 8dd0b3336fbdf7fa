using System;
using System.Xml.Serialization;	// XmlSerializer
using System.Diagnostics;		// tracing
using Obrefen.UAT.BusinessObjects;


namespace Obrefen.UAT.ServerCore	
{
	/// <summary>
	/// The Job Agent Server (JAS) provides a set of APIs to manage the job download schedules of the printers. 
	/// The JAS APIs are implemented as part of the ServerCore class library. 
	/// The user interface (MMC snap-in or web) consumes the APIs provided by the JAS.
	/// </summary>	
	public class CUsageDataDownloadSettings : IUsageDataDownloadSettings
	{			
		public CUsageDataDownloadSettings() : base()
		{
		}


		/// <summary>
		/// This method gets the job accounting data download schedule for the specified printer group.
		/// </summary>
		/// <param name="printerGroupName">Name of the Printer group.</param>
		/// <param name="downloadSchedule">Job download schedule encoded as XML formatted string.</param>
		/// <returns>Returns the error code. CUsageDataManager.Success indicates successful completion.</returns>		
		public int GetJobDataDownloadSchedule(string printerGroupName, out string downloadSchedule)
		{			
			try
			{		
				CSchedulerConfig config = new CSchedulerConfig();				
				downloadSchedule = config.GetJobDownloadSchedule(printerGroupName);
			}
			catch (UATException e)
			{
				// The out parameter must be assigned on every path; callers get null whenever the
				// result is not success.
				downloadSchedule = null;	
				// Invalid XML or a general error while reading is reported as "schedule not
				// defined" for the group, not as a read failure.
				if(e.ErrorCode == enErrorCodes.ERROR_XML_INVALID || e.ErrorCode == enErrorCodes.ERROR_GENERAL)
				{ 
					return (int)enPgmErrorCode.UM_GROUP_DOWNLOAD_SCHEDULE_NOT_DEFINED;						
				}
				// Other failures return the enErrorCodes value cast to int, so callers see codes
				// from two enums in one return value.
				return (int)e.ErrorCode;
			}
			catch (Exception)
			{				
				downloadSchedule = null;
				return (int)enPgmErrorCode.UM_UNEXPECTED_ERROR;
			}
			return (int)enPgmErrorCode.UM_SUCCESS;
		}

		/// <summary>
		/// This method sets the job download schedule for the specified printer group.
		/// </summary>
		/// <param name="printerGroupName">Name of the printer group.</param>
		/// <param name="downloadSchedule">Job download schedule encoded as XML formatted string.</param>
		/// <returns>Returns the error code. CUsageDataManager.Success indicates successful completion.</returns>		
		public int SetJobDataDownloadSchedule(string printerGroupName, string downloadSchedule)
		{
			try
			{
				CSchedulerConfig config = new CSchedulerConfig();
				CPrintersData printersData = new CPrintersData();
				// An empty group name skips the existence check and goes straight to the config. A
				// null name is not "" and is checked like any other name.
				if(printerGroupName != "" && !printersData.PrinterGroupExist(printerGroupName))
				{     
					// Caught by the handler below and returned as ERROR_PRINTER_GROUP_NOT_FOUND.
					Exception e =new UATException(enErrorCodes.ERROR_PRINTER_GROUP_NOT_FOUND, ""); 
					throw e;
				}
				config.SetJobDownloadSchedule(printerGroupName, downloadSchedule);
			}
			catch (UATException e)
			{
				if(e.ErrorCode == enErrorCodes.ERROR_XML_INVALID || e.ErrorCode == enErrorCodes.ERROR_GENERAL)
				{ 
					return (int)enPgmErrorCode.UM_SET_DOWNLOAD_SCHEDULE_FAILURE;						
				}
				return (int)e.ErrorCode;
			}
			catch (Exception)
			{				
				return (int)enPgmErrorCode.UM_UNEXPECTED_ERROR;
			}
			return (int)enPgmErrorCode.UM_SUCCESS;
		}

		/// <summary>
		/// This method disables the Job download schedule. The printers will no more download Job
		/// accounting data from the printers.
		/// </summary>		
		/// <returns>Returns the status of the operation. True indicates Success and False indicates failure</returns>		
		public bool DisableDownloadSchedule()
		{
			bool retval = true;
			try					
			{		
				CSchedulerConfig config = new CSchedulerConfig();				
				retval = config.DisableDownloadSchedule();
				return retval;
			}
			catch 
			{
				// Every exception, including UATException, becomes false, so no error code reaches
				// the caller.
				return false;
			}
		}

	}
}
