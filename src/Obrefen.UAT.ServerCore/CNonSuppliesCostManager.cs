/*
 * Moves non-supplies costs between callers and the data store and translates between XML strings
 * and cost collections. A per-printer read is run through CNonSuppliesCostQuery and its result is
 * serialized to XML text. An update deserializes XML text into a collection and hands it to the
 * query object, which replaces the stored rows of every printer in that collection. A range read
 * turns optional en-US date strings into DateTime bounds and returns the collection itself,
 * unserialized. Input checks return INVALID_INPUT_PARAMETER codes; data and serialization failures
 * surface as exceptions, so callers must handle both.
 */
using System;
using System.Globalization;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using System.Collections.Specialized;

using Obrefen.UAT.UATDataManager;
using Obrefen.UAT.BusinessObjects;

namespace Obrefen.UAT.ServerCore
{
    /// <summary>
    /// Summary description for CNonSuppliesCostManager.
    /// </summary>
    public class CNonSuppliesCostManager:INonSuppliesCostManager
    {
        public CNonSuppliesCostManager()
        {
        }

        #region Methods Implementing INonSuppliesCostManager.

        /// <summary>
        /// This method retrieves the Non-Supplies Cost from the data source and returns the Non-Supplies Cost as 
        /// a serialized string.
        /// </summary>
        /// <param name="printerMacAddress"></param>
        /// <param name="nonSuppliesCost"></param>
        public int GetNonSuppliesCost(string printerMacAddress, out string nonSuppliesCost)
        {
            CNonSuppliesCostQuery objCNonSuppliesCostQuery = null;
            CNonSuppliesCostCollection objCNonSuppliesCostCollection = null;

            // The out parameter has to be assigned before the early return, so callers get an
            // empty string together with the error code.
            if( printerMacAddress == null || printerMacAddress == "")
            {
                nonSuppliesCost = "";
                return (int)enErrorCodes.INVALID_INPUT_PARAMETER;
            }

            try
            {
                objCNonSuppliesCostQuery = new CNonSuppliesCostQuery();
                objCNonSuppliesCostCollection = new CNonSuppliesCostCollection();
                // The query call supplies the collection, replacing the empty one created just
                // above; a printer with no stored rows yields an empty collection rather than
                // null.
                objCNonSuppliesCostCollection = objCNonSuppliesCostQuery.GetNonSuppliesCost(printerMacAddress);
                nonSuppliesCost = SerializeNonSuppliesCostCollection(objCNonSuppliesCostCollection);
            }
            catch(UATException objUATException)
            {
                throw objUATException;
            }
            catch(Exception exp)
            {
                throw exp;
            }
            // Success is returned whether or not any rows were found, so an empty serialized
            // collection is a valid result.
            return (int)enErrorCodes.UAT_SUCCESS;
        }

        /// <summary>
        /// Method to replace the Non-Supplies Costs of the printers contained in the given serialized 
        /// collection. The existing costs of each printer are deleted and the given costs are inserted.
        /// </summary>
        /// <param name="nonSuppliesCost"></param>
        public int UpdateNonSuppliesCost(string nonSuppliesCost)
        {
            CNonSuppliesCostQuery objCNonSuppliesCostQuery = null;
            CNonSuppliesCostCollection objCNonSuppliesCostCollection = null;

            // Only null or empty text is rejected here; malformed XML is caught later by the
            // deserializer, which throws instead of returning a code.
            if(nonSuppliesCost == null || nonSuppliesCost == "")
            {
                return (int)enErrorCodes.INVALID_INPUT_PARAMETER;
            }
            try
            {
                objCNonSuppliesCostQuery = new CNonSuppliesCostQuery();
                objCNonSuppliesCostCollection = DeSerializeNonSuppliesCostCollection(nonSuppliesCost);
                // When the XML holds no entries the database is not touched and success is still
                // returned, so a printer's existing costs survive an empty update.
                if( objCNonSuppliesCostCollection != null && objCNonSuppliesCostCollection.Count > 0 )
                {
                    objCNonSuppliesCostQuery.UpdateNonSuppliesCost(objCNonSuppliesCostCollection);
                }
            }
            catch(UATException objUATException)
            {
                throw objUATException;
            }
            catch(Exception exp)
            {
                throw exp;
            }
            return (int)enErrorCodes.UAT_SUCCESS;

        }

