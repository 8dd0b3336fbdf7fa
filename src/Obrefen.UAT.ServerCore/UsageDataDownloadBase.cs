using Obrefen.UAT.BusinessObjects;

namespace Obrefen.UAT.ServerCore
{	
	/// <summary>
	/// Represents the base class for usage data downloader
	/// </summary>
	internal abstract class CJobDataDownload
	{				
		/// <summary>
		/// Download job accounting data for the specified printer
		/// </summary>
		/// <param name="printer">Printer object</param>
		/// <returns>Download file name</returns>
		abstract public string DownloadJobRecords(CPrinter printer);
				
		/// <summary>
		/// Parse job accounting data for the printer
		/// </summary>
		/// <param name="filePath">File to open and parse</param>
		/// <param name="separator">The character that separates the fields in the record</param>
		/// <returns></returns>
		abstract public CDownloadedJobRecordCollection Parse(string filePath, char separator);		
	}
}
