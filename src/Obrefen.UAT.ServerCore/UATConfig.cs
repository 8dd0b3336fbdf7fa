/*
 * Reads and writes the application's XML configuration file, UAT.config, in the working directory,
 * through the serializable CUATConfigFile object model. No settings are cached: every getter
 * deserializes the whole file, and every setter deserializes it, changes one field and serializes
 * the whole object back. DeSerializeConfigFile and SerializeConfigFile do all file access under
 * one type-wide lock and turn any failure into a UATException with FILE_IO_ERROR. Some getters
 * fall back to defaults or null instead of throwing, so callers must check which behaviour each
 * method has.
 */
using System;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using System.Collections.Specialized;
using System.Reflection;
using System.Resources;

using Obrefen.UAT.BusinessObjects;

namespace Obrefen.UAT.ServerCore
{
	internal class CUATConfig
	{
        public const string UAT_CONFIG_FILE = @"UAT.config";
        public const string UAT_CONFIG_SCHEMA = @"UAT.config.xsd";

        /// <summary>
        /// Format string loaded once per instance from the assembly resources;
        /// AddSupportedPrinterModels passes it the first two space-separated words of each model
        /// name.
        /// </summary>
        private string  suppliesCostURLFormat;

		public CUATConfig()
		{
            // Reads the resource set named Obrefen.UAT.ServerCore.UATServerCore embedded in this
            // assembly. If the key is absent, GetString returns null, and the later String.Format
            // call in AddSupportedPrinterModels then throws ArgumentNullException.
            ResourceManager resourceManager = new ResourceManager("Obrefen.UAT.ServerCore.UATServerCore", Assembly.GetExecutingAssembly());
            suppliesCostURLFormat = resourceManager.GetString("SUPPLIES_COST_URL_FMT");

		}

        public string GetDBConnectionString()
        {
            CUATConfigFile configFile=DeSerializeConfigFile();
            // A missing DBConnection element and an empty one are treated alike, and both raise
            // FILE_IO_ERROR with an empty message rather than returning a blank connection string.
            if ((null == configFile.appSettings.dbConnection) || ("" == configFile.appSettings.dbConnection))
            {
                UATException exception=new UATException(enErrorCodes.FILE_IO_ERROR, "");
                throw exception;
            }
            return configFile.appSettings.dbConnection;
        }

        public string GetDiscoveryType()
        {
            CUATConfigFile configFile=DeSerializeConfigFile();
            return configFile.appSettings.discoveryType.discType;
        }

        public void SetDiscoveryType(string discoveryType)
        {
            // A null argument returns without reading or writing the file. Any other value,
            // including an empty string, is stored as given.
            if (null != discoveryType)
            {
                CUATConfigFile configFile=DeSerializeConfigFile();
                configFile.appSettings.discoveryType.discType=discoveryType;
                SerializeConfigFile(configFile);
            }
        }

        public string GetSNMPCommunityName()
        {
            CUATConfigFile configFile=DeSerializeConfigFile();
            return configFile.appSettings.snmpSettings.communityName;
        }

        public void SetSNMPCommunityName(string communityName)
        {
            if (null != communityName)
            {
                CUATConfigFile configFile=DeSerializeConfigFile();
                configFile.appSettings.snmpSettings.communityName=communityName;
                SerializeConfigFile(configFile);
            }
        }

        /// <summary>
        /// Resolves the CSV output folder. A blank or "default" setting is replaced by a Download
        /// folder beside the executing assembly, and that path is saved back so later calls return
        /// it directly.
        /// </summary>
        public string GetCSVFilePath()
        {
            CUATConfigFile configFile;
            string execFile;
            DirectoryInfo csvFileDir;
            try
            {
                configFile=DeSerializeConfigFile();
                //if null, it means that the csv file path is default, the folder is established
                if ((null == configFile.appSettings.csvpathSettings.csvFilePath)||(configFile.appSettings.csvpathSettings.csvFilePath.Trim()==string.Empty)||(configFile.appSettings.csvpathSettings.csvFilePath.Trim().ToLower()=="default"))
                {
                    execFile=Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                    execFile=Path.Combine(execFile, "Download");
                    csvFileDir=new DirectoryInfo(execFile);
                    if (!csvFileDir.Exists)
                        csvFileDir.Create();
                    // Persists the resolved folder, so the next call takes the else branch and
                    // skips the directory check.
                    SetCSVFilePath(execFile);
                    return execFile;
                }
                else
                    return configFile.appSettings.csvpathSettings.csvFilePath;
            }
            catch//if error then set default path
            {
                execFile=Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                execFile=Path.Combine(execFile, "Download");
                csvFileDir=new DirectoryInfo(execFile);
                if (!csvFileDir.Exists)
                    csvFileDir.Create();
                SetCSVFilePath(execFile);
                return execFile;
            }
        }

