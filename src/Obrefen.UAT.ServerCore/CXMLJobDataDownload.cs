/*
 * Fetches a printer's XML job accounting log over HTTP and turns each print job in it into a
 * CDownloadedJobRecord. The constructor loads the file name, every XPath expression and every
 * consumable name from the assembly's resources, so later code depends on it having run.
 * DownloadJobRecords follows the same IPv4, then IPv6, then IPv6-with-zone-ID order and saves an
 * .xml file in the current directory. Parse registers the root element's namespaces, reads the
 * record count, walks every job node and passes each print job to FillJobRecord, which fills the
 * record's properties by querying XPath expressions against that node. Parse returns null on any
 * error, and a job whose values fail to convert is dropped.
 */
using System;
using System.Reflection;
using System.IO;
using System.Net;
using System.Resources;
using System.Globalization;
using System.Xml;
using System.Xml.XPath;
using Obrefen.UAT.BusinessObjects;
using Obrefen.UAT.UATDataManager;

namespace Obrefen.UAT.ServerCore
{
	/// <summary>
	/// This is class to get, parse the CXmlJobAccountingFiles (DAT files)
	/// </summary>
	internal class CXMLJobDataDownload : CJobDataDownload
	{
        #region Constructor
        /// <summary>
        /// Get required values from resource file
        /// </summary>
        public CXMLJobDataDownload()
        {
            // All XPath expressions and consumable names come from this resource set, so a change
            // in the device's XML layout is handled by editing resources rather than code.
            ResourceManager rmUATJobAccountLib = new ResourceManager("Obrefen.UAT.ServerCore.UATServerCore",
                System.Reflection.Assembly.GetExecutingAssembly());

            //get dat file name from UATServerCore.resx file
            this.xmlFileName = rmUATJobAccountLib.GetString("XML_FILE_NAME");
            
            // Compiled against each job node in FillJobRecord.
            this.xpathModelName = rmUATJobAccountLib.GetString("XML_MODEL_NAME");

            // Of these expressions, only xpathNoOfRecords and xpathJobRecord are run against the
            // document root; the job-level ones are run against a single job node, xpathMediaType
            // and xpathCustomMediaType against the media node, and xpathConsumableName and
            // xpathConsumableUsage against a consumable node.
            this.xpathJobRecord = rmUATJobAccountLib.GetString("XPATH_JOB_RECORD");
            this.xpathJobType = rmUATJobAccountLib.GetString("XPATH_JOB_TYPE");
            this.xpathNoOfRecords = rmUATJobAccountLib.GetString("XPATH_NO_OF_RECORDS");
            this.xpathJobIndex = rmUATJobAccountLib.GetString("XPATH_JOBINDEX");
            this.xpathDocName = rmUATJobAccountLib.GetString("XPATH_DOC_NAME");
            this.xpathProtocol = rmUATJobAccountLib.GetString("XPATH_PROTOCOL");
            this.xpathMediaSize = rmUATJobAccountLib.GetString("XPATH_MEDIA_SIZE");
            this.xpathMediaAttributes = rmUATJobAccountLib.GetString("XPATH_MEDIA");
            this.xpathMediaType = rmUATJobAccountLib.GetString("XPATH_MEDIATYPE");
            this.xpathCustomMediaType = rmUATJobAccountLib.GetString("XPATH_CUSTOMMEDIA");
            this.xpathConsumableName = rmUATJobAccountLib.GetString("XPATH_CONSUMABLE_NAME");
            this.xpathConsumableUsage = rmUATJobAccountLib.GetString("XPATH_CONSUMABLE_USAGE");
            this.xpathStartTime = rmUATJobAccountLib.GetString("XPATH_START_TIME");
            this.xpathEndTime = rmUATJobAccountLib.GetString("XPATH_END_TIME");
            this.xpathDuration = rmUATJobAccountLib.GetString("XPATH_DURATION");
            this.xpathOrigin = rmUATJobAccountLib.GetString("XPATH_ORIGIN");
            this.xpathSidesPrinted = rmUATJobAccountLib.GetString("XPATH_SIDES_PRINTED");
            this.xpathSheetsPrinted = rmUATJobAccountLib.GetString("XPATH_SHEETS_PRINTED");
            this.xpathJobOwner = rmUATJobAccountLib.GetString("XPATH_JOB_OWNER");
            this.xpathConsumable = rmUATJobAccountLib.GetString("XPATH_CONSUMABLE");
            this.xpathExtenedJobAttr = rmUATJobAccountLib.GetString("XPATH_EXTENDED_JOBATTR");
            this.xpathConsumableSize = rmUATJobAccountLib.GetString("XPATH_CONSUMABLE_SIZE");
            this.xpathConsumableUsed = rmUATJobAccountLib.GetString("XPATH_CONSUMABLE_USED");
            // Compared without regard to case against each job's type; only jobs that match become
            // records.
            this.jobTypePrint = rmUATJobAccountLib.GetString("JOB_TYPE_PRINT");

            this.xmlCyanName = rmUATJobAccountLib.GetString("XML_CYAN_NAME");
            this.xmlMagentaName = rmUATJobAccountLib.GetString("XML_MAGENTA_NAME");
            this.xmlYellowName = rmUATJobAccountLib.GetString("XML_YELLOW_NAME");
            this.xmlBlackName = rmUATJobAccountLib.GetString("XML_BLACK_NAME");
            this.xmlMaintKitName = rmUATJobAccountLib.GetString("XML_MAINT_KIT_NAME");

            // Each standard name and its plain counterpart both go into the same Std property;
            // each high-capacity name goes into its HiCap or Ext property.
            this.consumableStdCyan = rmUATJobAccountLib.GetString("XML_STD_CYAN_NAME");
            this.consumableStdMagenta = rmUATJobAccountLib.GetString("XML_STD_MAGENTA_NAME");
            this.consumableStdYellow = rmUATJobAccountLib.GetString("XML_STD_YELLOW_NAME");
            this.consumableStdBlack = rmUATJobAccountLib.GetString("XML_STD_BLACK_NAME");
            this.consumableStdMaintKit = rmUATJobAccountLib.GetString("XML_STD_MAINTKIT_NAME");
            this.consumableHiCapCyan = rmUATJobAccountLib.GetString("XML_HICAP_CYAN_NAME");
            this.consumableHiCapMagenta = rmUATJobAccountLib.GetString("XML_HICAP_MAGENTA_NAME");
            this.consumableHiCapYellow = rmUATJobAccountLib.GetString("XML_HICAP_YELLOW_NAME");
            this.consumableHiCapBlack = rmUATJobAccountLib.GetString("XML_HICAP_BLACK_NAME");
            this.consumableHiCapMaintKit = rmUATJobAccountLib.GetString("XML_EXT_MAINTKIT_NAME");
            this.consumableCyan = rmUATJobAccountLib.GetString("CONSUMABLE_CYAN_NAME");
            this.consumableMagenta = rmUATJobAccountLib.GetString("CONSUMABLE_MAGENTA_NAME");
            this.consumableYellow = rmUATJobAccountLib.GetString("CONSUMABLE_YELLOW_NAME");
            this.consumableBlack = rmUATJobAccountLib.GetString("CONSUMABLE_BLACK_NAME");
            this.consumableMaintKit = rmUATJobAccountLib.GetString("CONSUMABLE_MAINT_KIT_NAME");
        }
        #endregion Constructor

