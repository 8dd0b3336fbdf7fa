using System;
using System.IO;
using System.Collections;
using System.Net;
using System.Xml;
using System.Xml.Serialization;
using System.Runtime.InteropServices;
using Obrefen.UAT.BusinessObjects;
using Obrefen.UAT.UATDataManager;
using Obrefen.UAT.ServerCore;

namespace Obrefen.UAT.ServerCore
{
	//===================================================
	/// <summary>
	/// Win32 API Methods using P/INVOKE
	/// </summary>
	//===================================================
	internal class Win32IPConfig
	{
		/// <summary>
		/// Fills the caller's buffer with the IPv4 address table. When the buffer is too small or
		/// null, it writes the required byte count into pdwSize instead. bOrder false asks for the
		/// rows unsorted.
		/// </summary>
		[DllImport("IPHlpApi.dll")]
		public static extern uint GetIpAddrTable(IntPtr pIfTable, ref uint pdwSize,
			bool bOrder);

		//===================================================
		/// <summary>
		/// Gets the Subnet mask of the first ip address encounter that is 
		///  not a loopback address
		/// Uses Win32 API call to Get the Subnet Mask
		/// </summary>
		//===================================================
		public static string GetSubnetMask()
		{
			try
			{
				//The first call to GetIpAddrTable is to get the number of bytes
				// needed and also ensures we don't return any error to Marshaller

				uint dwSize = 0;
				// This sizing call passes a null buffer and only reports the required size in
				// dwSize. Its return code is ignored on purpose.
				GetIpAddrTable(IntPtr.Zero, ref dwSize, false);
				// This unmanaged buffer must be released with FreeHGlobal on every normal exit.
				// Both the early return and the end of the loop do that.
				IntPtr pIpAddrTable = Marshal.AllocHGlobal((int) dwSize);

				// This is for actual structure that we will be using to return
				// the data.

				GetIpAddrTable(pIpAddrTable, ref dwSize, false);
				// The buffer starts with a 4-byte row count. That many MIB_IPADDRROW entries
				// follow back to back, beginning right after the count.
				int ptrIndex = Marshal.ReadInt32(pIpAddrTable);

				// Update the offset so that we can use the IntPointer
				// and just do the read operation below.
				long offSet = Marshal.SizeOf(typeof(int)) + (long)pIpAddrTable;
				MIB_IPADDRROW[] ipAddrRows = new MIB_IPADDRROW[ptrIndex];

				for (int i = 0; i < ptrIndex; i++)
				{
					// The offset advances by the managed size of MIB_IPADDRROW. If that struct's
					// layout ever differs from the native row, every row after the first is read
					// from the wrong place.
					ipAddrRows[i] = (MIB_IPADDRROW) Marshal.PtrToStructure
						((IntPtr) offSet, typeof(MIB_IPADDRROW));
					offSet += Marshal.SizeOf(typeof(MIB_IPADDRROW));
					// The first non-loopback row in table order wins. With several adapters, the
					// mask returned depends on that unsorted order.
					IPAddress ipAddress = new IPAddress(ipAddrRows[i].dwAddr);
					//Exclude loop back address 127.0.0.x 
					if (!IPAddress.IsLoopback(ipAddress))
					{
						IPAddress subnetMask = new IPAddress(ipAddrRows[i].dwMask);
						Marshal.FreeHGlobal(pIpAddrTable);
						return subnetMask.ToString();
					}
				}
				Marshal.FreeHGlobal(pIpAddrTable);
			}
			catch (Exception exc)
			{
				throw exc;
			}

			// Reached when the table is empty or every address in it is loopback.
			return null;
		}

