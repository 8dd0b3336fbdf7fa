/*
 * Discovers network printers over SNMP and groups them by model. It works either by probing host
 * numbers 1 to 254 under a three-octet prefix, or by asking a native helper to query whole
 * subnets. SearchPrinters picks the path from the configured discovery type. Both paths resolve
 * each device's model first by matching a truncated SysObjectID against the configured supported
 * models, then by an SNMP read of the device description. The results go into near-identical
 * grouping methods that key groups by model name and drop all-zero or repeated MAC addresses.
 * Helpers also report firewall state and the OS service pack, provide a thread-callable
 * per-address probe, and keep a process-wide reference counter.
 */
using System;


using System.Net;



using Obrefen.UAT.BusinessObjects;

using Obrefen.UAT.ServerCore;

using Obrefen.UAT.UATDataManager;

using System.Runtime.InteropServices;


using System.Text;

using System.Security.Principal;

using NETCONLib;








namespace Obrefen.UAT.ServerCore

{
    /// <summary>

    /// Description: Class that contains SNMP specific functionality.

    /// </summary>

    public class CSNMPSearch:CNetworkSearch
    {
        #region "Constants"
        //Oid to get the Printer model
        public const string productOID = "1.3.6.1.2.1.25.3.2.1.3.1";
        // Description OID for determining the printer model
        public string[] Queryoids = {"1.3.6.1.2.1.1.2.0", // SysObjectID OID
									"1.3.6.1.2.1.1.1.0",	// Description OID
									"1.3.6.1.2.1.1.5.0",	// PrinterName
                                    "1.3.6.1.2.1.2.2.1.6.1" // MACAddress
                                };

        /// <summary>
        /// Prefix removed from the front of a model string by GetPrinterModel; the trailing space
        /// is part of the match, so "Obrefen Model 42" becomes "Model 42" but "ObrefenModel 42" is
        /// left as is.
        /// </summary>
        public const string obrefen = "Obrefen ";
        #endregion "Constants"

        #region "Methods"
        /// <summary>
        /// Managed mirror of the Win32 OSVERSIONINFO structure; sequential layout keeps the fields
        /// in declaration order so GetVersionEx can fill them in place.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct OSVERSIONINFO
        {
            /// <summary>
            /// Must hold the marshalled size of this struct before the call; GetServicePack sets it
            /// with Marshal.SizeOf.
            /// </summary>
            public int dwOSVersionInfoSize;
            public int dwMajorVersion;
            public int dwMinorVersion;
            public int dwBuildNumber;
            public int dwPlatformId;

            /// <summary>
            /// Inline fixed buffer of 128 characters that receives the service-pack text, which is
            /// an empty string when none is installed.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
            public string szCSDVersion;
        }

        /// <summary>
        /// Platform call into kernel32 that fills the struct passed by reference.
        /// </summary>
        [DllImport("kernel32.Dll", EntryPoint = "GetVersionEx")]
        public static extern short GetVersionEx(ref OSVERSIONINFO o);

        /// <summary>
        /// Searches for printer and returns printer group collection based upon discovery type.
        /// </summary>        
        /// <returns>Returns Printer Group Collection after search</returns>
        public override CPrinterGroupCollection SearchPrinters()
        {
            int iCount;
            CUATConfig printerConfig = new CUATConfig();
            CPrinterGroupCollection sweepPrinterGroupCollection = new CPrinterGroupCollection();
            CPrinterCollection sweepPrinterCollection = new CPrinterCollection();

            // The discovery type is compared in lower case, so "Broadcast" or "BROADCAST" also
            // select the subnet query path; any other value, including an empty one, falls through
            // to the IP sweep.
            if (printerConfig.GetDiscoveryType().ToLower() == "broadcast")
            {
                return SearchPrintersByBroadcast();
            }
            else
            {
                // The sweep only returns printers that already passed the model filter in
                // DiscoverPrintersByMultiThreading; their model name still has to be resolved
                // against the configured supported list below.
                sweepPrinterCollection = SearchPrinterByIPSweep();
                CUATConfigFile.AppSettings.DiscoverySettings.SupportedPrinterModel[] supportedPrinterModel =
                                                    printerConfig.GetSupportedPrinterModels();

                if (sweepPrinterCollection.Count != 0)
                {
                    iCount = sweepPrinterCollection.Count;
                    for (int i = 0; i < iCount; i++)
                    {
                        string printerModel = null;
                        // Both SysObjectIDs are cut to their base form before comparing, so a
                        // device whose ID has extra arcs beyond the 13th dot still matches a
                        // configured entry for the same base. The first matching entry wins.
                        foreach (CUATConfigFile.AppSettings.DiscoverySettings.SupportedPrinterModel supportedModel in supportedPrinterModel)
                        {
                            if (GetBaseModelSysObjectID(sweepPrinterCollection[i].SysObjectID) == GetBaseModelSysObjectID(supportedModel.sysObjectID))
                            {
                                printerModel = supportedModel.modelName;
                                break;
                            }
                        }

                        // No configured entry matched, so the model is read from the device itself
                        // over SNMP; this costs one more network round trip per unmatched printer
                        // and yields null or an empty string on failure.
                        if (printerModel == null)
                        {
                            printerModel = GetPrinterModel(sweepPrinterCollection[i].IPAddress);
                        }

                        // Printers with no resolvable model are left out of the result rather than
                        // grouped under an empty name.
                        if (printerModel != null && printerModel != "")
                        {
                            AddSweepPrinterToCollection(sweepPrinterCollection[i], printerModel, ref sweepPrinterGroupCollection);
                        }
                    }
                }
            }
            // An empty group collection is returned when the sweep found nothing.
            return sweepPrinterGroupCollection;
        }