        #region Local Declaration
        //get XML file name from UATServerCore.resx file
        private string xmlFileName;

        //local variables to store the XML path
        private string xpathModelName;

        private string xpathNoOfRecords;
        private string xpathJobRecord;
        private string xpathJobType;
        private string xpathDocName;
        private string xpathMediaSize;
        private string xpathMediaAttributes;
        private string xpathMediaType;
        private string xpathCustomMediaType;
        private string xpathProtocol;
        private string xpathConsumableName;
        private string xpathConsumableUsage;
        private string xpathStartTime;
        private string xpathEndTime;
        private string xpathDuration;
        private string xpathOrigin;
        private string xpathJobIndex;
        private string xpathSidesPrinted;
        private string xpathSheetsPrinted;
        private string xpathJobOwner;
        private string xpathConsumable;
        private string xpathExtenedJobAttr;
        private string xpathConsumableSize;
        private string xpathConsumableUsed;

        //local variables to store the XML values
        private string xmlCyanName;
        private string xmlMagentaName;
        private string xmlYellowName;
        private string xmlBlackName;
        private string xmlMaintKitName;

        /// <summary>
        /// Consumable names in the XML are compared with these values without regard to case.
        /// </summary>
        private string consumableStdCyan;
        private string consumableStdMagenta;
        private string consumableStdYellow;
        private string consumableStdBlack;
        private string consumableStdMaintKit;
        private string consumableHiCapCyan;
        private string consumableHiCapMagenta;
        private string consumableHiCapYellow;
        private string consumableHiCapBlack;
        private string consumableHiCapMaintKit;
        private string consumableCyan;
        private string consumableMagenta;
        private string consumableYellow;
        private string consumableBlack;
        private string consumableMaintKit;