		//===================================================
		/// <summary>
		/// This method calculates the broadcast address based on 
		/// subnet address and subnet mask
		/// </summary>
		/// <param name="ipAddress"> string - (in) IP address for which 
		/// the broadcast has to be computed </param>
		/// <param name="subnetMask"> string - (in) The corresponding
		/// subnet mask </param>
		/// <returns> string - Broad Cast Address of that computer</returns> 
		//===================================================
		public static string GetBroadcastAddress(string ipAddress, string subnetMask)
		{
			string broadCastAddr;
			try
			{
				// Translate string parameters into System.Net.IPAddress types
				IPAddress address = IPAddress.Parse(ipAddress);
				IPAddress mask = IPAddress.Parse(subnetMask);

				//   With these, we can compute the broadcast address.
				// To do this, 
				//   we do a bit-wise OR with 
				//   the complement of the subnet mask with the host address.

				// First, get the byte values of the respective addresses: 
				byte[] addressBytes = address.GetAddressBytes();
				// The mask needs at least as many bytes as the address. A 4-byte mask with a
				// 16-byte address throws inside the loop.
				byte[] maskBytes = mask.GetAddressBytes();

				// Make a storage space for the results
				byte[] broadcastBytes = new byte[addressBytes.Length];

				// Do the bit-wise math, loop through addressBytes and maskBytes  
				//   and XOR each mask byte with 255, 
				// then OR this result with the address bytes 
				//   into the broadcastBytes byte array
				for (int i = 0; i < addressBytes.Length; i++)
				{
					broadcastBytes[i] = (byte)(addressBytes[i] | (maskBytes[i] ^ 255));
				}

				// Create a string variable to store the broadcast address.
				string bcastIp = "";

				// Loop through the results in broadcastBytes and append the result to the string
				foreach (byte result in broadcastBytes )
				{
					// An empty string marks the first byte. Byte.ToString never yields an empty
					// string, so only the first byte skips the dot.
					if( bcastIp == "" )
					{
						// For the first number, don't add a leading dot
						bcastIp = result.ToString( "g");
					}
					else
					{
						// Add a dot and then the result
						bcastIp = bcastIp + "." + result.ToString( "g");
					}
				}

				broadCastAddr = IPAddress.Parse(bcastIp).ToString();
			}
			catch(Exception exc)
			{
				throw exc;
			}
			return broadCastAddr;
		}

	}
	//============================================
	/// <summary>
	/// Contains Server Side methods for UAT  Discovery Business Flow
	/// </summary>
	//============================================
	public class CUATDiscovery : IUATDiscovery
	{
		/// <summary>
		/// A relative path, resolved against the process's current directory. The writer and reader
		/// must both run with the same working directory.
		/// </summary>
		public const string NEW_PRINTER_MODELS_FILE = "NewPrinterModels.xml";
		public const string NEW_PRINTER_MODELS_SCHEMA = "http://tempuri.org/NewPrinterModels.xsd";

		/// <summary>
		/// A composite-format template; String.Format fills {0} as the final OID arc.
		/// </summary>
		public const string consumableOID = "1.3.6.1.2.1.43.11.1.1.6.1.{0}";

		/// <summary>
		/// Written under the monitor of this instance by the DiscoveryStatus setter. Reads take no
		/// lock.
		/// </summary>
		private DISCOVERY_STATUS discoveryStatus;

		public CUATDiscovery()
		{
		}

