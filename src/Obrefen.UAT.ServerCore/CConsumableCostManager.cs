/*
 * Carries consumable cost and capacity data between callers and the data layer as XML strings.
 * Reads pass a printer model or model list to a CConsumableCostQuery and serialize the resulting
 * CConsumableCostCollection with XmlSerializer. Updates deserialize the caller's XML into a
 * collection before handing it to the query object. Each public method returns an enErrorCodes
 * value as an int, giving INVALID_INPUT_PARAMETERS for missing input and rethrowing any exception
 * it catches. A separate currency helper reads the system default locale through kernel32 to
 * report the server's currency symbol and ISO code.
 */
using System;
using System.Collections;
using System.IO;
using System.Xml.Serialization;
using Obrefen.UAT.BusinessObjects;
using Obrefen.UAT.UATDataManager;
using System.Runtime.InteropServices;
using System.Globalization;


namespace Obrefen.UAT.ServerCore
{
    public class CConsumableCostManager : IConsumableCostManager
    {
		//Retrieves Locale Information
		[DllImport("kernel32", CharSet = CharSet.Unicode)]
        public static extern int GetLocaleInfo(int Locale, int LCType, [In, MarshalAs(UnmanagedType.LPWStr)] String lpLCData,int cchData);

		/// <summary>
		/// These three values are passed to GetLocaleInfo by GetServerCurrency: the two information
		/// types ask for the language name and the country name, and the third selects the system
		/// default locale.
		/// </summary>
		private Int32  LOCALE_SISO639LANGNAME = 0x0059;
		private Int32  LOCALE_SISO3166CTRYNAME = 0x005A;
		private Int32  LOCALE_SYSTEM_DEFAULT = 0x0800;


        public CConsumableCostManager()
        {
        }

		/// <summary>
		/// Validates the model, runs one query and returns the XML text of the cost collection in
		/// currentCost. On invalid input currentCost is set to an empty string, so the out
		/// parameter is assigned before the early return.
		/// </summary>
		public int  GetCurrentCost(string lngCode, string printerModel, 
										out string  currentCost)
		{
			//Check for NULL printer Model.
			if(printerModel == null || printerModel == "")
			{
				currentCost = "";
				return (int)enErrorCodes.INVALID_INPUT_PARAMETERS;
			}
			try
			{
				CConsumableCostQuery costQuery = new CConsumableCostQuery();
				CConsumableCostCollection costCollection;
				costCollection = costQuery.GetConsumablesCost(printerModel);
				currentCost = SerializeConsumableCostCollection(costCollection);
			}
			catch (UATException e)	
			{
				throw e;
			}
			catch (Exception e)	
			{
				throw e;
			}
			return (int)enErrorCodes.SUCCESS;
		}

		/// <summary>
		/// Same flow for a list of models. Only null is rejected, so an empty list still reaches
		/// the query.
		/// </summary>
		public int  GetCurrentCost(string lngCode, ArrayList printerModels, 
									out string  currentCost)
		{
			if(printerModels == null)
			{
				currentCost = "";
				return (int)enErrorCodes.INVALID_INPUT_PARAMETERS;
			}
			try
			{
				CConsumableCostQuery costQuery = new CConsumableCostQuery();
				CConsumableCostCollection costCollection;
				costCollection = costQuery.GetConsumablesCost(printerModels);

				currentCost = SerializeConsumableCostCollection(costCollection);
			}
			catch (UATException e)	
			{
				throw e;
			}
			catch (Exception e)	
			{
				throw e;
			}
			return (int)enErrorCodes.SUCCESS;
		}