        /// <summary>
        /// Set once in the constructor and read in Parse.
        /// </summary>
        private string jobTypePrint;
        #endregion Local Declaration



		#region Override Function
        /// <summary>
        /// This class donwload the CXMLJobAccountingFiles (i.e., .dat files) from supported devices to current case data folder.
        /// Donloaded .dat file is used by the CDownloadedJobRecordCollection class to generate the .dat.csv
        /// </summary>
        /// <param name="printer">List of Device Installed information</param>
        /// <returns>returns file location of downloaded data files</returns>
        public override string DownloadJobRecords(CPrinter printer)
        {
            using WebClient myWebClient = new WebClient();
            string url;
            // Filled by the IPv6 branch and read again by its zone-ID retry, which saves to the
            // same path.
            string filePath = "";
            try
            {
                // A null printer skips the block and reaches the final return null.
                if(printer!=null)
                {
                    //download file from web server

                    string ipAddressV4 = "", ipAddressV6 = "";

                    // Splits printer.IPAddress into IPv4 and IPv6 forms; an empty string marks a
                    // form the device lacks.
                    DiscoveryHelper.GetIPAddresses(printer.IPAddress, out ipAddressV4, out ipAddressV6);
                    if (ipAddressV4 != "")
                    {
                        try
                        {
                            // These two models serve the file under /jobs/; every other model
                            // serves it at the web root.
                            if (printer.PrinterModel.Equals("Phaser 6700") || printer.PrinterModel.Equals("Phaser 7800"))
                            {
                                //The Phaser 6700/7800 has the job accounting file redirected to the jobs folder
                                url = "http://" + ipAddressV4 + "/jobs/" + xmlFileName;
                            }
                            else
                            {
                                url = "http://" + ipAddressV4 + "/" + xmlFileName;
                            }
                            // The local copy is named after the address with an .xml extension, so
                            // devices do not overwrite each other's files.
                            filePath = Path.Combine(Directory.GetCurrentDirectory(), ipAddressV4 + ".xml");

                            myWebClient.DownloadFile(url, filePath);
                            return filePath;
                        }
                        catch
                        {
                            // After an IPv4 failure, the IPv6 attempt runs only if the device has
                            // an IPv6 address.
                            if (ipAddressV6 == "")
                            {
                                return null;
                            }
                        }
                    }

                    // Reached when there is no IPv4 address or the IPv4 download failed.
                    if (ipAddressV6 != "")
                    {
                        try
                        {
                            if (printer.PrinterModel.Equals("Phaser 6700") || printer.PrinterModel.Equals("Phaser 7800"))
                            {
                                // The IPv6 literal is bracketed so its colons are not taken as a
                                // port separator.
                                url = "http://[" + ipAddressV6 + "]/jobs/" + xmlFileName;
                            }
                            else
                            {
                                url = "http://[" + ipAddressV6 + "]/" + xmlFileName;
                            }
                            // Each ':' becomes '_' because colons are not allowed in Windows file
                            // names.
                            filePath = Path.Combine(Directory.GetCurrentDirectory(), ipAddressV6.Replace(':', '_') + ".xml");

                            myWebClient.DownloadFile(url, filePath);
                        }
                        catch
                        {
                            string zoneID = "";
                            // A link-local address may need the host's zone ID; the download is
                            // retried with it inside the brackets when one is found.
                            if (DiscoveryHelper.GetIPv6ZoneID(out zoneID))
                            {
                                if (printer.PrinterModel.Equals("Phaser 6700") || printer.PrinterModel.Equals("Phaser 7800"))
                                {
                                    url = "http://[" + ipAddressV6 + zoneID + "]/jobs/" + xmlFileName;
                                }
                                else
                                {
                                    url = "http://[" + ipAddressV6 + zoneID + "]/" + xmlFileName;
                                }
                                // Reuses the path set in the try block; a second failure reaches
                                // the outer catch and returns null.
                                myWebClient.DownloadFile(url, filePath);
                            }
                            else
                            {
                                return null;
                            }
                        }
                    }
                    else
                    {
                        return null;
                    }
                    // Reached only after one of the IPv6 downloads succeeded.
                    return filePath;
                }
            }
            catch
            {
                // Any other failure, such as a null PrinterModel, yields null.
                return null;
            }
            return null;
        }