		//===================================================
		/// <summary>
		/// Thread procedure for the discovery thread
		/// </summary>
		//===================================================
		public void DiscoveryThreadProc()
		{
			string[] subNetAddresses = null;
			CPrinterGroupCollection NewPrinterGroupCollection;
			CPrinterGroupCollection printerGroupCollection;
			CUATConfigFile.AppSettings.DiscoverySettings.SupportedPrinterModel[]
				supportedPrinterModels=null; 
			CUATConfigFile.AppSettings.DiscoverySettings.UnsupportedPrinterModel[]
				unSupportedPrinterModels=null;
			// Keyed by model name. Hashtable.Add throws on a duplicate key, so a name that appears
			// twice in the configuration ends this run as DiscoveryFailure.
			Hashtable ht = new Hashtable();
			
			int nCount = 0;
			
			CPrintersData printersData = new CPrintersData();
			CUATConfig objConfig = new CUATConfig();
			CNetworkSearch networkSearch = new CSNMPSearch();
			NewPrinterGroupCollection = new CPrinterGroupCollection();
			try
			{
				//Read discovery scope and printer models from the 
				//appSettings and add them to NetworkSearch object
				subNetAddresses = objConfig.GetDiscoveryScope();
				if (subNetAddresses != null)
				{
					foreach (string subNet in subNetAddresses)
					{
						networkSearch.AddSubnetToSearch(subNet);
					}
				}
						
				this.DiscoveryStatus = DISCOVERY_STATUS.DiscoveryProgress;
				//Search printers on the subnets.
				printerGroupCollection = networkSearch.SearchPrinters();
				if (printerGroupCollection != null)
				{
					// Nothing answered. On XP with no service pack or SP1, an enabled firewall is
					// reported separately so the user is not simply told no printer exists.
					if (printerGroupCollection.Count == 0)
					{
						XP_SERVICE_PACK	servicePack= 	CSNMPSearch.GetServicePack();
						if(servicePack ==  XP_SERVICE_PACK.Nothing || servicePack == XP_SERVICE_PACK.ServicePack1)
						{
							if(CSNMPSearch.IsICFEnabled() == 1)
							{
								this.DiscoveryStatus = DISCOVERY_STATUS.ICFEnabled;
							}
							else                                           
							{
								this.DiscoveryStatus = DISCOVERY_STATUS.NoPrinterFound;
							}
						}
						else
						{
							this.DiscoveryStatus = DISCOVERY_STATUS.NoPrinterFound;
						}
					}
					else if (networkSearch.DiscoveryStatus == 
						DISCOVERY_STATUS.DiscoveryComplete)
					{
						// Models are classified only when the search itself reports completion.
						// Any other search status is passed through unchanged below.
						supportedPrinterModels = objConfig.GetSupportedPrinterModels();
						unSupportedPrinterModels = objConfig.GetUnsupportedPrinterModels();


						foreach (CUATConfigFile.AppSettings.DiscoverySettings.
							UnsupportedPrinterModel unSupportedPrinterModel in        
							unSupportedPrinterModels)
						{
							CPrinterModel prnModel = new CPrinterModel();
							prnModel.modelName = unSupportedPrinterModel.modelName;
							prnModel.sysObjectID = unSupportedPrinterModel.sysObjectID;
							prnModel.supportedModel = false;
							prnModel.canDiscover = false;
							ht.Add(unSupportedPrinterModel.modelName, prnModel);
						}

						foreach (CUATConfigFile.AppSettings.DiscoverySettings.
							SupportedPrinterModel supModel in supportedPrinterModels)
						{
							CPrinterModel prnModel = new CPrinterModel();
							prnModel.modelName = supModel.modelName;
							prnModel.sysObjectID = supModel.sysObjectID;
							prnModel.supportedModel = true;
							prnModel.canDiscover = supModel.canDiscover;
							// Unsupported models are added first. A name present in both lists
							// therefore throws here rather than being overridden.
							ht.Add(prnModel.modelName, prnModel);
						}

						//Check each printer model in the discovered printers 
						//against 
						//supported printer model list and add them accordingly
						foreach (CPrinterGroup scannedPrinterGroup in printerGroupCollection)
						{
							// Known but unsupported, or supported with canDiscover false, are
							// skipped silently. Only names missing from both lists count as new
							// models.
							if (ht.ContainsKey(scannedPrinterGroup.GroupName))
							{
								CPrinterModel prnModel = 
									(CPrinterModel) ht[scannedPrinterGroup.GroupName];
								if (prnModel.supportedModel == true && 
									prnModel.canDiscover == true)
								{
									// Sums what AddPrinters returns. Any nonzero total selects
									// NewPrintersFound when no new model was seen.
									nCount += 
										printersData.AddPrinters(scannedPrinterGroup,false);
								}
							}
							else
							{
								// Uses the first printer's ID, so each scanned group must hold at
								// least one printer. An empty group throws and the run ends as
								// DiscoveryFailure.
								string base_sysObjID = CSNMPSearch.GetBaseModelSysObjectID(
									scannedPrinterGroup.printerCollection[0].SysObjectID);
								scannedPrinterGroup.SysObjectID = base_sysObjID;
								NewPrinterGroupCollection.Add(scannedPrinterGroup);
							}
						}

						// Precedence is new models, then new printers, then plain completion.
						if (NewPrinterGroupCollection.Count != 0)
						{
							//If thre are any new printers then serialize them
							SerializeNewPrinterModels(NewPrinterGroupCollection);
							this.DiscoveryStatus = 
								DISCOVERY_STATUS.NewModelsFound;
						}
						else if (nCount != 0)
						{
							this.DiscoveryStatus = 
								DISCOVERY_STATUS.NewPrintersFound;
						}
						else
						{
							if (printerGroupCollection.Count > 0)
							{
								this.DiscoveryStatus = 
									DISCOVERY_STATUS.DiscoveryComplete;
							}
							else
							{
								this.DiscoveryStatus = 
									DISCOVERY_STATUS.NoPrinterFound;
							}
						}
					}
					else
					{
						this.DiscoveryStatus = networkSearch.DiscoveryStatus;
					}
				}
				else
				{
					this.DiscoveryStatus = DISCOVERY_STATUS.DiscoveryFailure;
				}
			
			}
			catch (Exception)
			{
				this.DiscoveryStatus = DISCOVERY_STATUS.DiscoveryFailure;
			}
			finally
			{
				// This block runs on success and failure alike. The thread manager always receives
				// a final status and drops its reference to this instance.
				CThreadManager.GetInstance().CompletedDiscoveryStatus = 
					this.DiscoveryStatus;
				CThreadManager.GetInstance().UATDiscovery = null;
			}
		}