        /// <summary>
        /// This method retrieves the Non-Supplies Cost of the given printers within the given dates 
        /// from the data source.
        /// </summary>
        /// <param name="printerMacAddresses"></param>
        /// <param name="startDate"></param>
        /// <param name="endDate"></param>
        /// <param name="nonSuppliesCost"></param>
        public int GetNonSuppliesCost( StringCollection printerMacAddresses, string startDate, string endDate, out CNonSuppliesCostCollection nonSuppliesCost)
        {
            DateTime dtStartDate;
            DateTime dtEndDate;
            // The en-US culture with user overrides disabled fixes parsing to month/day/year,
            // whatever the server's regional settings are.
            CultureInfo culture = new CultureInfo("en-US", false);
            CNonSuppliesCostQuery objCNonSuppliesCostQuery = null;

            try
            {
                objCNonSuppliesCostQuery = new CNonSuppliesCostQuery();
                // A missing start date becomes DateTime.MinValue and a missing end date becomes
                // DateTime.MaxValue, which leaves that side of the range open.
                if(startDate == null || startDate == "")
                    dtStartDate = DateTime.MinValue;
                else
                    dtStartDate = Convert.ToDateTime(startDate, culture);

                if(endDate == null || endDate == "")
                    dtEndDate = DateTime.MaxValue;
                else
                    dtEndDate = Convert.ToDateTime(endDate, culture);

                nonSuppliesCost = objCNonSuppliesCostQuery.GetNonSuppliesCost(printerMacAddresses, dtStartDate, dtEndDate);
            }
            catch(UATException exp)
            {
                throw exp;
            }
            catch(Exception exp)
            {
                throw exp;
            }
            return (int)enErrorCodes.UAT_SUCCESS;
        }

        #endregion //Methods Implementing INonSuppliesCostManager.




        /// <summary>
        /// deserializes the string and returns the CNonSuppliesCostCollection 
        /// </summary>
        /// <param name="nonSuppliesCost"></param>
        private CNonSuppliesCostCollection DeSerializeNonSuppliesCostCollection(string nonSuppliesCost)
        {
            CNonSuppliesCostCollection nonSuppliesCostCollection;
            XmlSerializer objUATXMLSerializer   = new XmlSerializer(typeof(CNonSuppliesCostCollection));
            TextReader objReader = new StringReader(nonSuppliesCost);
            XmlReaderSettings objSettings = new XmlReaderSettings();
            // Input that contains a DTD makes the reader throw, and the null resolver stops any
            // external resource from being fetched during parsing.
            objSettings.DtdProcessing = DtdProcessing.Prohibit;
            objSettings.XmlResolver = null;
        
            //deserializing
            nonSuppliesCostCollection = (CNonSuppliesCostCollection)objUATXMLSerializer.Deserialize(XmlReader.Create(objReader, objSettings));            

            //close the  texreader
            objReader.Close();
            return nonSuppliesCostCollection;
        }

        /// <summary>
        /// serializes the NonSuppleisCostCollection
        /// </summary>
        /// <param name="nonSuppliesCostCollection"></param>
        private string SerializeNonSuppliesCostCollection(CNonSuppliesCostCollection nonSuppliesCostCollection)
        {
            try
            {
                XmlSerializer objXMLSerializer = new XmlSerializer(typeof(CNonSuppliesCostCollection));
                TextWriter txtWriter = new StringWriter();
                    
                objXMLSerializer.Serialize(txtWriter,nonSuppliesCostCollection);
                //close the Text Writer
                txtWriter.Close();
                // StringWriter keeps its buffer after Close, so ToString still returns the
                // complete XML.
                return txtWriter.ToString();
            }
            catch(Exception exp)
            {
                // Every serializer failure is rethrown as a UATException with EXCEPTION_SERIALIZE,
                // carrying only the original message.
                UATException objExp = new UATException(enErrorCodes.EXCEPTION_SERIALIZE, exp.Message);
                throw objExp;
            }
        }
    }
}
