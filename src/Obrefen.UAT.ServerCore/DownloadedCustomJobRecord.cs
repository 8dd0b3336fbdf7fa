/*
 * Holds the paper type, custom media type and paper size of one custom job record as plain
 * strings, each starting empty so a field that is never set reads as "" rather than null.
 */
using Obrefen.UAT.BusinessObjects;


namespace Obrefen.UAT.ServerCore
{
	/// <summary>
    /// Represent the custom job records that downloaded from SNMP 
	/// </summary>
    class CDownloadedCustomJobRecord
    {
        string paperType = "";
        string customType = "";
        string paperSize = "";


        public CDownloadedCustomJobRecord()
        {
            paperType = "";
            customType = "";
            paperSize = "";
        }

        public string PaperType
        {
            get { return paperType; }
            set { paperType = value; }
        }

        /// <summary>
        /// CustomMediaType reads and writes the customType field, so the property and field names
        /// differ.
        /// </summary>
        public string CustomMediaType
        {
            get { return customType; }
            set { customType = value; }
        }

        public string PaperSize
        {
            get { return paperSize; }
            set { paperSize = value; }
        }

    }
}
