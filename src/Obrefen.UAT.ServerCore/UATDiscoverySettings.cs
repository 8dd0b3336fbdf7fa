using System;
using Obrefen.UAT.BusinessObjects;
using Obrefen.UAT.ServerCore;

namespace Obrefen.UAT.ServerCore
{

	//============================================
	/// <summary>
	/// Contains Server Side methods for UAT Configuration Discovery Settings 
	/// Business Flow. This is a wrapper class for accessing UATConfig.cs and 
	/// Scheduler.cs and handling exceptions. No other class needs to be 
	/// instantiated (directly)
	/// by the UI for Discovery Settings Configuration 
	/// (except UATDataAccess.NET)
	/// </summary>
	/// 
	//============================================
	public class CUATDiscoverySettings : IUATDiscoverySettings
	{

		/// <summary>
		/// The stored discovery type is compared verbatim and case-sensitively. Any value other
		/// than this one reads back as sweep.
		/// </summary>
		public string DISCOVERY_BROADCAST= "broadcast";
		public string DISCOVERY_SWEEP= "sweep";


		//==================================================
		/// <summary>
		/// Method is used to return  discovery scope.
		/// </summary>
		/// <param name="subNetAddresses">string array 
		/// (out)- List of IP Subnet addresses </param>
		/// <param name="size">INT 
		/// (out) - The length of the array subNetAddresses[]. </param>
		//===================================================================
		public int GetDiscoveryScope(out string[] subNetAddresses, out int size, out bool dType)
		{
			try
			{
				dType = true;
				string[]  subNetAddr;
				string type;
				CUATConfig objConfig= new CUATConfig(); 
				subNetAddr = objConfig.GetDiscoveryScope();
				if (subNetAddr != null)
				{
					// The config array is copied, so callers cannot alter it. An absent scope
					// gives a null array with size 0.
					subNetAddresses = new string [subNetAddr.Length];
					subNetAddr.CopyTo(subNetAddresses,0);
					size = subNetAddresses.Length;
				}
				else
				{
					subNetAddresses = null;
					size = 0;
				}
				type=objConfig.GetDiscoveryType();
				if (type == DISCOVERY_BROADCAST)
				{
					dType = true;
				}
				else
				{
					dType = false;
				}
			}
			catch (UATException e)
			{
				throw e;
			}
			catch (Exception e)
			{
				throw e;
			}
			return (int)enErrorCodes.UAT_SUCCESS;
		}


		//===================================================
		/// <summary>
		///This method is used to set discovery scope.
		/// </summary>
		/// <param name="subNetAddresses">string array 
		/// (in)- List of IP Subnet addresses </param>
		/// <param name="size">INT 
		/// (in)- The length of the array subNetAddresses[]. </param>
		//===================================================================                
		public int SetDiscoveryScope(string[] subNetAddresses, int size,bool dType)
		{
			try
			{
				CUATConfig objConfig = new CUATConfig();
				// The scope is written before the type. If the scope write throws, the stored type
				// is left unchanged.
				objConfig.SetDiscoveryScope(subNetAddresses, size);
				if (dType)
				{
					objConfig.SetDiscoveryType(this.DISCOVERY_BROADCAST);
				}
				else
				{
					objConfig.SetDiscoveryType(this.DISCOVERY_SWEEP);
				}
			}
			catch (UATException e)
			{
				throw e;
			}
			catch (Exception e)
			{
				throw e;
			}

			return (int)enErrorCodes.UAT_SUCCESS;
		}

		//===================================================
		/// <summary>
		///Method is used to get printer Models
		/// </summary>
		/// <param name="printerModelNames">string array 
		/// (out)-Array of supported Printer Models  </param>
		/// <param name="size">int 
		/// (out) - The length of the array printerModelNames[].</param>
		//===================================================================
		public int GetPrinterModelsToDiscover(out string[] printerModelNames, out int size)
		{
			try
			{
				string[] printerModels;
				CUATConfig objConfig = new CUATConfig();
				printerModels = objConfig.GetPrinterModelsToDiscover();
				if (printerModels != null)
				{
					// An absent model list gives null with size 0 rather than an empty array.
					printerModelNames = new string [printerModels.Length];
					printerModels.CopyTo(printerModelNames,0);
					size = printerModelNames.Length;
				}
				else
				{
					printerModelNames = null;
					size = 0;
				}
			}
			catch (UATException e)
			{
				throw e;
			}
			catch (Exception e)
			{
				throw e;
			}

			return (int)enErrorCodes.UAT_SUCCESS;
		}

		//===================================================
		/// <summary>
		///Method is used to 
		/// set Printer Models.
		/// </summary>
		/// <param name="printerModelNames">string array 
		/// (in)-Array of supported Printer Models  </param>
		/// <param name="size">int 
		/// (in) - The length of the array printerModelNames[].</param>
		//===================================================================
		public int SetPrinterModelsToDiscover(string[] printerModelNames, int size)
		{
			try
			{
				CUATConfig objConfig = new CUATConfig();
				objConfig.SetPrinterModelsToDiscover(printerModelNames, size);
			}
			catch (UATException e)
			{
				throw e;
			}
			catch (Exception e)
			{
				throw e;
			}

			return (int)enErrorCodes.UAT_SUCCESS;
		}

