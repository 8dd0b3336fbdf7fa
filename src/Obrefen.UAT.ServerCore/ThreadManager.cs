using System;
using System.Threading;
using Obrefen.UAT.BusinessObjects;
using Obrefen.UAT.UATDataManager;
using System.Collections;

namespace Obrefen.UAT.ServerCore
{
	/// <summary>
	/// This class holds two singleton objects :one for the Discovery Thread
	/// and other for the Billing Data Download Thread
	/// </summary>
	internal class CThreadManager
	{
		//Discovery Thread Related Attributes
		private CUATDiscovery  uatDiscovery;
		private Thread uatDiscoveryThread;
		private DISCOVERY_STATUS  discoveryStatus;
		
		//Singleton Object
		private static CThreadManager threadManager;

		//Prefix to add to make the Hash Table Key Unique.
		public string JOB_DOWNLOAD_PREFIX  = "Obrefen.UAT.JobDataDownloadThread.";     
		//Hash Table to Store All the Job Data Download Thread Instances.
		private Hashtable jobDataDownloadThreadTable = new Hashtable();

		#region Constructor & GetInstance Methods.

		//Default Constructor for the class.
		private  CThreadManager()
		{

		}

		/// <summary>
		/// Returns a static instance of the thread manager.
		/// </summary>
		public static CThreadManager GetInstance() 
		{
			// Locking on the type lets only one of two first callers create the instance, so every
			// caller shares the same discovery field and job table.
			lock(typeof(CThreadManager))
				if (threadManager == null) 
				{
					threadManager = new CThreadManager();
					return threadManager;
				}
				else
					return threadManager;
		}
		#endregion
		#region Discovery Thread Methods.

		/// <summary>
		/// This starts the thread if it is not already started.
		/// If it has started then fails back.
		/// </summary>
		/// <returns></returns>
		public bool StartDiscoveryThread(CUATDiscovery discovery)
		{
			//Initialize the Discovery Thread Attributes.
			try
			{
				// The check and the assignment sit under one lock so two callers cannot both see
				// null and start two discovery threads.
				lock (this) 
				{
					// Once a discovery is stored, the call returns false even after it finishes;
					// only setting UATDiscovery to null allows a new start.
					if(this.uatDiscovery != null) 
					{
						return false;
					}
					this.uatDiscovery = discovery;
					uatDiscoveryThread = new Thread(new ThreadStart ( discovery.DiscoveryThreadProc));
					uatDiscoveryThread.Start();
					return true;
				} 
			}
			catch(Exception e)
			{
				// Any failure, including a null discovery, reaches the caller as
				// THREAD_CREATION_FAILED carrying the inner message.
				UATException uException = new UATException(enErrorCodes.THREAD_CREATION_FAILED, e.Message);
				throw uException;
			}		
		}

		public DISCOVERY_STATUS GetDiscoveryStatus()
		{
			// With no discovery stored, the value last set in CompletedDiscoveryStatus is
			// reported, or the enum's zero value if it was never set.
			if(this.uatDiscovery == null)
			{
				return CompletedDiscoveryStatus;
			}
			else
			{
				return this.uatDiscovery.DiscoveryStatus;
			}
		}

		#endregion
		#region Job Data Download Thread.

		/// <summary>
		/// This function creates a Thread and calls the CJobDataDownloadThread 
		/// instance's JobDataDownloadThreadProcs
		/// </summary>
		public bool StartJobDataDownloadThread(CPrinter printer)
		{
			CJobDataDownloadThread jobDataDownloadThread;
			Thread jobDataDownloadWorker;
			try
			{
				lock(this)
				{
					jobDataDownloadThread = null;
					//Check whether the Job Data Download Thread is already Downloading for the same Printer.
					if(this.jobDataDownloadThreadTable.ContainsKey(this.JOB_DOWNLOAD_PREFIX+printer.MacAddress))
					{
						jobDataDownloadThread = (CJobDataDownloadThread)this.jobDataDownloadThreadTable[this.JOB_DOWNLOAD_PREFIX+printer.MacAddress];
						// These five statuses are the finished states; any other status means the
						// download is still running.
						if( jobDataDownloadThread.DownloadStatus == JOB_DATA_DOWNLOAD_STATUS.JobDataDownloadDateMismatch ||
							jobDataDownloadThread.DownloadStatus == JOB_DATA_DOWNLOAD_STATUS.JobDataDownloadComplete ||
							jobDataDownloadThread.DownloadStatus == JOB_DATA_DOWNLOAD_STATUS.JobDataDownloadFailure ||
							jobDataDownloadThread.DownloadStatus == JOB_DATA_DOWNLOAD_STATUS.JobDataDownloadDisabled ||
							jobDataDownloadThread.DownloadStatus == JOB_DATA_DOWNLOAD_STATUS.JobDataDownloadNoRecordsToUpdate)
						{
							//If the Download is completed then remove it from the Hash Table and 
							//start a new Thread.
							this.RemoveJobDataDownloadThread(printer.MacAddress);
						}
						else
						{
							//Task is already Pending a new thread can't be started that is when this 
							//function will return a false.							
							return false;
						}
					}

					jobDataDownloadThread = new CJobDataDownloadThread(printer);
					jobDataDownloadWorker = new Thread(new ThreadStart(jobDataDownloadThread.JobDataDownloadThreadProc));
					// The entry is added before the thread starts, so a status query never misses
					// a running download; the earlier removal keeps Add from hitting a duplicate
					// key.
					this.jobDataDownloadThreadTable.Add(this.JOB_DOWNLOAD_PREFIX+printer.MacAddress,jobDataDownloadThread);
					jobDataDownloadWorker.Start();
					return true;
				} 
			}
			catch (Exception ex)
			{
				UATException uException = new UATException(enErrorCodes.UAT_JOB_DATA_THREAD_CREATION_FAILED, ex.Message);
				throw uException;
			}		
		}
		