		/// <summary>
		/// Set the path to the csv file, by the user
		/// </summary>
		/// <param name="csvFilePath"></param>
        public void SetCSVFilePath(string csvFilePath)
        {
            if (null != csvFilePath)
            {

                CUATConfigFile configFile=DeSerializeConfigFile();
                configFile.appSettings.csvpathSettings.csvFilePath=csvFilePath;
                SerializeConfigFile(configFile);
            }
        }


        public bool GetIsCSVEnabled()
        {
            try
            {
                CUATConfigFile configFile=DeSerializeConfigFile();
                // Convert.ToBoolean accepts "True" or "False" in any case and maps a null string
                // to false. Any other text, such as the class default "public", throws
                // FormatException, which the catch turns into false.
                return Convert.ToBoolean(configFile.appSettings.csvEnabled.csvenabled);
            }
            catch
            {
                //by default is always false
				return false;
            }

        }

        public void SetIsCSVEnabled(bool bCSVEnabled)
        {

            CUATConfigFile configFile=DeSerializeConfigFile();
            // bool.ToString writes "True" or "False", which GetIsCSVEnabled parses back.
            configFile.appSettings.csvEnabled.csvenabled=bCSVEnabled.ToString();
            SerializeConfigFile(configFile);
        }

        /// <summary>
        /// Returns the object from a fresh read. This class has no matching setter, so changes the
        /// caller makes to it are never written to the file.
        /// </summary>
        public CUATConfigFile.AppSettings.CJobAccountingSettings GetJobAccountingSettings()
        {
            CUATConfigFile configFile=DeSerializeConfigFile();
            return configFile.appSettings.jaSettings;
        }

        /// <summary>
        /// Linear search by exact, case-sensitive model name. It returns the first match's URL, or
        /// "" when there is no list or no match.
        /// </summary>
        public string GetWebCostURL(string printerModel)
        {
            CUATConfigFile.AppSettings.DiscoverySettings.SupportedPrinterModel[] supportedModels=null;
            supportedModels=GetSupportedPrinterModels();
            if (null == supportedModels) return "";
            foreach (CUATConfigFile.AppSettings.DiscoverySettings.SupportedPrinterModel model in supportedModels)
            {
                if (printerModel == model.modelName)
                {
                    return model.suppliesCostURL;
                }
            }
            return "";
        }

        public string[] GetDiscoveryScope()
        {
            CUATConfigFile configFile;
            configFile=DeSerializeConfigFile();
            return configFile.appSettings.discoverySettings.subNets;
        }

        /// <summary>
        /// The size argument is not read; subNets.Length bounds the loop instead.
        /// </summary>
        public void SetDiscoveryScope(string[] subNets, int size)//add size which is the array size
        {
            CUATConfigFile configFile;
			bool bBroadcast=false;

            configFile=DeSerializeConfigFile();
            
            if (null != subNets)
            {
				int subNetCount = 0;
				StringCollection strColl = new StringCollection();
				// One local subnet mask is fetched and used for every entry that needs conversion.
				string subnetmask=Win32IPConfig.GetSubnetMask();
				for (int i = 0; i < subNets.Length; i++)
				{
					// Entries that are not already broadcast addresses are converted with the
					// local mask. Null and empty entries fail all three tests and are dropped.
					if ((subNets[i] != null) && (subNets[i] != "") && (!subNets[i].EndsWith(".255")))
					{
						strColl.Add(Win32IPConfig.GetBroadcastAddress(subNets[i], subnetmask));	
					}
					if (subNets[i] != null && subNets[i].EndsWith(".255") && subNets[i] != "255.255.255.255")
					{
						strColl.Add(subNets[i]);	
					}
					// The limited broadcast address is kept and flagged, so it is not appended a
					// second time below.
					if (subNets[i] == "255.255.255.255")
					{
						strColl.Add(subNets[i]);
						bBroadcast=true; 
					}
				}
				if (bBroadcast==true)
				{
					subNetCount=strColl.Count;
					configFile.appSettings.discoverySettings.subNets = new string[subNetCount];
					strColl.CopyTo(configFile.appSettings.discoverySettings.subNets,0);
				}
				else
				{
					subNetCount=strColl.Count;
					configFile.appSettings.discoverySettings.subNets = new string[subNetCount+1];
					strColl.CopyTo(configFile.appSettings.discoverySettings.subNets,0);
					configFile.appSettings.discoverySettings.subNets[subNetCount] = "255.255.255.255";
				}

            }
            else
            {
                // A null array resets the scope to the limited broadcast address alone.
                configFile.appSettings.discoverySettings.subNets=new string[1];
                configFile.appSettings.discoverySettings.subNets[0]="255.255.255.255";
            }
			SerializeConfigFile(configFile);
        }