        /// <summary>
        /// Walks an address range host by host and returns every responding printer that passes the
        /// model filter. With only the broadcast address configured it derives the local prefix
        /// from the host's own addresses; otherwise it sweeps each configured scope. Each probe
        /// runs to completion before the next starts, so a full range means 254 sequential SNMP
        /// attempts per scope.
        /// </summary>
        public CPrinterCollection SearchPrinterByIPSweep()
        {
            DiscoveryStatus = DISCOVERY_STATUS.DiscoveryProgress;

            CPrinterCollection printerCollection = new CPrinterCollection();

            CUATConfig UATConfig = new CUATConfig();

            string[] scopeArray = UATConfig.GetDiscoveryScope();

            if (scopeArray.Length <= 1 && scopeArray[0] == "255.255.255.255")
            {
                string hostName = Dns.GetHostName();
                IPHostEntry ipHostEntry = Dns.GetHostEntry(hostName);

                IPAddress[] ipAddressArray = ipHostEntry.AddressList;
                string strLocalIPAddress = "";
                int iDotIndex = 0;
                foreach (IPAddress ipAddress in ipAddressArray)
                {
                    strLocalIPAddress = ipAddress.ToString();
                    iDotIndex = strLocalIPAddress.LastIndexOf('.');
                    if (iDotIndex != -1)
                    {
                        break;
                    }
                }

                // No dotted address was found on this host, so there is no prefix to sweep and the
                // search ends as a failure with an empty collection.
                if (iDotIndex == -1)
                {
                    discoveryStatus = DISCOVERY_STATUS.DiscoveryFailure;
                    return printerCollection;
                }
                strLocalIPAddress = strLocalIPAddress.Remove(iDotIndex + 1);
                if (strLocalIPAddress == "")
                {
                    discoveryStatus = DISCOVERY_STATUS.DiscoveryFailure;
                    return printerCollection;
                }

                // Host numbers 1 through 254 are probed; 0 and 255 are not tried.
                for (int i = 1; i < 255; i++)
                {
                    DiscoverPrintersByMultiThreading(strLocalIPAddress + i, printerCollection);
                }
            }
            else
            {
                foreach (string scope in scopeArray)
                {
                    // Broadcast entries mixed in with real scopes are skipped.
                    if (scope != "255.255.255.255")
                    {
                        string strIPAddress = scope;
                        strIPAddress = strIPAddress.Remove(strIPAddress.Length - 3, 3);
                        for (int i = 1; i < 255; i++)
                        {
                            DiscoverPrintersByMultiThreading(strIPAddress + i, printerCollection);
                        }
                    }
                }
            }

            // Reached after every probe has returned, so complete means the whole range was tried,
            // not that any printer was found.
            discoveryStatus = DISCOVERY_STATUS.DiscoveryComplete;
            return printerCollection;
        }