		/// <summary>
		/// This Function Removes the Job Data Download Thread Instance entries.
		/// </summary>
		/// <param name="printerMacAddress"></param>
		public void RemoveJobDataDownloadThread(string printerMacAddress)
		{
			//Ensure that the Object is locked before changing the Attributes.
			lock(this)
			{
				if(this.jobDataDownloadThreadTable.ContainsKey(this.JOB_DOWNLOAD_PREFIX+printerMacAddress))
				{
					this.jobDataDownloadThreadTable.Remove(this.JOB_DOWNLOAD_PREFIX+printerMacAddress);
				}
			}
		}
		
		/// <summary>
		/// Calls to this function return the Job Data Download Status of a Particular Printer.
		/// </summary>
		/// <param name="printerMacAddress"></param>
		/// <returns></returns>
		public JOB_DATA_DOWNLOAD_STATUS GetJobDataDownloadStatus(string printerMacAddress)
		{
			CJobDataDownloadThread jobDataDownloadThread;
			JOB_DATA_DOWNLOAD_STATUS downloadStatus;
			try
			{
				//Ensure that the Object is locked before changing the Attributes.
				lock(this)
				{
					// The cancel flag overrides every printer's real status while it is set.
					if (CUsageDataManager.isCancelClick)
					{
						return JOB_DATA_DOWNLOAD_STATUS.jobDataDownloadCancelled;
					}
					
					if(this.jobDataDownloadThreadTable.ContainsKey(this.JOB_DOWNLOAD_PREFIX+printerMacAddress))
					{
						jobDataDownloadThread = (CJobDataDownloadThread)this.jobDataDownloadThreadTable[this.JOB_DOWNLOAD_PREFIX+printerMacAddress];
						if(jobDataDownloadThread != null)
						{
							downloadStatus = jobDataDownloadThread.DownloadStatus;
							//If there is no Pending Job Ddata tasks then Remove the entry.
							if(downloadStatus == JOB_DATA_DOWNLOAD_STATUS.JobDataDownloadDateMismatch ||
								downloadStatus == JOB_DATA_DOWNLOAD_STATUS.JobDataDownloadComplete ||
								downloadStatus == JOB_DATA_DOWNLOAD_STATUS.JobDataDownloadFailure ||
								downloadStatus == JOB_DATA_DOWNLOAD_STATUS.JobDataDownloadDisabled ||
								downloadStatus == JOB_DATA_DOWNLOAD_STATUS.JobDataDownloadNoRecordsToUpdate)
							{
								// A finished status is returned once and its entry dropped, so the
								// next query for this printer reports Complete.
								this.RemoveJobDataDownloadThread(printerMacAddress);
							}						
						}
						else
						{
							return JOB_DATA_DOWNLOAD_STATUS.JobDataDownloadComplete;
						}
					}
					else
					{
						// A printer with no entry counts as complete, including one whose finished
						// entry was already removed.
						return JOB_DATA_DOWNLOAD_STATUS.JobDataDownloadComplete;
					}
					return downloadStatus;
				} 
			}
			catch (Exception)
			{
				throw;
			}		
		}

		#endregion
		#region Public Properties.

		/// <summary>
		/// Accessors & Mutators for UATDiscovery property
		/// </summary>
		public CUATDiscovery UATDiscovery
		{
			get 
			{	
				return this.uatDiscovery;
			}
			set 
			{
				//Ensure that the Object is locked before changing the Attributes.
				lock(this)
				{
					// Setting this to null is what lets StartDiscoveryThread start another
					// discovery.
					this.uatDiscovery = value;
				}
			}
		}

		//Accessors & Mutators for CompletedDiscoveryStatus
		public DISCOVERY_STATUS CompletedDiscoveryStatus
		{
			get 
			{
				return this.discoveryStatus;
			}
			set 
			{
				this.discoveryStatus = value;
			}
		}

		#endregion
	}
}