         /// <summary>
        /// This function reads downloaded XML file and 
        /// parses data items and stores into CDownloadedJobRecord class  and finally returns CDownloadedJobRecordCollection
        /// </summary>
        /// <param name="xmlFilePath">downloaded .XML file location</param>
        /// <param name="separator">not used for XML files</param>
        /// <returns>returns the collections of xmlFile record</returns>
        public override CDownloadedJobRecordCollection Parse(string xmlFilePath, char separator)
        {
            // Returned empty when the count is zero or no job is a print job.
            CDownloadedJobRecordCollection xmlFileRecords  = new CDownloadedJobRecordCollection();
            try
            {
                NameTable NT = new NameTable(); 
                // Prefixes used by the resource XPath expressions are resolved through this
                // manager.
                XmlNamespaceManager subscriptionNSMgr = new XmlNamespaceManager(NT);

                XmlDocument  xDoc = new XmlDocument (); 
                // With no resolver, loading fetches no external DTDs or entities.
                xDoc.XmlResolver = null;
                xDoc.Load(xmlFilePath); 
                // Takes the node after the first child, so the file must start with an XML
                // declaration for this to be the root element; without one the sibling is null and
                // the next call throws, which makes Parse return null.
                XmlNode xNode = xDoc.FirstChild.NextSibling;	// select job accounting log root node.  
                
                string ns;
                 // GetNamespaceOfPrefix returns an empty string for a prefix the root does not
                 // declare, so all three registrations run even when a prefix is absent.
                 ns = xNode.GetNamespaceOfPrefix(String.Empty);
                subscriptionNSMgr.AddNamespace(String.Empty, ns);
                
                ns = xNode.GetNamespaceOfPrefix("jar");
                subscriptionNSMgr.AddNamespace("jar", ns);
                   
                ns = xNode.GetNamespaceOfPrefix ("tek");
                subscriptionNSMgr.AddNamespace("tek", ns);

                // The loaded document is written to a string and read again into an XPathDocument,
                // whose navigator serves all later queries.
                TextWriter sw = new  StringWriter();
                xDoc.Save(sw);
                
                TextReader txtReader = new StringReader(sw.ToString());
                
                XPathDocument  xpDoc = new XPathDocument(txtReader); 
                XPathNavigator xpNav = xpDoc.CreateNavigator();
                XPathExpression xPath;

                //get the no of jobs
                int NoOfRecords = 0; 

                // Only the first matching node is read; a non-numeric value makes Convert.ToInt32
                // throw and the whole parse return null.
                xPath =xpNav.Compile(xpathNoOfRecords); 
                xPath.SetContext(subscriptionNSMgr);
                XPathNodeIterator tNavIter = xpNav.Select(xPath);  
                if (tNavIter.MoveNext())
                {
                    NoOfRecords =Convert.ToInt32(tNavIter.Current.Value);
                }

                // A missing or zero count ends parsing even if job nodes exist; beyond this check
                // the count does not bound the loop.
                if (NoOfRecords == 0)
                {
                    return xmlFileRecords;
                }

                // Every job node is selected; the count above is not compared with how many are
                // found.
                xPath = xpNav.Compile(xpathJobRecord);	// select all job 
                xPath.SetContext(subscriptionNSMgr);
                tNavIter = xpNav.Select(xPath);  

                XPathNodeIterator tNavJobIter;
                CDownloadedJobRecord xmlFileRecord;

                while(tNavIter.MoveNext())
                {
                    // Reset for each job, so a non-print job or a failed fill adds nothing.
                    xmlFileRecord = null;

                    //check the job type.
                    xPath = tNavIter.Current.Compile(xpathJobType);	
                    xPath.SetContext(subscriptionNSMgr);
                    tNavJobIter = tNavIter.Current.Select(xPath); 

                    // The cancel flag is checked once per job, and a cancelled parse returns
                    // nothing rather than a partial list.
                    if (CUsageDataManager.isCancelClick)
                    {
                        xmlFileRecords.Clear();
                        return xmlFileRecords;
                    }

                    if(tNavJobIter.MoveNext())
                    {
                        // The third argument makes the comparison ignore case.
                        if(String.Compare(tNavJobIter.Current.Value,jobTypePrint,true)==0)
                        {
                            xmlFileRecord = new CDownloadedJobRecord();
                            // The record is passed by ref so FillJobRecord can replace it with
                            // null when any value fails to convert.
                            FillJobRecord(tNavIter.Current, subscriptionNSMgr, ref xmlFileRecord);
                        }
                    }
                    if (xmlFileRecord != null)
                        xmlFileRecords.Add(xmlFileRecord);
                }

            }
            catch
            {
                // Unlike the delimited-text parser, which rethrows, this one reports every failure
                // as null, so callers must check for null as well as for an empty list.
                return null;
            }
			return xmlFileRecords;
        }