		//===================================================
		/// <summary>
		///This method is used to add the supported printer 
		/// models to existing ones in appsettings.xml
		/// </summary>
		/// <param name="printerModelNames"> string array 
		/// (in)-Array of supported Printer Models  </param>
		/// <param name="size"> int  (in) - The length of the array 
		/// printerModelNames[].</param>
		//===================================================================
		public int AddSupportedPrinterModels(string[] printerModelNames, int size)
		{
			try
			{
				//deserialize NEW_PRINTER_MODELS.XML to get 
				//CPrinterGroupCollection
				CPrinterGroupCollection allPrinterGroupCollection =CUATDiscovery.DeSerializeNewPrinterModels();
				// Only groups whose names appear in printerModelNames are promoted. Names missing
				// from the file are ignored. A null array throws NullReferenceException, which is
				// rethrown.
				CPrinterGroupCollection printerGroupCollection = new CPrinterGroupCollection 
					();
				foreach (CPrinterGroup prnGroup in allPrinterGroupCollection)
				{
					bool bPrintCollAdd = false;
					foreach (string printerModelName in printerModelNames)
					{
						if (prnGroup.GroupName == printerModelName)
						{
							bPrintCollAdd = true;
							break;
						}
					}
					if (bPrintCollAdd == true)
						printerGroupCollection.Add(prnGroup);
				}

				CUATConfig objConfig = new CUATConfig();
				//serialize them to XML
				objConfig.AddSupportedPrinterModels(printerGroupCollection);
			}
			catch (UATException e)
			{
				throw e;
			}
			catch (Exception e)
			{
				throw e;
			}
			return (int)enErrorCodes.UAT_SUCCESS;
		}

		//===================================================
		/// <summary>
		///This method is used to get supported printer models
		/// </summary>
		/// <param name="printerModelNames"> string array 
		/// (out)-Array of supported Printer Models  </param>
		/// <param name="size"> int  (out) - The length of the array 
		/// printerModelNames[].</param>
		//===================================================================
		public int GetSupportedPrinterModels(out string[] printerModelNames, 
			out int size)
		{
			try
			{
				CUATConfigFile.AppSettings.DiscoverySettings.SupportedPrinterModel
					[] supportedPrinterModels;
				CUATConfig objConfig = new CUATConfig();
				supportedPrinterModels = objConfig.GetSupportedPrinterModels();

				if (supportedPrinterModels != null)
				{
					// Only names are returned; sysObjectID and canDiscover are dropped.
					printerModelNames = new string [supportedPrinterModels.Length];
					for (int i = 0; i < supportedPrinterModels.Length; i++)
					{
						printerModelNames[i]= supportedPrinterModels[i].modelName;
					}
					size = printerModelNames.Length;
				}
				else
				{
					printerModelNames = null;
					size = 0;
				}
			}
			catch (UATException e)
			{
				throw e;
			}
			catch (Exception e)
			{
				throw e;
			}

			return (int)enErrorCodes.UAT_SUCCESS;
		}

		//===================================================
		/// <summary>
		///This method gets the discovery schedule for the network scan. 
		/// </summary>
		/// <param name="discoverySchedule"> 
		/// out(string) Schedule string 
		/// "Frequency/Day (0/0-2359)"</param>
		//===================================================================
		public int GetDiscoverySchedule(out string discoverySchedule)
		{
			try
			{
				CSchedulerConfig objConfig = new CSchedulerConfig();
				discoverySchedule= objConfig.GetDiscoverySchedule();
			}
			catch (UATException exc)
			{
				discoverySchedule = null;
				// A missing schedule or missing settings file comes back as a return code with a
				// null schedule. Other UAT errors still propagate.
				if (exc.ErrorCode == enErrorCodes.UAT_E_SCHEDULE_NOT_FOUND || 
					exc.ErrorCode == enErrorCodes.UAT_E_APPSETTINGS_FILE_NOT_FOUND)
				{
					//If Discover schedule is not found in appSettings.xml;
					return (int)enErrorCodes.UAT_E_DISCOVERY_SCHEDULE_NOT_FOUND;
				}
				else
					throw exc;
			}
			catch (Exception exc)
			{
				throw exc;
			}

			return (int)enErrorCodes.UAT_SUCCESS;
		}

		//===================================================
		/// <summary>
		///This method sets the Discovery schedule 
		/// </summary>
		/// <param name="discoverySchedule"> 
		/// in(string) Schedule string 
		/// "Frequency/Day (0/0-2359)"</param>
		//===================================================================
		public int SetDiscoverySchedule(string discoverySchedule)       
		{
			try
			{
				CSchedulerConfig objConfig = new CSchedulerConfig();
				objConfig.SetDiscoverySchedule(discoverySchedule);
			}
			catch (UATException exc)
			{
				// The same two missing-configuration errors become a return code here. Anything
				// else is rethrown.
				if (exc.ErrorCode == enErrorCodes.UAT_E_SCHEDULE_NOT_FOUND || 
					exc.ErrorCode == enErrorCodes.UAT_E_APPSETTINGS_FILE_NOT_FOUND)
				{
					//If Discover schedule is not found in appSettings.xml;
					return (int)enErrorCodes.UAT_E_DISCOVERY_SCHEDULE_FAILED;
				}
				else
					throw exc;
			}
			catch (Exception exc)
			{
				throw exc;
			}
			return (int)enErrorCodes.UAT_SUCCESS;
		}

		//===============================
		// GetBroadcastAddress()
		//===============================
		public int GetBroadcastAddress(string ipAddress, out string bcastAddress)
		{
			bcastAddress = "";
			try
			{
				string[] splitIP = ipAddress.Split('.');
				bcastAddress = splitIP[0]+"."+splitIP[1]+"."+splitIP[2]+".255";
			}
			catch(Exception)
			{
				return 70;
			}
			return (int)enErrorCodes.UAT_SUCCESS;
		}

	}
}