        /// <summary>
        /// Probes one address over SNMP and, if the device answers and its model passes the filter,
        /// appends it to the shared collection. Any exception, including one from an unreachable
        /// host, is swallowed so one bad address does not stop the sweep.
        /// </summary>
        public void DiscoverPrintersByMultiThreading(string IPAdress, CPrinterCollection printerCollection)
        {
            try
            {
                CUATConfig uatConfig = new CUATConfig();

                // The configured community name is read on every probe and passed as both
                // community arguments of the native call.
                string szReadCommunity = uatConfig.GetSNMPCommunityName();
                DiscoveryHelper.Printer prObj = new DiscoveryHelper.Printer();

                // GetPrinter properties
                if (DiscoveryHelper.InteropDoAddPrinterByIP(szReadCommunity, szReadCommunity, IPAdress, ref prObj))
                {
                    CPrinter printer = new CPrinter();
                    printer.IPAddress = IPAdress;
                    printer.SysObjectID = prObj.m_SysObjectId;
                    printer.PrinterModel = prObj.m_PrinterModel;
                    // Only the text before the first semicolon is kept as the model, e.g. "Model
                    // 42;extra" becomes "Model 42".
                    int index = printer.PrinterModel.IndexOf(';');
                    if (index >= 0)
                    {
                        printer.PrinterModel = printer.PrinterModel.Substring(0, index);
                    }
                    printer.PrinterName = prObj.m_Name;
                    printer.MacAddress = prObj.m_MacAddress;
                    //Search result filter
                    if ((printer.PrinterModel.ToUpper() == "OBREFEN WORKCENTRE C2424") || (printer.PrinterModel.IndexOf("Phaser") >= 0) || (printer.PrinterModel.Contains("ColorQube")))
                    {
                        // The collection is locked while adding so concurrent probes writing to
                        // the same collection do not interleave their adds.
                        lock (printerCollection)
                        {
                            //Add printer to SweepPrinterCollection
                            printerCollection.Add(printer);
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
        }
        
        /// <summary>
        /// Searches for printer through subnet.
        /// </summary>
        /// <returns>Returns Printer Group Collection after search</returns>
        public CPrinterGroupCollection SearchPrintersByBroadcast()
        {
            // iRet and cntPrinters are filled by the native queries: a negative iRet from the
            // local query means failure, and zero from a per-subnet query means that subnet gave
            // nothing.
            int iRet = 0;
            int cntPrinters = 0;
            CPrinterGroupCollection printerGroupCollection = new CPrinterGroupCollection();

            CUATConfig UATConfig = new CUATConfig();
            DiscoveryStatus = DISCOVERY_STATUS.DiscoveryProgress;

            CUATConfigFile.AppSettings.DiscoverySettings.SupportedPrinterModel[] supportedPrinterModel =
                                                            UATConfig.GetSupportedPrinterModels();

            // The inherited subnet list decides the path: with no entries, or only the broadcast
            // address, the native helper queries the local subnet; otherwise each listed subnet is
            // queried on its own.
            if (subNetList.Count == 0 || (subNetList.Count == 1 && subNetList[0] == "255.255.255.255"))
            {
                //search printers on local subnet
                DiscoveryHelper.Printer[] prObject = null;
                iRet = DiscoveryHelper.InteropQueryLocalSubnet(UATConfig.GetSNMPCommunityName(), out prObject, out cntPrinters);

                // A negative return aborts with failure and an empty collection; otherwise
                // cntPrinters gives how many entries of prObject to read.
                if (iRet < 0)
                {
                    DiscoveryStatus = DISCOVERY_STATUS.DiscoveryFailure;
                    return printerGroupCollection;
                }

                for (int j = 0; j < cntPrinters; j++)
                {
                    string printerModel = null;
                    foreach (CUATConfigFile.AppSettings.DiscoverySettings.SupportedPrinterModel supportedModel in supportedPrinterModel)
                    {
                        if (GetBaseModelSysObjectID(prObject[j].m_SysObjectId) == GetBaseModelSysObjectID(supportedModel.sysObjectID))
                        {
                            printerModel = supportedModel.modelName;
                            break;
                        }
                    }

                    if (printerModel == null)
                    {
                        printerModel = GetPrinterModel(prObject[j].m_IPAddress);
                    }

                    if (printerModel != null && printerModel != "")
                    {
                        // A printer that reports no name is named after its resolved model so it
                        // still carries a label.
                        if (prObject[j].m_Name == "")
                        {
                            prObject[j].m_Name = printerModel;
                        }
                        AddDiscoveredPrinterToCollection(prObject[j], printerModel, ref printerGroupCollection);
                    }
                }
            }
            else   
            {
                // Position of the current entry in subNetList, counting skipped broadcast entries
                // too, so it can be compared with Count - 1 to detect the last subnet.
                int ul_index = -1;

                //search each subnet            
                foreach (string subnet in subNetList)
                {
                    ul_index++;

                    if (subnet == "255.255.255.255")
                        continue;

                    DiscoveryHelper.Printer_Struct[] pList;
                    iRet = DiscoveryHelper.InteropQuerySubnet(subnet, "255.255.255.255", out pList, out cntPrinters);

                    if (iRet == 0)
                    {
                        // Failure is reported only when the last listed subnet returns nothing and
                        // no earlier subnet produced a group; e.g. with three subnets where only
                        // the second finds a printer, the search still completes normally.
                        if (ul_index == subNetList.Count - 1 && printerGroupCollection.Count == 0)
                        {
                            DiscoveryStatus = DISCOVERY_STATUS.DiscoveryFailure;
                            return printerGroupCollection;
                        }

                        continue;
                    }

                    for (int j = 0; j < cntPrinters; j++)
                    {
                        string modelName = null;

                        foreach (CUATConfigFile.AppSettings.DiscoverySettings.SupportedPrinterModel supportedModel in supportedPrinterModel)
                        {
                            if (GetBaseModelSysObjectID(pList[j].m_SysObjectId) == GetBaseModelSysObjectID(supportedModel.sysObjectID))
                            {
                                modelName = supportedModel.modelName;
                                break;
                            }
                        }

                        if (modelName == null)
                        {
                            modelName = GetPrinterModel(pList[j].m_IPAddress);
                        }

                        if (modelName != null && modelName != "")
                        {
                            // Per-subnet queries return Printer_Struct rather than Printer, so
                            // they go through the _NetworkUtil variant of the grouping logic.
                            AddDiscoveredPrinterToCollection_NetworkUtil(pList[j], modelName, ref printerGroupCollection);
                        }
                    }
                }

                DiscoveryStatus = DISCOVERY_STATUS.DiscoveryProgress;
            }

            // Both branches end here when not aborted early, marking discovery complete even if no
            // printer was grouped.
            DiscoveryStatus = DISCOVERY_STATUS.DiscoveryComplete;
            return printerGroupCollection;
        }


        /// <summary>
        /// Adds the printer obtained from printer sweep to printer group collection 
        /// </summary>
        /// <param name="printer">Printer obtained from the discovery process</param>
        /// <param name="printerGroupCollection">Printer group collection</param>
        public void AddSweepPrinterToCollection(CPrinter printer, string printerModel, ref CPrinterGroupCollection printerGroupCollection)
        {
            // Groups a swept printer under its model name, creating the group if needed. The four
            // grouping methods share the same rules: an empty model falls back to the base
            // SysObjectID, printers with an all-zero MAC are never added, and a MAC already
            // present in any group blocks a second add.
            CPrinter printerTemp;	//Temperory object to store printer properties
            CPrinterGroup printerGroup;
            bool found = false;
            int i = 0;

            // The base SysObjectID becomes the group name, and can itself be empty if the ID is
            // null or empty.
            if (printerModel == null || printerModel == "")
            {
                printerModel = GetBaseModelSysObjectID(printer.SysObjectID);
            }

            //To determine if the printer group already contains the printer model obtained
            foreach (CPrinterGroup gp in printerGroupCollection)
            {
                // i ends as the index of the first group whose name equals the model exactly; when
                // none matches, i equals the group count and is not used.
                if (gp.GroupName == printerModel)
                {
                    found = true;
                    break;
                }
                i++;
            }

            if (found == true)	//If printer group contains the printer model
            {
                printerTemp = new CPrinter();

                // An all-zero MAC means the device gave no usable address; such printers are
                // dropped, because the MAC is the key used to detect duplicates.
                if (printer.MacAddress != "00:00:00:00:00:00")//And it has a valid mac address
                {
                    printerTemp.MacAddress = printer.MacAddress;
                    printerTemp.IPAddress = printer.IPAddress;
                    printerTemp.PrinterName = printer.PrinterName;
                    printerTemp.PrinterModel = printerModel;
                    printerTemp.SysObjectID = printer.SysObjectID;

                    //To determine if that printer is not already added to that printer group
                    bool preadded = false;
                    // Every group is scanned, not just the matching one, so a MAC appears at most
                    // once in the whole collection; the inner break leaves only the inner loop,
                    // but preadded stays true.
                    foreach (CPrinterGroup gp in printerGroupCollection)
                    {
                        foreach (CPrinter gppr in gp.printerCollection)
                        {
                            if (gppr.MacAddress == printerTemp.MacAddress)
                            {
                                preadded = true;
                                break;
                            }
                        }
                    }
                    if (!preadded)
                    {
                        printerGroupCollection[i].printerCollection.Add(printerTemp);
                    }
                }
            }
            // Printer group not available for this printer so add a new printer group
            else
            {
                if (printer.MacAddress != "00:00:00:00:00:00")
                {
                    printerGroup = new CPrinterGroup();
                    printerTemp = new CPrinter();

                    printerGroup.GroupName = printerModel;
                    // Group IDs are the model name with a "P" in front, e.g. model "Model 42"
                    // gives "PModel 42".
                    printerGroup.GroupID = "P" + printerGroup.GroupName;
                    printerGroup.IsModelGroup = true;

                    printerTemp.MacAddress = printer.MacAddress;
                    printerTemp.IPAddress = printer.IPAddress;
                    printerTemp.PrinterName = printer.PrinterName;
                    printerTemp.PrinterModel = printerModel;
                    printerTemp.SysObjectID = printer.SysObjectID;

                    //To determine if that printer is not already added to that printer group
                    bool preadded = false;
                    foreach (CPrinterGroup gp in printerGroupCollection)
                    {
                        foreach (CPrinter gppr in gp.printerCollection)
                        {
                            if (gppr.MacAddress == printerTemp.MacAddress)
                            {
                                preadded = true;
                                break;
                            }
                        }
                    }
                    // The new group is added only together with its first printer, so no empty
                    // group is left in the collection when the MAC is already taken.
                    if (!preadded)
                    {
                        printerGroup.printerCollection.Add(printerTemp);
                        printerGroupCollection.Add(printerGroup);
                    }
                }
            }
        }

        /// <summary>
        /// Adds discovered printer to the printer group collection
        /// </summary>
        /// <param name="prnObj">DiscoveryHelper.Printer object</param>
        /// <param name="printerGroupCollection">CPrinterGroupCollection (from BusinessObjects)</param>
        private void AddDiscoveredPrinterToCollection(DiscoveryHelper.Printer prnObj, string printerModel, ref CPrinterGroupCollection printerGroupCollection)
        {
            // Same grouping rules as AddSweepPrinterToCollection, applied to a Printer returned by
            // the local-subnet query, whose fields carry an m_ prefix.
            CPrinter printer;
            CPrinterGroup printerGroup;
            bool found = false;
            int i = 0;

            if (printerModel == null || printerModel == "")
            {
                // An empty model falls back to the truncated SysObjectID, e.g. an ID with 15 arcs
                // becomes its first 13 arcs.
                printerModel = GetBaseModelSysObjectID(prnObj.m_SysObjectId);
            }

            foreach (CPrinterGroup gp in printerGroupCollection)
            {
                if (gp.GroupName == printerModel)
                {
                    found = true;
                    break;
                }
                i++;
            }

            if (found == true)
            {
                printer = new CPrinter();
                // printer.MacAddress != "00:00:00:00:00:00" is added to avoid empty mac

                // Otherwise multiple printers with mac "00:00:00:00:00:00" will overwrite in 

                // the same records in SQL table, printerGroupCollection contains only one 

                // copy of those printers.

                if (prnObj.m_MacAddress != "00:00:00:00:00:00")
                {
                    printer.MacAddress = prnObj.m_MacAddress;
                    printer.IPAddress = prnObj.m_IPAddress;
                    printer.PrinterName = prnObj.m_Name;
                    printer.PrinterModel = printerModel;
                    printer.SysObjectID = prnObj.m_SysObjectId;

                    bool preadded = false;
                    // a new device may boot with a mac already taken by another 
                    // printer somewhere else
                    foreach (CPrinterGroup gp in printerGroupCollection)
                    {
                        foreach (CPrinter gppr in gp.printerCollection)
                        {
                            if (gppr.MacAddress == printer.MacAddress)
                            {
                                preadded = true;
                                break;
                            }
                        }
                    }

                    if (!preadded)
                    {
                        // i still points at the group found above, because the collection has not
                        // changed between that search and this add.
                        printerGroupCollection[i].printerCollection.Add(printer);
                    }
                }

            }
            else
            {
                if (prnObj.m_MacAddress != "00:00:00:00:00:00")
                {
                    printerGroup = new CPrinterGroup();
                    printer = new CPrinter();

                    printerGroup.GroupName = printerModel;
                    printerGroup.GroupID = "P" + printerGroup.GroupName;
                    printerGroup.IsModelGroup = true;

                    printer.MacAddress = prnObj.m_MacAddress;
                    printer.IPAddress = prnObj.m_IPAddress;
                    printer.PrinterName = prnObj.m_Name;
                    printer.PrinterModel = printerModel;
                    printer.SysObjectID = prnObj.m_SysObjectId;

                    bool preadded = false;
                    // a new device may boot with a mac already taken by another 
                    // printer somewhere else
                    foreach (CPrinterGroup gp in printerGroupCollection)
                    {
                        foreach (CPrinter gppr in gp.printerCollection)
                        {
                            if (gppr.MacAddress == printer.MacAddress)
                            {
                                preadded = true;
                                break;
                            }
                        }
                    }

                    if (!preadded)
                    {
                        printerGroup.printerCollection.Add(printer);
                        printerGroupCollection.Add(printerGroup);
                    }
                }
            }
        }

        /// <summary>
        /// Adds discovered printer to the printer group collection
        /// </summary>
        /// <param name="prnObj">DiscoveryHelper.Printer_Struct object</param>
        /// <param name="printerGroupCollection">CPrinterGroupCollection (from BusinessObjects)</param>
        private void AddDiscoveredPrinterToCollection_NetworkUtil(DiscoveryHelper.Printer_Struct prnObj, string printerModel, ref CPrinterGroupCollection printerGroupCollection)
        {
            // Same grouping rules again, for Printer_Struct results from per-subnet queries.
            CPrinter printer;
            CPrinterGroup printerGroup;
            bool found = false;
            int i = 0;

            if (printerModel == null || printerModel == "")
            {
                printerModel = GetBaseModelSysObjectID(prnObj.m_SysObjectId);
            }

            //check if the printer group already exists
            foreach (CPrinterGroup gp in printerGroupCollection)
            {
                if (gp.GroupName == printerModel)
                {
                    found = true;
                    break;
                }
                i++;
            }

            if (found == true)
            {
                printer = new CPrinter();

                // printer.MacAddress != "00:00:00:00:00:00" is added to avoid empty mac
                // Otherwise multiple printers with mac "00:00:00:00:00:00" will overwrite in 
                // the same records in SQL table, printerGroupCollection contains only one 
                // copy of those printers.
                if (prnObj.m_MacAddress != "00:00:00:00:00:00")
                {
                    printer.MacAddress = prnObj.m_MacAddress;
                    printer.IPAddress = prnObj.m_IPAddress;
                    printer.PrinterName = prnObj.m_Name;
                    printer.PrinterModel = printerModel;
                    printer.SysObjectID = prnObj.m_SysObjectId;

                    bool preadded = false;
                    // a new device may boot with a mac already taken by another 
                    // printer somewhere else
                    foreach (CPrinterGroup gp in printerGroupCollection)
                    {
                        foreach (CPrinter gppr in gp.printerCollection)
                        {
                            if (gppr.MacAddress == printer.MacAddress)
                            {
                                preadded = true;
                                break;
                            }
                        }
                    }

                    if (!preadded)
                    {
                        // Index i can be reused here because nothing was added between finding the
                        // group and this add.
                        printerGroupCollection[i].printerCollection.Add(printer);
                    }
                }
            }
            else
            {
                if (prnObj.m_MacAddress != "00:00:00:00:00:00")
                {
                    printerGroup = new CPrinterGroup();
                    printer = new CPrinter();

                    printerGroup.GroupName = printerModel;
                    printerGroup.GroupID = "P" + printerGroup.GroupName;
                    printerGroup.IsModelGroup = true;

                    printer.MacAddress = prnObj.m_MacAddress;
                    printer.IPAddress = prnObj.m_IPAddress;
                    printer.PrinterName = prnObj.m_Name;
                    printer.PrinterModel = printerModel;
                    printer.SysObjectID = prnObj.m_SysObjectId;

                    bool preadded = false;
                    // a new device may boot with a mac already taken by another 
                    // printer somewhere else
                    foreach (CPrinterGroup gp in printerGroupCollection)
                    {
                        foreach (CPrinter gppr in gp.printerCollection)
                        {
                            if (gppr.MacAddress == printer.MacAddress)
                            {
                                preadded = true;
                                break;
                            }
                        }
                    }

                    if (!preadded)
                    {
                        printerGroup.printerCollection.Add(printer);
                        printerGroupCollection.Add(printerGroup);
                    }
                }
            }
        }
        //Public method to be called fromoutside
        public void AddPrinterInformationToCollection(CPrinter prnObj, string printerModel, ref CPrinterGroupCollection printerGroupCollection)
        {
            // Public entry point applying the same grouping rules to a CPrinter built elsewhere;
            // the caller's object is not stored, its fields are copied into a new CPrinter whose
            // model is the resolved model name.
            CPrinter printer;
            CPrinterGroup printerGroup;
            bool found = false;
            int i = 0;

            if (printerModel == null || printerModel == "")
            {
                printerModel = GetBaseModelSysObjectID(prnObj.SysObjectID);
            }

            //check if the printer group already exists
            foreach (CPrinterGroup gp in printerGroupCollection)
            {
                if (gp.GroupName == printerModel)
                {
                    found = true;
                    break;
                }
                i++;
            }

            if (found == true)
            {
                printer = new CPrinter();

                // printer.MacAddress != "00:00:00:00:00:00" is added to avoid empty mac
                // Otherwise multiple printers with mac "00:00:00:00:00:00" will overwrite in 
                // the same records in SQL table, printerGroupCollection contains only one 
                // copy of those printers.
                if (prnObj.MacAddress != "00:00:00:00:00:00")
                {
                    printer.MacAddress = prnObj.MacAddress;
                    printer.IPAddress = prnObj.IPAddress;
                    printer.PrinterName = prnObj.PrinterName;
                    printer.PrinterModel = printerModel;
                    printer.SysObjectID = prnObj.SysObjectID;

                    bool preadded = false;
                    // a new device may boot with a mac already taken by another 
                    // printer somewhere else
                    foreach (CPrinterGroup gp in printerGroupCollection)
                    {
                        foreach (CPrinter gppr in gp.printerCollection)
                        {
                            if (gppr.MacAddress == printer.MacAddress)
                            {
                                preadded = true;
                                break;
                            }
                        }
                    }

                    if (!preadded)
                    {
                        printerGroupCollection[i].printerCollection.Add(printer);
                    }
                }
            }
            else
            {
                if (prnObj.MacAddress != "00:00:00:00:00:00")
                {
                    printerGroup = new CPrinterGroup();
                    printer = new CPrinter();

                    printerGroup.GroupName = printerModel;
                    printerGroup.GroupID = "P" + printerGroup.GroupName;
                    printerGroup.IsModelGroup = true;

                    printer.MacAddress = prnObj.MacAddress;
                    printer.IPAddress = prnObj.IPAddress;
                    printer.PrinterName = prnObj.PrinterName;
                    printer.PrinterModel = printerModel;
                    printer.SysObjectID = prnObj.SysObjectID;

                    bool preadded = false;
                    // a new device may boot with a mac already taken by another 
                    // printer somewhere else
                    foreach (CPrinterGroup gp in printerGroupCollection)
                    {
                        foreach (CPrinter gppr in gp.printerCollection)
                        {
                            if (gppr.MacAddress == printer.MacAddress)
                            {
                                preadded = true;
                                break;
                            }
                        }
                    }

                    if (!preadded)
                    {
                        printerGroup.printerCollection.Add(printer);
                        printerGroupCollection.Add(printerGroup);
                    }
                }
            }
        }

        /// <summary>
        /// Cuts a SysObjectID back to the text before its 13th dot, that is its first 13 arcs, so
        /// variants of one base model compare equal. IDs with 12 or fewer dots come back unchanged,
        /// and null or empty input gives an empty string.
        /// </summary>
        public static string GetBaseModelSysObjectID(string sysObjectID)
        {
            if (sysObjectID != null && sysObjectID != "")
            {
                string received = sysObjectID;
                string baseModel = "";
                int dotCount = 0;
                int base_model_start_dot = 0;

                // The last character is not examined, so a trailing dot does not count; the index
                // of the 13th dot is remembered while counting goes on to the end.
                for (int i = 0; i < received.Length - 1; i++)
                {
                    if ((received[i]).Equals('.'))
                    {
                        dotCount++;
                        if (dotCount == 13)
                        {
                            base_model_start_dot = i;
                        }
                    }
                }
                //if there are less than 13 dots in the received sys object id then it has no model information and is home page only printer
                if (dotCount <= 12)
                {
                    // e.g. "1.3.6.1.4.1.1.2.3" has 8 dots and is returned as is.
                    return sysObjectID;
                }
                else if (base_model_start_dot <= 0)
                {
                    return "";
                }

                if (dotCount >= 13)
                {
                    // Worked case: "1.3.6.1.4.1.1.2.3.4.5.6.7.8.9" has 14 dots; the 13th sits
                    // before the 8, so the result is "1.3.6.1.4.1.1.2.3.4.5.6.7".
                    baseModel = received.Substring(0, base_model_start_dot);
                    return baseModel;
                }
            }
            return "";
        }

        /// <summary>
        /// Reads the device description OID from one printer and turns it into a short model name:
        /// the text before the first semicolon, minus any trailing run of letters, minus a leading
        /// "Obrefen ". Returns null when the read fails, when the value is not a non-empty string,
        /// or when anything throws; returns an empty string when the description has no semicolon.
        /// </summary>
        public string GetPrinterModel(string printerIP)
        {
            try
            {
                CUATConfig uatConfig = new CUATConfig();
                string szReadCommunity = uatConfig.GetSNMPCommunityName();
                // The builder starts out holding the OID to read, with capacity OID_MAX, and is
                // passed by reference to the native call.
                StringBuilder szValue = new StringBuilder(productOID, DiscoveryHelper.OID_MAX);
                DiscoveryHelper.SNMPDataType snmpDataType = new DiscoveryHelper.SNMPDataType();
                
                if (DiscoveryHelper.InteropDoGetOneOID(szReadCommunity, szReadCommunity, printerIP, ref szValue, out snmpDataType))
                {
                    // Only a non-empty string value is accepted; any other SNMP type gives null,
                    // so the caller skips the printer.
                    if (snmpDataType.m_type != DiscoveryHelper.SNMPDATATYPE_STRING || snmpDataType.m_length == 0)
                        return null;

                    string printerModel = "";
                    string description = snmpDataType.m_Data;
                    // Without a semicolon printerModel stays empty and the method ends up
                    // returning an empty string.
                    int index = description.IndexOf(';');
                    if (index >= 0)
                    {
                        printerModel = description.Substring(0, index);
                    }

                    int count = 0;
                    // Counts trailing letters back from the end but stops before index 0, so the
                    // first character is always kept; e.g. "Obrefen Model 42X" loses "X" and
                    // becomes "Obrefen Model 42".
                    for (int i = printerModel.Length - 1; i > 0; i--)
                    {
                        if (!char.IsLetter(printerModel[i]))
                            break;
                        count++;
                    }
                    // A model ending in a word is cut back to the space before it: "Obrefen
                    // Series" becomes "Obrefen ", which the prefix step below turns into an empty
                    // string.
                    printerModel = printerModel.Substring(0, printerModel.Length - count);

                    // e.g. "Obrefen Model 42" becomes "Model 42" here.
                    if (printerModel.StartsWith(obrefen))
                    {
                        printerModel = printerModel.Substring(obrefen.Length);
                    }

                    return printerModel;
                }

                return null;
            }
            catch(Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Returns 1 when any network connection's sharing configuration reports the Internet
        /// connection firewall enabled, 0 when none does or the connection list is null, and -1 if
        /// the COM calls throw.
        /// </summary>
        public static int IsICFEnabled()
        {
            int iResult;
            try
            {
                NetSharingManager m_xNetSharingManager = new NetSharingManager();
                INetSharingEveryConnectionCollection m_xNetSharingEveryConnectionCollection = m_xNetSharingManager.EnumEveryConnection;

                if (m_xNetSharingEveryConnectionCollection != null)
                {
                    // Stops at the first connection with the firewall on; connections without a
                    // sharing configuration are passed over.
                    foreach (INetConnection conn in m_xNetSharingEveryConnectionCollection)
                    {
                        INetSharingConfiguration m_NetSharingConfiguration = m_xNetSharingManager.get_INetSharingConfigurationForINetConnection(conn);
                        if (m_NetSharingConfiguration != null)
                        {
                            if (m_NetSharingConfiguration.InternetFirewallEnabled)
                            {
                                iResult = 1;
                                return iResult;
                            }
                        }
                    }
                }
                iResult = 0;
            }
            catch(Exception)
            {
                iResult = -1;
            }
            return (iResult);
        }

        /// <summary>
        /// Reports the service pack level on Windows XP, and OtherOS on every other version.
        /// </summary>
        public static XP_SERVICE_PACK GetServicePack()
        {
            OSVERSIONINFO osInfo = new OSVERSIONINFO();
            // The size field must be set before calling GetVersionEx, which reads it to know which
            // structure layout it was given.
            osInfo.dwOSVersionInfoSize = Marshal.SizeOf(typeof(OSVERSIONINFO));
            GetVersionEx(ref osInfo);

            // Major version 5 with minor version 1 identifies Windows XP; any other version goes
            // straight to OtherOS.
            if (((osInfo.dwMajorVersion == 5) && (osInfo.dwMinorVersion == 1)))
            {
                // The service-pack text is matched exactly: empty means none, the two known
                // strings map to their levels, and any other text, such as a later pack, maps to
                // ServicePackAbove2.
                switch (osInfo.szCSDVersion)
                {
                    case "":
                        return XP_SERVICE_PACK.Nothing;
                    case "Service Pack 1":
                        return XP_SERVICE_PACK.ServicePack1;
                    case "Service Pack 2":
                        return XP_SERVICE_PACK.ServicePack2;
                    default:
                        return XP_SERVICE_PACK.ServicePackAbove2;
                }
            }
            else
            {
                return XP_SERVICE_PACK.OtherOS;
            }
        }

        #endregion

    }

    #region "Discovery_by_threads"
    /// <summary>
    /// Per-address SNMP probe meant to run on its own thread. The constructor captures the address
    /// and the shared collection, and DiscoverPrintersByMultiThreading adds a filtered match to
    /// that collection under a lock. Unlike the CSNMPSearch method of the same name, it retries a
    /// failed address with an IPv6 zone ID appended.
    /// </summary>
    public class DiscoveryByMultiThreading
    {
        //Memvar- used to store IPAdress
        private string IPAdress;

        //Memvar- used to store PrinterCollection
        private CPrinterCollection printerCollection;

        //Memvar- Used to store Queryoid

        private CUATConfig uatConfig = new CUATConfig();

        public string[] Qoids= {"1.3.6.1.2.1.1.2.0", // SysObjectID OID
									"1.3.6.1.2.1.1.1.0",	// Description OID
									"1.3.6.1.2.1.1.5.0",	// PrinterName
                                    "1.3.6.1.2.1.2.2.1.6.1" // MACAddress
                                };

        /// <summary>
        /// Leaves the address and target collection unset; the two-argument constructor is the one
        /// that supplies them.
        /// </summary>
        public DiscoveryByMultiThreading()
        {
        }
        /// <summary>
        /// Several instances may share one collection, which is why the add below locks on it.
        /// </summary>
        public DiscoveryByMultiThreading(string IPAdress, CPrinterCollection printerCollection)
        {
            this.IPAdress = IPAdress;
            this.printerCollection = printerCollection;
        }

        public void DiscoverPrintersByMultiThreading()
        {
            try
            {
                //Get the Read Community name
                string szReadCommunity = uatConfig.GetSNMPCommunityName();
                DiscoveryHelper.Printer prObj = new DiscoveryHelper.Printer();

                //Get printer properties
                if (!DiscoveryHelper.InteropDoAddPrinterByIP(szReadCommunity, szReadCommunity, IPAdress, ref prObj))
                {
                    string oriIP, ipAddress;
                    DiscoveryHelper.GetIPAddresses(IPAdress, out oriIP, out ipAddress);
                    
                    // An empty parsed address is treated as invalid and the probe ends without
                    // adding anything.
                    if (ipAddress != "")
                    {
                        //check ipv6 short address
                        int i = ipAddress.LastIndexOf('%');
                        // An address that already has a % zone suffix gets no retry.
                        if (i != -1)
                        {
                            return;
                        }

                        string zoneId = "";
                        // The retry appends whatever zone ID text the helper returns directly to
                        // the address; if no zone ID is available or the retry also fails, the
                        // address is given up.
                        if (DiscoveryHelper.GetIPv6ZoneID(out zoneId))
                        {
                            string inputIP = IPAdress + zoneId;

                            if (!DiscoveryHelper.InteropDoAddPrinterByIP(szReadCommunity, szReadCommunity, inputIP, ref prObj))
                            {
                                return;
                            }
                        }
                        else
                        {
                            return;
                        }
                    }
                    else
                    {
                        //Invalid
                        return;
                    }
                }

                CPrinter printer = new CPrinter();

                // The stored IP is the address as given, without any zone ID appended for the
                // retry.
                printer.IPAddress = IPAdress;
                printer.SysObjectID = prObj.m_SysObjectId;
                printer.PrinterModel = prObj.m_PrinterModel;
                int index = printer.PrinterModel.IndexOf(';');
                if (index >= 0)
                {
                    printer.PrinterModel = printer.PrinterModel.Substring(0, index);
                }

                printer.PrinterName = prObj.m_Name;
                printer.MacAddress = prObj.m_MacAddress;
                //Search result filter

                if ((printer.PrinterModel.ToUpper() == "OBREFEN WORKCENTRE C2424") || (printer.PrinterModel.IndexOf("Phaser") >= 0) || (printer.PrinterModel.Contains("ColorQube")))
                {
                    // Only devices that pass the same model filter as the sweep reach this point;
                    // the lock keeps concurrent probes from interleaving their adds.
                    lock (printerCollection)
                    {
                        //Add printer to SweepPrinterCollection
                        printerCollection.Add(printer);
                    }

                }
            }
            catch(Exception)
            {
            }
        }
    }
    #endregion "Discovery_by_threads"

    /// <summary>
    /// Process-wide reference counter: every instance reads and changes the same static value, with
    /// access serialised by a lock on the CRefManager type.
    /// </summary>
    public class CRefManager
    {
        public static int referenceCount = 0;
        
        /// <summary>
        /// rType selects the action: 0 returns the current count, 1 increments and 2 decrements
        /// (both returning 0), and any other value returns -1 without changing the count.
        /// </summary>
        public int GetReferenceCount(int rType)
        {
            lock (typeof(CRefManager))
            {
                switch (rType)
                {
                    case 0:
                        return referenceCount;
                    case 1:
                        referenceCount++;
                        return 0;
                    case 2:
                        referenceCount--;
                        return 0;
                    default:
                        return -1;
                }
            }
        }

        /// <summary>
        /// Overwrites the count under the same lock, e.g. to reset it to 0.
        /// </summary>
        public void SetReferenceCount(int rval)
        {
            lock (typeof(CRefManager))
                referenceCount = rval;
        }
    }
}