		/// <summary>
		/// Deserializes the caller's XML into a cost collection and writes it through the query
		/// object. A null or empty deserialized collection yields NO_COST_UPDATED instead of an
		/// update, while malformed XML surfaces as the XmlSerializer exception.
		/// </summary>
		public int  UpdateNewCost(string lngCode, string newCost)
		{
			//Check for NULL cost data.
			if(newCost == null || newCost == "")
			{
				return (int)enErrorCodes.INVALID_INPUT_PARAMETERS;
			}
			
			try
			{
				CConsumableCostQuery costQuery = new CConsumableCostQuery();
				CConsumableCostCollection costCollection;
				costCollection = DeSerializeConsumableCostCollection(newCost);

				if((costCollection != null) && (costCollection.Count > 0))
				{
					costQuery.UpdateNewCost(costCollection);
				}
				else
				{
					return (int)enErrorCodes.NO_COST_UPDATED;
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
			return (int)enErrorCodes.SUCCESS;
		}

        /// <summary>
		/// Method to Update the Consumable Capacities.
		/// </summary>
		public int UpdateConsumableCapacity(string lngCode, string capacityConsts)
		{
			//Check for NULL capacityConsts.
			if(capacityConsts == null || capacityConsts == "")
			{
				return (int)enErrorCodes.INVALID_INPUT_PARAMETERS;
			}

			try
			{
				// Unlike UpdateNewCost, the deserialized capacity collection is passed on without
				// a null or count check.
				CConsumableCostQuery costQuery = new CConsumableCostQuery();
				CConsumableCapacityCollection capacityCollection;
				capacityCollection = DeSerializeConsumableCapacityCollection(capacityConsts);
				costQuery.UpdateConsumableCapacities(capacityCollection);
			}
			catch (UATException e)	
			{
				throw e;
			}
			catch (Exception e)	
			{
				throw e;
			}	
			return (int)enErrorCodes.SUCCESS;
		}

        /// <summary>
        /// There is no input check: printerModel goes straight to CUATConfig.GetWebCostURL.
        /// </summary>
        public int GetConsumableCostURL(string printerModel, out string url)
        {
            try
            {
                CUATConfig uat = new CUATConfig();
                url = uat.GetWebCostURL(printerModel);
            }
            catch (UATException e)
            {
                throw e;
            }
            catch (Exception e)
            {
                throw e;
            }
            return (int)enErrorCodes.SUCCESS;

        }

		#region Currency Functions.

		public int GetServerCurrency(out string symbol, out string code)
		{
			symbol = null;
			code = null;
			try
			{
				
				// Calling with a null buffer and a zero length returns the required size in
				// characters, including the terminating null. The second call fills a buffer of
				// that size.
				Int32 locale = GetLocaleInfo(LOCALE_SYSTEM_DEFAULT,LOCALE_SISO3166CTRYNAME,null,0);
				string locale2 = new string(' ',locale);
				GetLocaleInfo(LOCALE_SYSTEM_DEFAULT,LOCALE_SISO3166CTRYNAME,locale2,locale);
				// Keeps only the first two characters. A two-letter country name reports a size of
				// 3, so Remove(2, 1) drops the trailing null and leaves the two letters.
				locale2 = locale2.Remove(2,(locale-2));
		
				Int32 lang = GetLocaleInfo(LOCALE_SYSTEM_DEFAULT,LOCALE_SISO639LANGNAME,null,0);
				string lang2 = new string(' ',lang);
				GetLocaleInfo(LOCALE_SYSTEM_DEFAULT,LOCALE_SISO639LANGNAME,lang2,lang);
				// Drops only the last character, the terminator. A two-letter language name
				// reported as 3 keeps indexes 0 and 1.
				lang2 = lang2.Remove(lang-1,1);
				
				// Builds a specific culture name such as en-US from the two parts, with the
				// country part uppercased. A combination that .NET does not know makes the
				// constructor throw, and the catch rethrows it.
				CultureInfo cInfo = new CultureInfo(lang2 +  "-" + locale2.ToUpper());
				NumberFormatInfo nfi = cInfo.NumberFormat;
				symbol = nfi.CurrencySymbol;
			
				// RegionInfo built from the culture's LCID supplies the ISO 4217 currency code,
				// while the symbol comes from that culture's number format.
				RegionInfo rInfo = new RegionInfo(cInfo.LCID);
				code = rInfo.ISOCurrencySymbol;

				return (int)enErrorCodes.SUCCESS;
			}
			catch (Exception e)	
			{
				throw e;
			}	

		}

		#endregion
   
		private CConsumableCostCollection DeSerializeConsumableCostCollection(string consumableCost)
		{
			CConsumableCostCollection costCollection;
			XmlSerializer deserializer = new XmlSerializer(typeof(CConsumableCostCollection)); 
			TextReader txtreader = new StringReader(consumableCost); 
			costCollection = (CConsumableCostCollection)deserializer.Deserialize(txtreader); 
			txtreader.Close(); 

			return costCollection;
		}

		/// <summary>
		/// Any serialization error is rethrown as a UATException carrying SERIALIZATION_FAILED and
		/// the original message, so callers see one error code for this step.
		/// </summary>
		private string SerializeConsumableCostCollection(CConsumableCostCollection consumableCostCollection)
		{
			try
			{
				XmlSerializer serializer = new XmlSerializer(typeof(CConsumableCostCollection));
				TextWriter txtwriter = new StringWriter() ;
				serializer.Serialize(txtwriter, consumableCostCollection);
				txtwriter.Close(); 
				// A StringWriter keeps its text after Close, so ToString still returns the full
				// XML.
				return txtwriter.ToString() ;
			}
			catch(Exception e)
			{
				UATException uatException;
				uatException = new UATException(enErrorCodes.SERIALIZATION_FAILED, e.Message);
				throw uatException;
				
			}
		}

		private CConsumableCapacityCollection DeSerializeConsumableCapacityCollection(string consumableCapacities)
		{
			CConsumableCapacityCollection capacityCollection;
			XmlSerializer deserializer = new XmlSerializer(typeof(CConsumableCapacityCollection)); 
			TextReader txtreader = new StringReader(consumableCapacities); 
			capacityCollection = (CConsumableCapacityCollection)deserializer.Deserialize(txtreader); 
			txtreader.Close(); 

			return capacityCollection;
		}
	}
}
