using System;
using System.Collections.Generic;

namespace Obrefen.UAT.BusinessObjects
{
    /// <summary>
    /// A printer as discovery finds it and the database keeps it.
    /// </summary>
    public class CPrinter
    {
        public string MacAddress { get; set; } = "";
        public string IPAddress { get; set; } = "";
        public string PrinterName { get; set; } = "";
        public string PrinterModel { get; set; } = "";
        public string SysObjectID { get; set; } = "";
        public bool CanDownload { get; set; }
        public int DownloadStatus { get; set; }
        public DateTime LastJobDate { get; set; }
        public DateTime LastDownloadDate { get; set; }
    }

    public class CPrinterCollection : List<CPrinter>
    {
    }

    /// <summary>
    /// A printer group: a model group made by discovery, or one the user makes.
    /// </summary>
    public class CPrinterGroup
    {
        public string GroupID { get; set; } = "";
        public string GroupName { get; set; } = "";
        public string SysObjectID { get; set; } = "";
        public bool IsModelGroup { get; set; }
        public CPrinterCollection printerCollection = new CPrinterCollection();
    }

    public class CPrinterGroupCollection : List<CPrinterGroup>
    {
    }
}
