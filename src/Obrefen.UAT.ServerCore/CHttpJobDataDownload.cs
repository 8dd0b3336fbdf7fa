/*
 * Fetches a printer's job accounting data file over HTTP and turns its delimited text into
 * CDownloadedJobRecord objects. The constructor reads the remote file name from the assembly's
 * resources. DownloadJobRecords tries the device's IPv4 address first, then its IPv6 address, then
 * the IPv6 address with a zone ID, and saves the file in the current directory. Parse reads that
 * file, uses the configured job accounting settings to map header columns to record property
 * names, and sets each property by reflection according to its type. A shared cancel flag in
 * CUsageDataManager can stop parsing part way and empty the result.
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using System.Reflection;
using System.IO;
using System.Net;
using System.Resources;
using System.Globalization;
using Obrefen.UAT.BusinessObjects;
using Obrefen.UAT.UATDataManager;
namespace Obrefen.UAT.ServerCore
{
	/// <summary>
	/// This is http job data download child class
	/// </summary>
	internal class CHttpJobDataDownload : CJobDataDownload
    {
        #region Constructor
        /// <summary>
        /// Get required values from resource file
        /// </summary>
        public CHttpJobDataDownload ()
        {
            // The resource set is looked up by its base name in this assembly; GetString returns
            // null when a key is missing.
            ResourceManager rmUATJobAccountLib = new ResourceManager("Obrefen.UAT.ServerCore.UATServerCore",
                System.Reflection.Assembly.GetExecutingAssembly());
            // Used as the last segment of every URL that DownloadJobRecords builds.
            datFileName = rmUATJobAccountLib.GetString("DAT_FILE_NAME");
            csvFileName = rmUATJobAccountLib.GetString("CSV_FILE_NAME");
        }
        #endregion Constructor

        #region Local Parameter Declaration
        //get dat file name from UATServerCore.resx file
        private string datFileName;
        private string csvFileName;
        #endregion Local Parameter Declaration


		#region Override Function
        /// <summary>
        ///  This class donwload the job accounting .dat file from supported devices to current case data folder.
        ///  Donloaded .dat file is used by the CDownloadedJobRecordCollection class to generate the .dat.csv
        /// </summary>
        /// <param name="printer">List of Device Installed information</param>
        /// <returns>returns file location of downloaded data files</returns>
        public override string  DownloadJobRecords(CPrinter printer)
        {
            using WebClient myWebClient = new WebClient();
            // Filled by the IPv6 branch and read again by its zone-ID retry, which saves to the
            // same path.
            string url;
            string filePath = "";
            try
            {
                // A null printer skips the block and reaches the final return null, so a null
                // result can mean either no printer or a failed download.
                if(printer!=null)
                {
                    //download file from web server
                    string ipAddressV4 = "", ipAddressV6 = "";

                    // Splits printer.IPAddress into IPv4 and IPv6 forms; an empty string marks a
                    // form the device lacks, and the branches below test for exactly that.
                    DiscoveryHelper.GetIPAddresses(printer.IPAddress, out ipAddressV4, out ipAddressV6);
                    if(ipAddressV4 != "")
                    {
                        try
                        {
                            // These two models serve the file under /jobs/, so the URL gets that
                            // extra segment; every other model serves it at the web root.
                            if(printer.PrinterModel.Equals("Phaser 6700") || printer.PrinterModel.Equals("Phaser 7800"))
                            {
                                //The Phaser 6700/7800 has the job accounting .DAT file redirected to the jobs folder
                                url = "http://"+ ipAddressV4 +"/jobs/"+ datFileName;
                            }
                            else
                            {
                                url = "http://"+ ipAddressV4 +"/"+ datFileName;
                            }
                            // The local copy is named after the address, so each device gets its
                            // own file and a later download from the same address replaces it.
                            filePath =  Path.Combine(Directory.GetCurrentDirectory(), ipAddressV4 + ".dat");

                            // DownloadFile throws on any network or HTTP error, which sends
                            // control to the catch below.
                            myWebClient.DownloadFile(url,filePath);
                            return filePath;
                        }
                        catch
                        {
                            // After an IPv4 failure, the IPv6 attempt below runs only if the
                            // device also has an IPv6 address; otherwise the method gives up here.
                            if(ipAddressV6 == "")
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
                                // IPv6 literals must be in square brackets inside a URL so their
                                // colons are not read as a port separator.
                                url = "http://[" + ipAddressV6 + "]/jobs/" + datFileName;
                            }
                            else
                            {
                                url = "http://[" + ipAddressV6 + "]/" + datFileName;
                            }
                            // Colons are not allowed in Windows file names, so each ':' becomes
                            // '_', and '::' becomes '__'.
                            filePath = Path.Combine(Directory.GetCurrentDirectory(), ipAddressV6.Replace(':', '_') + ".dat");

                            myWebClient.DownloadFile(url, filePath);
                        }
                        catch
                        {
                            string zoneID = "";
                            // A link-local IPv6 address may need the host's zone ID; if one is
                            // found, the download is retried with it inside the brackets.
                            if (DiscoveryHelper.GetIPv6ZoneID(out zoneID))
                            {
                                if (printer.PrinterModel.Equals("Phaser 6700") || printer.PrinterModel.Equals("Phaser 7800"))
                                {
                                    url = "http://[" + ipAddressV6 + zoneID + "]/jobs/" + datFileName;
                                }
                                else
                                {
                                    url = "http://[" + ipAddressV6 + zoneID + "]/" + datFileName;
                                }
                                // Reuses the file path set in the try block; if this retry throws
                                // too, the outer catch returns null.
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
                    // Reached only after one of the two IPv6 downloads succeeded.
                    return filePath;
                }
            }
            catch
            {
                // Any failure not handled above, such as a null PrinterModel, turns into a null
                // result.
                return null;
            }
            return null;
        }


        /// <summary>
        /// This function reads downloaded .dat file and 
        /// parses data items and stores into CDownloadedJobRecord class  and finally returns CDownloadedJobRecordCollection
        /// </summary>
        /// <param name="datFilePath">downloaded .dat file location</param>
        /// <param name="separator">field separator character</param>
        /// <returns>returns the collections of datCsvFile record</returns>
        public override CDownloadedJobRecordCollection Parse(string datFilePath, char separator)
        {
			// The empty collection doubles as the result for an empty file, a file with no
			// recognised columns, and a cancelled parse.
			CDownloadedJobRecordCollection datCsvFileRecords  = new CDownloadedJobRecordCollection();
            try
            {
                // The whole file is read into memory at once and then split into lines.
                StreamReader objSreadReader = new StreamReader(datFilePath);
                CUATConfig cfgFileHelper = new CUATConfig();
                string entireData = objSreadReader.ReadToEnd();
                objSreadReader.Close();
                if (entireData == null || entireData.Length == 0)
                {
                    return datCsvFileRecords;
                }

                // Lines are split on '\n' only, so a '\r' from Windows line endings stays at the
                // end of each line; the Trim calls on headers and fields remove it.
                char[] lineSeparator = { '\n' };
                char[] percentSign = { '%' };
                char[] fieldSeparator = { separator };

                StringCollection columns = new StringCollection(); 
                Hashtable columnProperties = new Hashtable();

                // The settings give, for each record property, a list of column names that may
                // carry it in the file.
                CUATConfigFile.AppSettings.CJobAccountingSettings jobAccountSettings = cfgFileHelper.GetJobAccountingSettings();
                Type thisType =  typeof(CDownloadedJobRecord);
                PropertyInfo[] properties = thisType.GetProperties(BindingFlags.Instance | 
                                                                   BindingFlags.Public);

                string[] datCsvRecords = entireData.Split(lineSeparator);
                if (datCsvRecords.Length <= 0)
                {
                    return datCsvFileRecords;
                }

                // The first line is taken as the header row, and its fields name the columns.
                string[] headers = datCsvRecords[0].Split(fieldSeparator);
                foreach (string header in headers)
                {
                    // Header names are upper-cased here and config names below, so the match
                    // ignores case.
                    columns.Add(header.Trim().ToUpper());
                }

                // Builds a map from column index to property name; IndexOf returns the first
                // match, so a repeated header name maps only its first column.
                foreach (CUATConfigFile.AppSettings.CJobAccountingSettings.CJobAccountingDatField jobAccountingField in jobAccountSettings.datFileFields)
                {
                    foreach (string  datFileField in jobAccountingField.datFieldNames)
                    {
                        if (columns.Contains(datFileField.ToUpper()))
                        {
                           // Hashtable.Add throws if the index is already mapped, for example when
                           // two configured fields name the same column; the exception leaves
                           // Parse through the rethrow below.
                           columnProperties.Add(columns.IndexOf(datFileField.ToUpper()),jobAccountingField.propertyName);
                        }
                    }
                }

                // No header matches any configured name, so no row could fill any property.
                if (columnProperties.Count == 0)
                {
                    return datCsvFileRecords;
                }

                // Starts at 1 to skip the header row.
                for (int i = 1; i < datCsvRecords.Length; i++)
                {
                    // The cancel flag is checked before each line, and a cancelled parse returns
                    // nothing rather than a partial list.
                    if (CUsageDataManager.isCancelClick)
                    {
                        datCsvFileRecords.Clear();
                        return datCsvFileRecords;
                    }

                    string row = datCsvRecords[i];
                    // Empty lines, such as the one left after a trailing '\n', are skipped.
                    if (row != "")
                    {
                        string[] filedata = row.Split(fieldSeparator);
                        CDownloadedJobRecord datCsvRecord = new CDownloadedJobRecord();
                        // Cleared by the first field that fails to convert, which ends the row and
                        // keeps its record out of the result.
                        bool parsedDataNotForBlank = true;

                        // A row with fewer fields than the header leaves the missing properties at
                        // their defaults; fields past the mapped columns are ignored.
                        for (int j = 0; j < filedata.Length; j++)
                        {
                            if (!parsedDataNotForBlank) { break; }

                            filedata[j] = filedata[j].Trim();
                            string columnName = null;

                            if (columnProperties.ContainsKey(j))
                            {
                                columnName = columnProperties[j].ToString();
                            }

                            if (columnName != null && columnName != "")
                            {
                                // The mapped name is matched against every public instance
                                // property of CDownloadedJobRecord by exact name.
                                foreach (PropertyInfo info in properties)
                                {
                                    if (info.Name == columnName)
                                    {
                                        try
                                        {
                                            // en-US fixes the decimal point and date order, so the
                                            // result does not depend on the machine's regional
                                            // settings.
                                            CultureInfo enCulture = new CultureInfo("en-US", false);

                                            // Properties of any type other than these four are
                                            // left unset without error.
                                            switch (info.PropertyType.FullName)
                                            {
                                                case "System.Int64":
                                                    info.SetValue(datCsvRecord, Convert.ToInt64(filedata[j], enCulture), null);
                                                    break;
                                                case "System.String":
                                                    info.SetValue(datCsvRecord, filedata[j], null);
                                                    break;
                                                case "System.Double":
                                                    // A trailing percent sign is removed before
                                                    // conversion, so "12.5%" becomes 12.5.
                                                    info.SetValue(datCsvRecord, Convert.ToDouble(filedata[j].TrimEnd(percentSign), enCulture), null);
                                                    break;
                                                case "System.DateTime":
                                                    info.SetValue(datCsvRecord, Convert.ToDateTime(filedata[j], enCulture), null);
                                                    break;
                                            }
                                        }
                                        catch
                                        {
                                            // The break leaves the property loop; the check at the
                                            // top of the field loop then ends the row.
                                            parsedDataNotForBlank = false;
                                            break;
                                        }
                                    }
                                }
                            }
                        }

                        if (parsedDataNotForBlank)
                        {
                            datCsvFileRecords.Add(datCsvRecord);
                        }
                    }
                }
            }

            catch(Exception exc)
            {
                // Failures such as a missing file or a duplicate column mapping reach the caller
                // as exceptions, whereas DownloadJobRecords returns null instead.
                throw (exc);
            }

            return datCsvFileRecords;


        }
        #endregion Override Function


    }
}