        /// <summary>
        /// Returns the names of models whose discover attribute is true, in file order. It returns
        /// null, never an empty array, when there is no list or nothing is enabled.
        /// </summary>
        public string[] GetPrinterModelsToDiscover()
        {
            CUATConfigFile configFile;
            int supportedModelCount;
            string[] printerModels;
            string[] printerModelNames;

            configFile=DeSerializeConfigFile();
            if (null == configFile.appSettings.discoverySettings.supportedPrinterModels)
            {
                return null;
            }
            supportedModelCount=configFile.appSettings.discoverySettings.supportedPrinterModels.Length;
            printerModelNames=new string[supportedModelCount];
            int ctr=0;
            // First pass packs the matching names at the front of an array sized for all models.
            // With models A (on), B (off), C (on), ctr ends at 2 and the array holds
            // ["A","C",null].
            for (int i=0; i < supportedModelCount; i++)
            {
                if (configFile.appSettings.discoverySettings.supportedPrinterModels[i].canDiscover)
                {
                    printerModelNames[ctr]=configFile.appSettings.discoverySettings.supportedPrinterModels[i].modelName;
                    ctr=ctr+1;
                }
            }
            if (ctr==0)
            {
                return null;
            }
            else
            {
                // Second pass copies only the ctr filled slots into an array of the exact size.
                printerModels=new string[ctr];
                for (int i=0; i < ctr; i++)
                {
                    printerModels[i]=printerModelNames[i];
                }
            }
            return printerModels;
        }


        /// <summary>
        /// Uses the first entry whose name matches exactly. A missing list, an empty list or no
        /// match all give false.
        /// </summary>
        public bool IsIncludeMediaCost(string printerModel)
        {
            CUATConfigFile configFile;
            int supportedModelCount=0;
            
            configFile=DeSerializeConfigFile();
            if (null == configFile.appSettings.discoverySettings.supportedPrinterModels)
            {
                return false;
            }
            supportedModelCount=configFile.appSettings.discoverySettings.supportedPrinterModels.Length;
            if (supportedModelCount==0)
            {
                return false;
            }
            for (int i=0; i < supportedModelCount; i++)
            {
                if(configFile.appSettings.discoverySettings.supportedPrinterModels[i].modelName==printerModel)
                {
                    return configFile.appSettings.discoverySettings.supportedPrinterModels[i].canmediacost;  
                }
            }
            return false;
        }

        public void SetIncludeMediaCost(string printerModel,bool InlcudeMediaCost)
        {
        
            CUATConfigFile configFile;
            int supportedModelCount=0;
            
            configFile=DeSerializeConfigFile();
            if (null == configFile.appSettings.discoverySettings.supportedPrinterModels)
            {
                return;
            }
            supportedModelCount=configFile.appSettings.discoverySettings.supportedPrinterModels.Length;
            if (supportedModelCount==0)
            {
                return;
            }
            // Unlike the getter, every entry with this name is updated, not just the first.
            for (int i=0; i < supportedModelCount; i++)
            {
                if(configFile.appSettings.discoverySettings.supportedPrinterModels[i].modelName==printerModel)
                {
                    configFile.appSettings.discoverySettings.supportedPrinterModels[i].canmediacost=InlcudeMediaCost;  
                }
            }
            // Once the list has at least one entry, the file is rewritten even if no name matched.
            SerializeConfigFile(configFile);

        }