		//===================================================
		/// <summary>
		/// This method initiates discovery by starting the discovery thread
		/// </summary>
		//===================================================
		public int StartDiscovery()
		{
			try
			{
				CThreadManager threadManager = CThreadManager.GetInstance();
				
				// A false return means another discovery thread is active. Progress is then polled
				// through GetDiscoveryStatus.
				if (threadManager.StartDiscoveryThread(this) == false)
					return (int)enErrorCodes.UAT_E_DISCOVERY_ALREADY_RUNNING;
						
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
		/// The status of the current/last discovery in process
		/// </summary>
		/// <param name="discoveryStatus"> Integer value representing 
		/// the status of the discovery </param> 
		//===================================================
		public int GetDiscoveryStatus(out int discoveryStatus)
		{
			CThreadManager threadManager = CThreadManager.GetInstance();
			// Reads the thread manager's copy rather than this instance's field. That copy stays
			// valid after the thread has cleared its reference.
			discoveryStatus = (int) threadManager.GetDiscoveryStatus();

			return (int)enErrorCodes.UAT_SUCCESS;
		}

		//===================================================
		/// <summary>
		/// The list of printer Models that are discovered 
		/// but are not currently supported
		/// </summary>
		/// <param name="printerModelNames"> List of printer 
		/// models discovered but not currently supported (out) </param> 
		/// <param name="size"> The number of elements in 
		/// printerModelNames (out) </param> 
		//===================================================
		public int GetDiscoveredNewPrinterModels(out string[] printerModelNames, 
			out int size)
		{
			try
			{
				// Lists whatever the last discovery run wrote. If the file is missing or
				// unreadable, a UATException is raised.
				CPrinterGroupCollection printerGroupCollection = 
					DeSerializeNewPrinterModels();
				printerModelNames = 
					new string [printerGroupCollection.Count];

				int count = 0;
				foreach (CPrinterGroup prnGroup in printerGroupCollection)
				{
					printerModelNames[count] = prnGroup.GroupName;
					count++;
				}
				size = printerGroupCollection.Count;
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
		/// Update printer models with those printers models that 
		///  are in NEW_PRINTER_MODELS_FILE and are also in printerModelNames.
		/// </summary>
		/// <param name="printerModelNames"> List of printer 
		/// models discovered but need to be added to DB (in) </param>
		/// <param name="size"> The number of printer models to be
		/// added to DB (in) </param>
		//===================================================
		public int UpdateNewPrinterModels(string[] printerModelNames, int size)
		{

			CConsumableCostQuery ccq = new CConsumableCostQuery();
			// Checked before the try, so a null list becomes an error code rather than an
			// exception.
			if (printerModelNames == null)
			{
				return (int)enErrorCodes.UAT_E_EMPTY_PRINTERMODEL;
			}
			try
			{
				CPrinterGroupCollection printerGroupCollection;
				string[] printerModelToDiscover;
				CPrintersData printersData = new CPrintersData();
				CUATConfig objConfig = new CUATConfig();

				printerGroupCollection = DeSerializeNewPrinterModels();
				printerModelToDiscover =  
					objConfig.GetPrinterModelsToDiscover();
				
				// size is trusted as the element count. A size larger than the array throws
				// IndexOutOfRange, which is rethrown.
				for (int i=0; i<size; i++)
				{
					//Search printerModelNames for 
					//elements in printerModelToDiscover
					bool bFound = false;
					// A name is imported only if it is also in the configured models-to-discover
					// list.
					foreach (string prnModelName in printerModelToDiscover)
					{
						if (printerModelNames[i] == prnModelName)
						{
							bFound = true;
							break;
						}
					}

					if (bFound)
					{
						//Search in printerGroupCollection for 
						//prnModelName
						foreach (CPrinterGroup printerGroup in printerGroupCollection)
						{
							// Every group with a matching name is added, so repeated names in the
							// file are added repeatedly.
							if (printerGroup.GroupName == printerModelNames[i])
							{
								//add this printer group  to DB
								printersData.AddPrinters(printerGroup, false);
							}
						}
					}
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

		/// <summary>
		/// Writes are serialised on this instance's monitor. The getter reads without taking the
		/// lock.
		/// </summary>
		public DISCOVERY_STATUS DiscoveryStatus
		{
			get {return this.discoveryStatus;}

			set 
			{ 
				//Lock the object
				System.Threading.Monitor.Enter(this);	
				this.discoveryStatus = value;	
				//unlock the object
				System.Threading.Monitor.Exit(this);
			}
		}


		//===================================================
		/// <summary>
		/// The new set of printer Models obtained after discovery
		/// </summary>
		/// <param name="prnGroupCollection">Printer groups discovered but not 
		/// currently supported  </param>
		//===================================================
		void SerializeNewPrinterModels(CPrinterGroupCollection prnGroupCollection)
		{
			try
			{
				// This type lock is shared with DeSerializeNewPrinterModels, so a read and a write
				// of the file never overlap within this process.
				lock(typeof(CUATDiscovery))
				{
					// StreamWriter truncates an existing file, so each run replaces the previous
					// list of new models.
					XmlSerializer serializer = new XmlSerializer(typeof(CPrinterGroupCollection));
					using XmlWriter w = new XmlTextWriter(new StreamWriter(
						NEW_PRINTER_MODELS_FILE));
					serializer.Serialize(w, prnGroupCollection);
					w.Close();
				}
			}
			catch(Exception exc)
			{
				// Every write failure is reported with this code and only the original message.
				UATException e = 
					new UATException(enErrorCodes.UAT_E_APPSETTINGS_FILE_NOT_FOUND,exc.Message);
				throw e;
			}
		}

		//===================================================
		/// <summary>
		/// DeSerialize the NewPrinterModels XML file 
		/// </summary>
		/// <returns></returns>
		//===================================================
		public static CPrinterGroupCollection DeSerializeNewPrinterModels() 
		{
			CPrinterGroupCollection printerGroupCollection= null;
			try 
			{
				lock(typeof(CUATDiscovery))
				{
					XmlSerializer serializer = new XmlSerializer(typeof(CPrinterGroupCollection));
					using XmlTextReader r = new XmlTextReader(NEW_PRINTER_MODELS_FILE);
					// With no resolver and DTDs prohibited, external entities are not fetched. A
					// file containing a DOCTYPE makes the read throw.
					r.XmlResolver = null;
					r.DtdProcessing = DtdProcessing.Prohibit;
					printerGroupCollection = (CPrinterGroupCollection) serializer.Deserialize(r);
					r.Close();
				}
			}
			catch(Exception exc1) 
			{
				// A missing file, bad XML and schema mismatch all surface as this one code.
				UATException exc = 
					new UATException(enErrorCodes.UAT_E_OPEN_FILE_XML_FAILED,exc1.Message);
				throw exc;
			}
			return printerGroupCollection;
		}


		//======================================
		//Implementation of discovery by printer IP
		//======================================
		public int AddPrinterByIP(string[] printerIPs,string groupName)
		{
			CPrinterGroupCollection NewPrinterGroupCollection;
			CPrinterGroupCollection printerGroupCollection;
			NewPrinterGroupCollection = new CPrinterGroupCollection();
			CUATConfigFile.AppSettings.DiscoverySettings.SupportedPrinterModel[] 
				supportedPrinterModels=null; 
			CUATConfigFile.AppSettings.DiscoverySettings.UnsupportedPrinterModel[]
				unSupportedPrinterModels=null;
			Hashtable ht = new Hashtable();
			CPrinterCollection printerCollection= new CPrinterCollection();
			CPrintersData printersData = new CPrintersData();
			CUATConfig objConfig = new CUATConfig();
			printerGroupCollection = new CPrinterGroupCollection();
			try
			{
				this.DiscoveryStatus = DISCOVERY_STATUS.DiscoveryProgress;
				DiscoveryByMultiThreading discoveryByMultiThreading;
				System.Threading.Thread discoverPrinter;
				// Each probe thread is joined before the next starts, so IPs are probed one at a
				// time into the shared printerCollection. A null array throws and ends as
				// DiscoveryFailure.
				foreach(string printerIP in printerIPs)
				{
					discoveryByMultiThreading = new DiscoveryByMultiThreading(printerIP, printerCollection);
					discoverPrinter = new System.Threading.Thread(new System.Threading.ThreadStart(
						discoveryByMultiThreading.DiscoverPrintersByMultiThreading));
					discoverPrinter.Start();
					discoverPrinter.Join();
				}
				if (printerCollection.Count != 0)
				{
					CSNMPSearch networkSearch = new CSNMPSearch();
					int prnCol_Count = printerCollection.Count;
					// The model comes first from a base sysObjectID match against supported
					// models, then from querying the printer itself. A null or empty result leaves
					// the printer out.
					for(int printerIndex = 0; printerIndex < prnCol_Count ; printerIndex++)
					{
						string model = null;
						supportedPrinterModels = 
							objConfig.GetSupportedPrinterModels();
						foreach (CUATConfigFile.AppSettings.DiscoverySettings.
							SupportedPrinterModel supportedPrinterModel in supportedPrinterModels)
						{
							if(CSNMPSearch.GetBaseModelSysObjectID(printerCollection[printerIndex].SysObjectID) == 
								CSNMPSearch.GetBaseModelSysObjectID(supportedPrinterModel.sysObjectID))
							{
								model = supportedPrinterModel.modelName;
								break;
							}
						}
						if (model == null)
						{
							model = networkSearch.GetPrinterModel(printerCollection[printerIndex].IPAddress);
						}
						if(model != null && model != "")
						{
							networkSearch.AddSweepPrinterToCollection(printerCollection[printerIndex],
								model,ref printerGroupCollection);
						}
					}
				}
				// Sets the field directly, without the setter's lock.
				discoveryStatus = DISCOVERY_STATUS.DiscoveryComplete;
				if (printerGroupCollection != null)
				{
					if (printerGroupCollection.Count == 0)
					{
						XP_SERVICE_PACK	servicePack= 	CSNMPSearch.GetServicePack();
						if(servicePack ==  XP_SERVICE_PACK.Nothing || servicePack == XP_SERVICE_PACK.ServicePack1)
						{
							if(CSNMPSearch.IsICFEnabled() == 1)
							{
								this.DiscoveryStatus = DISCOVERY_STATUS.ICFEnabled;
							}
							else                                           
							{
								this.DiscoveryStatus = DISCOVERY_STATUS.NoPrinterFound;
							}
						}
						else
						{
							this.DiscoveryStatus = DISCOVERY_STATUS.NoPrinterFound;
						}
					}
					else if (DiscoveryStatus == 
						DISCOVERY_STATUS.DiscoveryComplete)
					{

						supportedPrinterModels = objConfig.GetSupportedPrinterModels();
						unSupportedPrinterModels = objConfig.GetUnsupportedPrinterModels();

						
						foreach (CUATConfigFile.AppSettings.DiscoverySettings.
							UnsupportedPrinterModel unSupportedPrinterModel in        
							unSupportedPrinterModels)
						{
							CPrinterModel prnModel = new CPrinterModel();
							prnModel.modelName = unSupportedPrinterModel.modelName;
							prnModel.sysObjectID = unSupportedPrinterModel.sysObjectID;
							prnModel.supportedModel = false;
							prnModel.canDiscover = false;
							ht.Add(unSupportedPrinterModel.modelName, prnModel);
						}

						foreach (CUATConfigFile.AppSettings.DiscoverySettings.
							SupportedPrinterModel supModel in supportedPrinterModels)
						{
							CPrinterModel prnModel = new CPrinterModel();
							prnModel.modelName = supModel.modelName;
							prnModel.sysObjectID = supModel.sysObjectID;
							prnModel.supportedModel = true;
							prnModel.canDiscover = supModel.canDiscover;
							ht.Add(prnModel.modelName, prnModel);
						}

						//Check each printer model in the discovered printers 
						//against 
						//supported printer model list and add them accordingly
						CPrinterGroup scannedPrinterGroup = new CPrinterGroup();
						CPrinterGroupCollection tempPrinterGroupCollection = new CPrinterGroupCollection();
						// new entries
						CPrinterGroupCollection tempNewPrinterGroupCollection = new CPrinterGroupCollection();
						// Iterating the caller's IPs keeps their order. A repeated IP processes
						// its printer once per occurrence.
						foreach(string printerIP in printerIPs)
						{
							foreach (CPrinterGroup printerGroup in printerGroupCollection)
							{
								foreach( CPrinter printer in printerGroup.printerCollection)
								{
									if(printer.IPAddress == printerIP)
									{
										if (ht.ContainsKey(printerGroup.GroupName))
										{
											CPrinterModel prnModel = 
												(CPrinterModel) ht[printerGroup.GroupName];
											// Each printer goes in as a single-printer group and
											// is then attached to groupName. Known models that are
											// unsupported or not discoverable are skipped.
											if (prnModel.supportedModel == true && prnModel.canDiscover == true)
											{
												//adding printer to DB
												CPrinterCollection tempPrinterCollection = new CPrinterCollection();
												tempPrinterCollection.Add(printer);
												CPrinterGroup tempPrinterGroup = new CPrinterGroup();
												tempPrinterGroup.printerCollection.Add(printer);
												string base_sysObjID = CSNMPSearch.GetBaseModelSysObjectID(
													tempPrinterGroup.printerCollection[0].SysObjectID);
												tempPrinterGroup.GroupName = printer.PrinterModel;
												tempPrinterGroup.SysObjectID = base_sysObjID;
												printersData.AddPrinters(tempPrinterGroup,false);
												//Adding the recently discovered printers to the group
												printersData.AddPrintersToGroup(tempPrinterCollection,groupName);
											}
										}
										else
										{
											// An unknown model is still stored and grouped, and is
											// also kept as a candidate new model.
											CPrinterGroup tempPrinterGroup = new CPrinterGroup();
											tempPrinterGroup.printerCollection.Add(printer);
											string base_sysObjID = CSNMPSearch.GetBaseModelSysObjectID(
												tempPrinterGroup.printerCollection[0].SysObjectID);
											tempPrinterGroup.GroupName = printer.PrinterModel;
											tempPrinterGroup.SysObjectID = base_sysObjID;
											//check for duplicate entries in the model list
											bool bPrinterIDFound = false;
											// Compares base sysObjectIDs against every unknown
											// group already seen in this call. Each new base ID is
											// offered only once.
											foreach (CPrinterGroup tempPrnGroup1 in tempPrinterGroupCollection)
											{
												if (tempPrnGroup1.SysObjectID == base_sysObjID)
												{
													bPrinterIDFound = true;
												}
											}
											if (!bPrinterIDFound)
											{
												tempNewPrinterGroupCollection.Add(tempPrinterGroup);
											}
											tempPrinterGroupCollection.Add(tempPrinterGroup);
											CPrinterCollection tempPrinterCollection = new CPrinterCollection();
											tempPrinterCollection.Add(printer);
											printersData.AddPrinters(tempPrinterGroup,false);
											printersData.AddPrintersToGroup(tempPrinterCollection,groupName);
										}
									}
								}
							}
						}
						// The new models are appended to the supported list, so a later call finds
						// them in ht.
						if(tempNewPrinterGroupCollection.Count != 0)
						{
							CUATConfig config = new CUATConfig();
							config.AddSupportedPrinterModels(tempNewPrinterGroupCollection);
						}
					}
				}
				else
				{
					this.DiscoveryStatus = DISCOVERY_STATUS.DiscoveryFailure;
				}
				
			}
			catch(Exception)
			{
				this.DiscoveryStatus = DISCOVERY_STATUS.DiscoveryFailure;
			}				
			// Returns a DISCOVERY_STATUS value, not an enErrorCodes value. Exceptions never
			// escape; they become DiscoveryFailure.
			return (int)DiscoveryStatus;
		}
	}
}