		#endregion Override Function

		#region Private Function
        /// <summary>
        /// Function to fill the JobRecord
        /// </summary>
        /// <param name="xpNav">X Path Navigator</param>
        /// <param name="subscriptionNSMgr">X Name space manager</param>
        /// <param name="xmlFileRecord">job record to fill; set to null when parsing fails</param>
        private void FillJobRecord(XPathNavigator xpNav, XmlNamespaceManager subscriptionNSMgr, ref CDownloadedJobRecord xmlFileRecord)
        {
            // Each field is read the same way: compile an expression, attach the namespaces,
            // select, and use only the first match; a missing node leaves that property at its
            // default.
            try
            {
                XPathExpression xPath;
                XPathNodeIterator tNavJobIter;
                // en-US is used only for the consumable usage values below; the integer and date
                // conversions use the current culture.
                CultureInfo enCulture = new CultureInfo("en-US", false);

                CPrinter printer = new CPrinter();
                // The test uses a newly created CPrinter, not the device passed to
                // DownloadJobRecords, so the model name is filled only if that new object's
                // PrinterModel is empty.
                if (printer.PrinterModel == "")
                {
                    xPath = xpNav.Compile(xpathModelName);
                    xPath.SetContext(subscriptionNSMgr);
                    tNavJobIter = xpNav.Select(xPath);
                    if (tNavJobIter.MoveNext())
                    {
                        xmlFileRecord.ModelName = tNavJobIter.Current.Value;
                    }
                }

                // The document name fills both JobName and FileName.
                xPath = xpNav.Compile(xpathDocName);
                xPath.SetContext(subscriptionNSMgr);
                tNavJobIter = xpNav.Select(xPath);
                if (tNavJobIter.MoveNext())
                {
                    xmlFileRecord.JobName = tNavJobIter.Current.Value;
                    xmlFileRecord.FileName = tNavJobIter.Current.Value;
                }

                xPath = xpNav.Compile(xpathOrigin);
                xPath.SetContext(subscriptionNSMgr);
                tNavJobIter = xpNav.Select(xPath);
                if (tNavJobIter.MoveNext())
                {
                    xmlFileRecord.HostName = tNavJobIter.Current.Value;
                }

                xPath = xpNav.Compile(xpathJobIndex);
                xPath.SetContext(subscriptionNSMgr);
                tNavJobIter = xpNav.Select(xPath);
                if (tNavJobIter.MoveNext())
                {
                    // A non-numeric index throws, and the catch at the end then discards the whole
                    // record.
                    xmlFileRecord.JobIndex = Convert.ToInt32(tNavJobIter.Current.Value);
                }

                xPath = xpNav.Compile(xpathProtocol);
                xPath.SetContext(subscriptionNSMgr);
                tNavJobIter = xpNav.Select(xPath);
                if (tNavJobIter.MoveNext())
                {
                    xmlFileRecord.Protocol = tNavJobIter.Current.Value;
                }

                xPath = xpNav.Compile(xpathMediaSize);
                xPath.SetContext(subscriptionNSMgr);
                tNavJobIter = xpNav.Select(xPath);
                if (tNavJobIter.MoveNext())
                {
                    xmlFileRecord.PaperSize = tNavJobIter.Current.Value;
                }

                // Only the first media node is used; its type and custom type are queried relative
                // to that node, not to the job.
                xPath = xpNav.Compile(xpathMediaAttributes);
                xPath.SetContext(subscriptionNSMgr);
                tNavJobIter = xpNav.Select(xPath);
                if (tNavJobIter.MoveNext())
                {
                    XPathExpression xPathTemp = tNavJobIter.Current.Compile(xpathMediaType);
                    xPathTemp.SetContext(subscriptionNSMgr);
                    XPathNodeIterator tNavIterTemp = tNavJobIter.Current.Select(xPathTemp);
                    if (tNavIterTemp.MoveNext())
                    {
                        xmlFileRecord.PaperType = tNavIterTemp.Current.Value;
                    }

                    xPathTemp = tNavJobIter.Current.Compile(xpathCustomMediaType);
                    xPathTemp.SetContext(subscriptionNSMgr);
                    XPathNodeIterator tNavIter = tNavJobIter.Current.Select(xPathTemp);
                    if (tNavIter.MoveNext())
                    {
                        xmlFileRecord.CustomMediaType = tNavIter.Current.Value;
                    }
                }

                xPath = xpNav.Compile(xpathStartTime);
                xPath.SetContext(subscriptionNSMgr);
                tNavJobIter = xpNav.Select(xPath);
                if (tNavJobIter.MoveNext())
                {
                    // DateTime.Parse uses the current culture, so the same log can parse
                    // differently on machines with other regional settings; a failure discards the
                    // record.
                    xmlFileRecord.StartTime = DateTime.Parse(tNavJobIter.Current.Value);
                }

                xPath = xpNav.Compile(xpathEndTime);
                xPath.SetContext(subscriptionNSMgr);
                tNavJobIter = xpNav.Select(xPath);
                if (tNavJobIter.MoveNext())
                {
                    xmlFileRecord.EndTime = DateTime.Parse(tNavJobIter.Current.Value);
                }

                xPath = xpNav.Compile(xpathDuration);
                xPath.SetContext(subscriptionNSMgr);
                tNavJobIter = xpNav.Select(xPath);
                if (tNavJobIter.MoveNext())
                {
                    // The duration text is parsed as a DateTime and stored in that form.
                    xmlFileRecord.Duration = DateTime.Parse(tNavJobIter.Current.Value);
                }

                xPath = xpNav.Compile(xpathSidesPrinted);
                xPath.SetContext(subscriptionNSMgr);
                tNavJobIter = xpNav.Select(xPath);
                if (tNavJobIter.MoveNext())
                {
                    // Int64 conversion; a value that is not a whole number discards the record.
                    xmlFileRecord.SidesPrinted = Convert.ToInt64(tNavJobIter.Current.Value);
                }

                xPath = xpNav.Compile(xpathSheetsPrinted);
                xPath.SetContext(subscriptionNSMgr);
                tNavJobIter = xpNav.Select(xPath);
                if (tNavJobIter.MoveNext())
                {
                    xmlFileRecord.SheetsPrinted = Convert.ToInt64(tNavJobIter.Current.Value);
                }

                xPath = xpNav.Compile(xpathJobOwner);
                xPath.SetContext(subscriptionNSMgr);
                tNavJobIter = xpNav.Select(xPath);
                if (tNavJobIter.MoveNext())
                {
                    xmlFileRecord.UserName = tNavJobIter.Current.Value;
                }

                // Every consumable node of the job is visited; a name matching none of the known
                // names is ignored, and a later node with the same name overwrites an earlier
                // value.
                xPath = xpNav.Compile(xpathConsumable);
                xPath.SetContext(subscriptionNSMgr);
                tNavJobIter = xpNav.Select(xPath);
                while (tNavJobIter.MoveNext())
                {
                    XPathExpression xPathTemp = tNavJobIter.Current.Compile(xpathConsumableName);
                    xPathTemp.SetContext(subscriptionNSMgr);
                    XPathNodeIterator tNavIterTemp = tNavJobIter.Current.Select(xPathTemp);
                    if (tNavIterTemp.MoveNext())
                    {
                        // A name equal, ignoring case, to either the standard or the plain cyan
                        // name sends its usage to StdCyanUsed; the magenta, yellow, black and
                        // maintenance kit blocks below follow the same rule.
                        if (String.Compare(tNavIterTemp.Current.Value, consumableStdCyan, true) == 0 || String.Compare(tNavIterTemp.Current.Value, consumableCyan, true) == 0)
                        {
                            // The usage expression is run against this consumable node, and only
                            // its first match is converted.
                            xPathTemp = tNavJobIter.Current.Compile(xpathConsumableUsage);
                            xPathTemp.SetContext(subscriptionNSMgr);
                            XPathNodeIterator tNavIter = tNavJobIter.Current.Select(xPathTemp);
                            if (tNavIter.MoveNext())
                            {
                                xmlFileRecord.StdCyanUsed = Convert.ToDouble(tNavIter.Current.Value, enCulture);
                            }
                        }

                        if (String.Compare(tNavIterTemp.Current.Value, consumableStdMagenta, true) == 0 || String.Compare(tNavIterTemp.Current.Value, consumableMagenta, true) == 0)
                        {
                            xPathTemp = tNavJobIter.Current.Compile(xpathConsumableUsage);
                            xPathTemp.SetContext(subscriptionNSMgr);
                            XPathNodeIterator tNavIter = tNavJobIter.Current.Select(xPathTemp);
                            if (tNavIter.MoveNext())
                            {
                                xmlFileRecord.StdMagentaUsed = Convert.ToDouble(tNavIter.Current.Value, enCulture);
                            }
                        }

                        if (String.Compare(tNavIterTemp.Current.Value, consumableStdYellow, true) == 0 || String.Compare(tNavIterTemp.Current.Value, consumableYellow, true) == 0)
                        {
                            xPathTemp = tNavJobIter.Current.Compile(xpathConsumableUsage);
                            xPathTemp.SetContext(subscriptionNSMgr);
                            XPathNodeIterator tNavIter = tNavJobIter.Current.Select(xPathTemp);
                            if (tNavIter.MoveNext())
                            {
                                xmlFileRecord.StdYellowUsed = Convert.ToDouble(tNavIter.Current.Value, enCulture);
                            }
                        }

                        if (String.Compare(tNavIterTemp.Current.Value, consumableStdBlack, true) == 0 || String.Compare(tNavIterTemp.Current.Value, consumableBlack, true) == 0)
                        {
                            xPathTemp = tNavJobIter.Current.Compile(xpathConsumableUsage);
                            xPathTemp.SetContext(subscriptionNSMgr);
                            XPathNodeIterator tNavIter = tNavJobIter.Current.Select(xPathTemp);
                            if (tNavIter.MoveNext())
                            {
                                xmlFileRecord.StdBlackUsed = Convert.ToDouble(tNavIter.Current.Value, enCulture);
                            }
                        }

                        if (String.Compare(tNavIterTemp.Current.Value, consumableStdMaintKit, true) == 0 || String.Compare(tNavIterTemp.Current.Value, consumableMaintKit, true) == 0)
                        {
                            xPathTemp = tNavJobIter.Current.Compile(xpathConsumableUsage);
                            xPathTemp.SetContext(subscriptionNSMgr);
                            XPathNodeIterator tNavIter = tNavJobIter.Current.Select(xPathTemp);
                            if (tNavIter.MoveNext())
                            {
                                xmlFileRecord.StdMaintenanceKitUsed = Convert.ToDouble(tNavIter.Current.Value, enCulture);
                            }
                        }

                        // High-capacity consumables match a single name each and fill their own
                        // properties.
                        if (String.Compare(tNavIterTemp.Current.Value, consumableHiCapCyan, true) == 0)
                        {
                            xPathTemp = tNavJobIter.Current.Compile(xpathConsumableUsage);
                            xPathTemp.SetContext(subscriptionNSMgr);
                            XPathNodeIterator tNavIter = tNavJobIter.Current.Select(xPathTemp);
                            if (tNavIter.MoveNext())
                            {
                                xmlFileRecord.HiCapCyanUsed = Convert.ToDouble(tNavIter.Current.Value, enCulture);
                            }
                        }

                        if (String.Compare(tNavIterTemp.Current.Value, consumableHiCapMagenta, true) == 0)
                        {
                            xPathTemp = tNavJobIter.Current.Compile(xpathConsumableUsage);
                            xPathTemp.SetContext(subscriptionNSMgr);
                            XPathNodeIterator tNavIter = tNavJobIter.Current.Select(xPathTemp);
                            if (tNavIter.MoveNext())
                            {
                                xmlFileRecord.HiCapMagentaUsed = Convert.ToDouble(tNavIter.Current.Value, enCulture);
                            }
                        }

                        if (String.Compare(tNavIterTemp.Current.Value, consumableHiCapYellow, true) == 0)
                        {
                            xPathTemp = tNavJobIter.Current.Compile(xpathConsumableUsage);
                            xPathTemp.SetContext(subscriptionNSMgr);
                            XPathNodeIterator tNavIter = tNavJobIter.Current.Select(xPathTemp);
                            if (tNavIter.MoveNext())
                            {
                                xmlFileRecord.HiCapYellowUsed = Convert.ToDouble(tNavIter.Current.Value, enCulture);
                            }
                        }

                        if (String.Compare(tNavIterTemp.Current.Value, consumableHiCapBlack, true) == 0)
                        {
                            xPathTemp = tNavJobIter.Current.Compile(xpathConsumableUsage);
                            xPathTemp.SetContext(subscriptionNSMgr);
                            XPathNodeIterator tNavIter = tNavJobIter.Current.Select(xPathTemp);
                            if (tNavIter.MoveNext())
                            {
                                xmlFileRecord.HiCapBlackUsed = Convert.ToDouble(tNavIter.Current.Value, enCulture);
                            }
                        }

                        // The maintenance kit's high-capacity name fills ExtMaintenanceKitUsed
                        // rather than a HiCap property.
                        if (String.Compare(tNavIterTemp.Current.Value, consumableHiCapMaintKit, true) == 0)
                        {
                            xPathTemp = tNavJobIter.Current.Compile(xpathConsumableUsage);
                            xPathTemp.SetContext(subscriptionNSMgr);
                            XPathNodeIterator tNavIter = tNavJobIter.Current.Select(xPathTemp);
                            if (tNavIter.MoveNext())
                            {
                                xmlFileRecord.ExtMaintenanceKitUsed = Convert.ToDouble(tNavIter.Current.Value, enCulture);
                            }
                        }
                    }
                }

            }
            catch (Exception)
            {
                // Any failure discards the whole record instead of keeping the values filled so
                // far, and Parse then leaves it out.
                xmlFileRecord = null;
            }
        }
		#endregion Private Function

	}
}