        /// <summary>
        /// Replaces the discover flags of all supported models. Only the first size entries of
        /// printerModelNames are compared, so size must not exceed the array length.
        /// </summary>
        public void SetPrinterModelsToDiscover(string[] printerModelNames, int size)
        {
            CUATConfigFile configFile;
            int supportedModelCount;
            int printerModelCount;

            if (null == printerModelNames)
            {
                return;
            }
            configFile=DeSerializeConfigFile();

            // A null array returns before the file is read. A size of 0 disables discovery for
            // every model.
            printerModelCount=size;
            supportedModelCount=configFile.appSettings.discoverySettings.supportedPrinterModels.Length;
            for (int i=0; i < supportedModelCount; i++)
            {
                // Each model is cleared first and turned on only if its exact name appears among
                // the compared entries. Names that match no model are ignored.
                configFile.appSettings.discoverySettings.supportedPrinterModels[i].canDiscover=false;
                for (int j=0; j < printerModelCount; j++)
                {
                    if (configFile.appSettings.discoverySettings.supportedPrinterModels[i].modelName==printerModelNames[j])
                    {
                        configFile.appSettings.discoverySettings.supportedPrinterModels[i].canDiscover=true;
                    }
                }
            }
            SerializeConfigFile(configFile);
        }

        public CUATConfigFile.AppSettings.DiscoverySettings.SupportedPrinterModel[] GetSupportedPrinterModels()
        {
            CUATConfigFile configFile;
            configFile=DeSerializeConfigFile();
            if (null == configFile.appSettings.discoverySettings.supportedPrinterModels)
            {
                return null;
            }
            return configFile.appSettings.discoverySettings.supportedPrinterModels;
        }

        public CUATConfigFile.AppSettings.DiscoverySettings.UnsupportedPrinterModel[] GetUnsupportedPrinterModels()
        {
            CUATConfigFile configFile;
            configFile=DeSerializeConfigFile();
            if (null == configFile.appSettings.discoverySettings.unsupportedPrinterModels)
            {
                return null;
            }
            return configFile.appSettings.discoverySettings.unsupportedPrinterModels;
        }

        /// <summary>
        /// Turns printer groups into supported-model entries and appends them to the file's list.
        /// Groups whose name is listed as unsupported are skipped. Existing entries are not
        /// checked, so a group already present is added again.
        /// </summary>
        public void AddSupportedPrinterModels(CPrinterGroupCollection printerGroupCollection)
        {
            if (null != printerGroupCollection)
            {
                char[] delim={' '};
                string[] splitValues=null;

                try 
                {
                    CUATConfigFile configFile=new CUATConfigFile();
                    CUATConfigFile.AppSettings.DiscoverySettings.SupportedPrinterModel[] suppPrinterModels1=null;
                    CUATConfigFile.AppSettings.DiscoverySettings.SupportedPrinterModel[] suppPrinterModels2=null;
                    CUATConfigFile.AppSettings.DiscoverySettings.SupportedPrinterModel suppPrinterModel=null;
                    configFile=DeSerializeConfigFile();

                    // Sized for every group in the collection. Skipped groups leave trailing null
                    // slots, which are trimmed or left uncopied below.
                    suppPrinterModels1=new CUATConfigFile.AppSettings.DiscoverySettings.SupportedPrinterModel[printerGroupCollection.Count];
                    int newIndex=0;
                    int arraySize=0;
                    int existingIndex=0;
                    int finalArraySize=0;
                    bool bIsUnsupported=false;

                    foreach (CPrinterGroup printerGroup in printerGroupCollection)
                    {
                        bIsUnsupported=false;
                        if (null != configFile.appSettings.discoverySettings.unsupportedPrinterModels)
                        {
                            foreach (CUATConfigFile.AppSettings.DiscoverySettings.UnsupportedPrinterModel unsuppPrinterModel in 
                                configFile.appSettings.discoverySettings.unsupportedPrinterModels)
                            {
                                // Exact, case-sensitive name comparison against the unsupported
                                // list; the first hit stops the search.
                                if (printerGroup.GroupName == unsuppPrinterModel.modelName)
                                {
                                    bIsUnsupported=true;
                                    break;
                                }
                            }
                        }
                        if (!bIsUnsupported)
                        {
                            suppPrinterModel=new CUATConfigFile.AppSettings.DiscoverySettings.SupportedPrinterModel();
                            suppPrinterModel.modelName=printerGroup.GroupName;
                            suppPrinterModel.sysObjectID=printerGroup.SysObjectID;
                            // New entries are marked for XML data and discovery; MIB, separator
                            // and media-cost keep the SupportedPrinterModel defaults.
                            suppPrinterModel.xmlData=true;
                            suppPrinterModel.canDiscover=true;

                            // The model name must contain at least one space. Otherwise
                            // splitValues[1] throws IndexOutOfRangeException, which is rethrown
                            // below, and the file is left unchanged.
                            splitValues=suppPrinterModel.modelName.Split(delim);
                            suppPrinterModel.suppliesCostURL=String.Format(suppliesCostURLFormat,splitValues[0],splitValues[1]);

                            suppPrinterModels1[newIndex]=suppPrinterModel;
                            newIndex=newIndex+1;
                        }
                    }
                    arraySize=newIndex;
                    if (null == configFile.appSettings.discoverySettings.supportedPrinterModels)
                    {
                        // No existing list: the working array is shrunk to the newIndex entries
                        // actually filled and used as the whole list.
                        Array.Resize(ref suppPrinterModels1, arraySize);
                        configFile.appSettings.discoverySettings.supportedPrinterModels=suppPrinterModels1;
                    }
                    else
                    {
                        // Existing list: the old entries are copied first and the new ones
                        // appended after them. With 2 existing entries and 3 groups, 1 of them
                        // unsupported, the result has 4 entries: the 2 old ones, then the 2 new
                        // ones.
                        suppPrinterModels2=new CUATConfigFile.AppSettings.DiscoverySettings.SupportedPrinterModel[arraySize+configFile.appSettings.discoverySettings.supportedPrinterModels.Length];
                        configFile.appSettings.discoverySettings.supportedPrinterModels.CopyTo(suppPrinterModels2, 0);
                        existingIndex=configFile.appSettings.discoverySettings.supportedPrinterModels.Length;
                        finalArraySize=existingIndex+arraySize;
                        int suppIndex=0;
                        while (existingIndex < finalArraySize)
                        {
                            suppPrinterModels2[existingIndex]=suppPrinterModels1[suppIndex];
                            existingIndex=existingIndex+1;
                            suppIndex=suppIndex+1;
                        }
                        configFile.appSettings.discoverySettings.supportedPrinterModels=suppPrinterModels2;
                    }
                    SerializeConfigFile(configFile);
                }
                catch (Exception e)
                {
                    throw e;
                }
            }
			return;
		}

