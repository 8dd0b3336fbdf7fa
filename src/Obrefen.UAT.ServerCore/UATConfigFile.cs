/*
 * Defines the object model that XmlSerializer maps to and from UAT.config, with root element
 * uat_configuration. An app_settings element groups discovery, SNMP, CSV, database and
 * job-accounting settings in nested classes. The constructors supply defaults for elements the
 * file omits. Only some nested objects are created up front: discoverySettings, snmpSettings and
 * jaSettings always exist, while discoveryType, csvpathSettings and csvEnabled stay null unless
 * the file contains their element.
 */
using System;
using System.Reflection;
using System.Xml;
using System.Xml.Serialization;

namespace Obrefen.UAT.ServerCore
{
    [XmlRootAttribute("uat_configuration")]
    public class CUATConfigFile
    {
        [System.Xml.Serialization.XmlElement("app_settings")]
        public AppSettings appSettings;

        [XmlElement("uat_version")]
        public string version;

        public class AppSettings
        {
            [XmlElement("discovery_settings")]
            public DiscoverySettings discoverySettings;

            [XmlElement("discovery_type")]
            public DiscoveryType discoveryType;

            [XmlElement("SNMP")]
            public SNMPSettings snmpSettings;

            [XmlElement("CSVPath")]
            public CSVPathSettings csvpathSettings;

            [XmlElement("CSVEnabled")]
            public CSVEnabled csvEnabled;

			[System.Xml.Serialization.XmlElement("DBConnection")]
			public string dbConnection;

            [XmlElement("job_accounting_settings")]
            public CJobAccountingSettings jaSettings;

            /// <summary>
            /// XmlSerializer runs this constructor before filling fields, so these three objects
            /// exist even when their elements are missing. The other three nested settings do not,
            /// and getters that dereference them throw NullReferenceException in that case.
            /// </summary>
            public AppSettings()
            {
                discoverySettings=new DiscoverySettings();
                snmpSettings=new SNMPSettings();
                jaSettings=new CJobAccountingSettings();
            }

            public class DiscoverySettings
            {
                /// <summary>
                /// Each subnet is a separate subnet element inside subnets;
                /// CUATConfig.SetDiscoveryScope fills it with broadcast addresses.
                /// </summary>
                [System.Xml.Serialization.XmlArray("subnets")]
                [System.Xml.Serialization.XmlArrayItem("subnet",typeof(string))]
                public string[] subNets;

                [XmlArray("supported_models")]
				[XmlArrayItem("supported_model",typeof(SupportedPrinterModel))]
                public SupportedPrinterModel[] supportedPrinterModels;

                [XmlArray("unsupported_models")]
				[XmlArrayItem("unsupported_model",typeof(UnsupportedPrinterModel))]
                public UnsupportedPrinterModel[] unsupportedPrinterModels;
            
                public class SupportedPrinterModel
                {
                    /// <summary>
                    /// Matched exactly against printer group names and against the names callers
                    /// pass to CUATConfig lookups.
                    /// </summary>
                    [XmlAttribute(AttributeName="name",DataType="string")]
                    public string  modelName="";
                    [XmlAttribute(AttributeName="SysObjectID",DataType="string")]
                    public string sysObjectID="";
                    [XmlAttribute(AttributeName="MIB",DataType="string")]
                    public string mib="pwg";
                    [XmlAttribute(AttributeName="xmlData",DataType="boolean")]
                    public bool xmlData=false;
                    [XmlAttribute(AttributeName="discover",DataType="boolean")]
                    public bool canDiscover=true;
                    /// <summary>
                    /// Default separator value 9 is written as a short attribute.
                    /// </summary>
                    [XmlAttribute(AttributeName="separator",DataType="short")]
                    public short separator=9;
                    [XmlAttribute(AttributeName="mediacost",DataType="boolean")]
                    public bool canmediacost=true;
                    [XmlElement("supplies_cost_url")]
                    public string suppliesCostURL="";
                }

                public class UnsupportedPrinterModel
                {
                    [XmlAttribute(AttributeName="name",DataType="string")]
                    public string modelName;
                    [XmlAttribute(AttributeName="SysObjectID",DataType="string")]
                    public string sysObjectID;
                }
            }

            public class DiscoveryType
            {
                [XmlElement("disctype")]
                public string discType="broadcast";
            }

            public class SNMPSettings
            {
                [XmlElement("community")]
                public string communityName="public";
            }
            public class CSVPathSettings
            {
                [XmlElement("csvpath")]
                public string csvFilePath="public";
            }
            public class CSVEnabled
            {
                [XmlElement("downloadtocsv")]
                public string csvenabled="public";
            }

            public class CJobAccountingSettings
            {
                [XmlArray("DatFileFields")]
                [XmlArrayItem("DatFileField",Type=typeof(CJobAccountingDatField))]
                public CJobAccountingDatField[] datFileFields;
                [XmlArray("SNMP_job_accounting_MIBs")]
				[XmlArrayItem("SNMP_job_accounting_MIB",Type=typeof(CSNMPJobAccounting))]
                public CSNMPJobAccounting[] snmpJASettings;

                public class CJobAccountingDatField
                {
                    [XmlArray("DatFileFieldNames")]
                    [XmlArrayItem("DatFileFieldName",Type=typeof(string))]
                    public string[] datFieldNames;
                    [XmlElement("PropertyName")]
                    public string propertyName;
                }

                public class CSNMPJobAccounting
                {
                    [XmlElement("MIB")]
                    public string mib;
                    [XmlElement("RecordCountOID")]
                    public string recordCountOID;
                    [XmlArray("SNMPOIDs")]
                    [XmlArrayItem("SNMPOID",Type=typeof(CSNMPOID))]
                    public CSNMPOID[] snmpOIDs;
                }
                public class CSNMPOID
                {
                    [XmlElement("OID")]
                    public string oid;
                    [XmlElement("PropertyName")]
                    public string propertyName;
                }
            }
        }
        public CUATConfigFile()
        {
            appSettings=new AppSettings();
            version=Assembly.GetExecutingAssembly().GetName().Version.ToString(3);
        }
    }
}