        /// <summary>
        /// descrliaze data from UAT configuration file
        /// </summary>
        /// <returns></returns>
        private CUATConfigFile DeSerializeConfigFile()
        {
            // Every call reads UAT.config from disk afresh, relative to the current working
            // directory.
            CUATConfigFile configFile=new CUATConfigFile();
            try
            {
                // Locking on the Type object serializes file access across all CUATConfig
                // instances in the process. A setter's read and its later write each take the lock
                // separately.
                lock (typeof(CUATConfig))
                {
                    XmlSerializer xmlSerializer=new XmlSerializer(typeof(CUATConfigFile));
                    using XmlTextReader xmlReader=new XmlTextReader(UAT_CONFIG_FILE);
                    // With no resolver, external DTDs and entities referenced by the file are not
                    // fetched.
                    xmlReader.XmlResolver=null;
                    configFile=(CUATConfigFile)xmlSerializer.Deserialize(xmlReader);
                    xmlReader.Close();
                }
            }
            catch (Exception e)
            {
                // Every failure, such as a missing file, malformed XML or schema mismatch, reaches
                // callers as FILE_IO_ERROR carrying the original message.
                UATException exception=new UATException(enErrorCodes.FILE_IO_ERROR, e.Message);
                throw exception;
            }
            return configFile;
        }

        /// <summary>
        /// serialize data to UAT Configuration file
        /// </summary>
        /// <param name="configFile"></param>
        private void SerializeConfigFile(CUATConfigFile configFile)
        {
            try
            {
                lock (typeof(CUATConfig))
                {
                    // StreamWriter opened on the path truncates and overwrites the whole file.
                    XmlSerializer xmlSerializer=new XmlSerializer(typeof(CUATConfigFile));
                    using XmlTextWriter xmlWriter=new XmlTextWriter(new StreamWriter(UAT_CONFIG_FILE));
                    xmlWriter.Formatting=Formatting.Indented;
                    // Child elements are indented by five spaces per nesting level.
                    xmlWriter.Indentation=5;
                    xmlSerializer.Serialize(xmlWriter, configFile);
                    xmlWriter.Close();
                }
            }
            catch (Exception e)
            {
                UATException exception=new UATException(enErrorCodes.FILE_IO_ERROR, e.Message);
                throw exception;
            }
        }
    }
}
