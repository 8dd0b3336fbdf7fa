/*
 * Reads and writes consumable cost rows in COST_TABLE and consumable capacity rows in
 * CAPACITY_CONSTANT for printer models. It builds the SQL text with string.Format, passing quoted
 * names through single-quote escaping, and maps each returned row into business objects. Each data
 * method follows the same steps: create a CUATDataSet for the table, get its DataSet, and run
 * ExecuteQuery or ExecuteNonQuery with the connection string read in the constructor. The cost
 * readers that take no date append a synthetic INCLUDE_MEDIA entry carrying a configuration flag.
 * UpdateNewCost removes such an entry from the end of its input, writes the flag back to
 * configuration, then saves costs and asks CJobDatabase to recompute usage record costs for the
 * affected models.
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using System.Data.Odbc;
using System.Data;
using System.Data.SqlClient;
using System.Globalization;

namespace Obrefen.UAT.ServerCore
{
	public class CConsumableCostQuery
	{
		
		/// <summary>
		/// Read once in the constructor and passed to every ExecuteQuery and ExecuteNonQuery call
		/// this instance makes.
		/// </summary>
		private string dbConnection = "";

        	/// <summary>
        	/// A CUATConfig is created here only to obtain the connection string; the methods that
        	/// need the include-media setting create their own CUATConfig.
        	/// </summary>
        	public CConsumableCostQuery()
		{
			CUATConfig uatConfig = new CUATConfig();
			dbConnection = uatConfig.GetDBConnectionString();
		}

		/// <summary>
		/// Doubles each single quote so the value can sit inside a '...' SQL literal, e.g. a'b
		/// becomes a''b. Every quoted printer model and consumable name in this class goes through
		/// here. Null stays null, which string.Format renders as nothing, giving ''.
		/// </summary>
		private static string EscapeSqlValue(string value)
		{
			if (value == null)
				return null;
			return value.Replace("'", "''");
		}
		
		/// <summary>
		/// Returns one cost per consumable name for a single model, keeping the row with the latest
		/// effective date, and then an INCLUDE_MEDIA entry as the last item.
		/// </summary>
		public Obrefen.UAT.BusinessObjects.CConsumableCostCollection GetConsumablesCost(string printerModel)
		{
			DataSet dataSet = null;
			string strSqlCommand;
			string strBool;
			Obrefen.UAT.BusinessObjects.CConsumableCostCollection consumableCostCollection = new Obrefen.UAT.BusinessObjects.CConsumableCostCollection();
			int nReturn;
			int index;
			Obrefen.UAT.UATDataManager.CUATDataSet uatDataSet = null;
            Obrefen.UAT.BusinessObjects.CConsumableCost existingCost = null;

			try
			{
				String[] tables = {"COST_TABLE"};
				uatDataSet = new Obrefen.UAT.UATDataManager.CUATDataSet(tables);
					
				Obrefen.UAT.UATDataManager.CUATDatabase uatDatabase = new Obrefen.UAT.UATDataManager.CUATDatabase();
				new Obrefen.UAT.UATDataManager.CUATDatabase();
				// GetDataSet fills dataSet through the ref argument and reports failure through
				// the returned code instead of throwing.
				Obrefen.UAT.BusinessObjects.enErrorCodes error = uatDataSet.GetDataSet(ref dataSet);

                //Added against #51659
			   if(error != Obrefen.UAT.BusinessObjects.enErrorCodes.E_SUCCESS)
                {
                    Exception ex = new Obrefen.UAT.BusinessObjects.UATException(error, "");
                    uatDataSet = null;
                    throw ex;
                }
                // A null DataSet with a success code still throws, and the UATException then
                // carries that success code.
                if (dataSet == null)
                {
                    Exception ex = new Obrefen.UAT.BusinessObjects.UATException(error, "");
                    throw ex;
                }
				// Under DESC, rows with CT_CONSU_IS_MEDIA set sort ahead of the others, then by
				// name ascending. The collection is built in this order, apart from the
				// replacements made further down.
				strSqlCommand = string.Format("SELECT * FROM {0} WHERE {1} = '{2}' ORDER BY {3} DESC, {4} ASC;", "COST_TABLE", "PRINTER_MODEL", EscapeSqlValue(printerModel), "CT_CONSU_IS_MEDIA", "CT_CONSU_NAME");
				
				nReturn = uatDatabase.ExecuteQuery(dbConnection, strSqlCommand, "COST_TABLE", ref dataSet);

				// Any nonzero return from ExecuteQuery is reported as DATABSE_ERROR; the catch
				// below disposes and rethrows it.
				if(nReturn != 0)
                {
                    Exception ex = new Obrefen.UAT.BusinessObjects.UATException(Obrefen.UAT.BusinessObjects.enErrorCodes.DATABSE_ERROR, "");
                    throw ex;
                }

				foreach(DataRow row in dataSet.Tables["COST_TABLE"].Rows)
				{
					Obrefen.UAT.BusinessObjects.CConsumableCost consumableCost = new Obrefen.UAT.BusinessObjects.CConsumableCost();
					consumableCost.ConsumableName = row["CT_CONSU_NAME"].ToString();
					
					strBool = row["CT_CONSU_IS_MEDIA"].ToString();
					
					// The compare ignores case, so True, TRUE and true all mark media. Any other
					// text, including an empty column, means not media.
					if(string.Compare(strBool, "TRUE", true) == 0)
					{
						consumableCost.ConsumableMedia = true;
					}
					else
					{
						consumableCost.ConsumableMedia = false;
					}

					consumableCost.PrinterModel = row["PRINTER_MODEL"].ToString();
					
					String strCustomBaseType = row["CT_BASEMEDIA_TYPE"].ToString();
					// A blank or whitespace-only base type is stored as a single space rather than
					// an empty string.
					if(strCustomBaseType.Trim() != "")
					{
						consumableCost.CustomBaseType =  strCustomBaseType;
					}
					else
					{
						consumableCost.CustomBaseType = " ";
					}

					{
						String l_strEffectiveDate = row["CT_EFFECTIVE_DATE"].ToString();
						// An empty date column (DBNull.ToString() is empty) maps to
						// DateTime.MinValue, which loses to any real date in the duplicate check
						// below.
						if(l_strEffectiveDate != "")
						{
							consumableCost.EffectiveDate = Convert.ToDateTime(l_strEffectiveDate);
						}
						else
						{
							consumableCost.EffectiveDate = DateTime.MinValue;
						}
					}

					// An empty quantity defaults to 1. Convert.ToUInt32 throws on negative or
					// fractional text, and the catch rethrows that after disposing.
					strBool = row["CT_QNTY"].ToString();
					
					if(strBool != "")
					{
						consumableCost.Quantity = Convert.ToUInt32(strBool);
					}
					else
					{
						consumableCost.Quantity = 1;
					}

					strBool = row["CT_COST"].ToString();
					
					if(strBool != "")
					{
						consumableCost.Cost = Convert.ToDouble(strBool);
					}
					else
					{
						consumableCost.Cost = 0;
					}
					
					// Keeps one entry per consumable name: a negative index adds the row,
					// otherwise a strictly newer effective date replaces the stored entry.
					// Replacement removes the old item and appends the new one, so the replaced
					// consumable moves to the end. On equal dates the first row read is kept.
					index = consumableCostCollection.IndexOf(consumableCost.ConsumableName);

					if(index < 0)
					{
						consumableCostCollection.Add(consumableCost);
					}
					else
					{
						existingCost = (Obrefen.UAT.BusinessObjects.CConsumableCost)consumableCostCollection[index];
						
						if(existingCost.EffectiveDate < consumableCost.EffectiveDate)
						{
							consumableCostCollection.RemoveAt(index);
							
							consumableCostCollection.Add(consumableCost);
						}
					}
				}
                //6378254: Obrefen Cost structure
                //get the include media cost state and add a consumable cost to the collection
                {
                    // A fresh CUATConfig supplies the include-media setting for this model.
                    CUATConfig uatConfig = new CUATConfig();
                    {
                        Obrefen.UAT.BusinessObjects.CConsumableCost consumableCost = new Obrefen.UAT.BusinessObjects.CConsumableCost();
                        // Only ConsumableName and ConsumableMedia are set on this entry, and
                        // ConsumableMedia holds the include-media flag, not a media property of a
                        // consumable. It is added last because UpdateNewCost looks for it only in
                        // the last position.
                        consumableCost.ConsumableName = "INCLUDE_MEDIA";

                        if (uatConfig.IsIncludeMediaCost(printerModel))
                        {
                            consumableCost.ConsumableMedia = true;
                        }
                        else
                        {
                            consumableCost.ConsumableMedia = false;
                        }
                        //store include media cost state in consumableCostCollection
                        consumableCostCollection.Add(consumableCost);


                        // Success-path disposal. If an exception occurs, the catch below disposes
                        // instead.
                        uatDataSet.Dispose();
                        uatDataSet = null;
                    }
                }
			}
			catch
			{
				// The bare throw keeps the original exception and stack trace after the data set
				// is released.
				if( uatDataSet != null)
                {
                    uatDataSet.Dispose();
                    uatDataSet = null;
                }
				throw;
			}
			
			return consumableCostCollection;
		}		

		
		
		// Overloaded: Retrieves all consumable costs given a collection of printer models
		public Obrefen.UAT.BusinessObjects.CConsumableCostCollection GetConsumablesCost(System.Collections.ArrayList printerModels)
		{
			DataSet dataSet = null;
			string strSqlCommand;
			string strBool;
			Obrefen.UAT.BusinessObjects.CConsumableCostCollection consumableCostCollection = new Obrefen.UAT.BusinessObjects.CConsumableCostCollection();
			int nReturn;
			int index;
			Obrefen.UAT.UATDataManager.CUATDataSet uatDataSet = null;
            Obrefen.UAT.BusinessObjects.CConsumableCost existingCost = null;
			// A null or empty list returns an empty collection with no INCLUDE_MEDIA entry. It
			// also guarantees that tmpList is non-empty when Substring trims it below.
			if (printerModels == null || printerModels.Count == 0)
				return consumableCostCollection;

			try
			{
				String[] tables = {"COST_TABLE"};
				uatDataSet = new Obrefen.UAT.UATDataManager.CUATDataSet(tables);
					
				Obrefen.UAT.UATDataManager.CUATDatabase uatDatabase = new Obrefen.UAT.UATDataManager.CUATDatabase();
				new Obrefen.UAT.UATDataManager.CUATDatabase();
				Obrefen.UAT.BusinessObjects.enErrorCodes error = uatDataSet.GetDataSet(ref dataSet);
                //Added against #51659
                if(error != Obrefen.UAT.BusinessObjects.enErrorCodes.E_SUCCESS)
                {
                    Exception ex = new Obrefen.UAT.BusinessObjects.UATException(error, "");
                    uatDataSet = null;
                    throw ex;
                }

                if (dataSet == null)
                {
                    Exception ex = new Obrefen.UAT.BusinessObjects.UATException(error, "");
                    throw ex;
                }
					
				//The where clause
				string printerModelStr = "PRINTER_MODEL";
					
				string strSearch = "";
				string tmpList = "";
				if (printerModels != null && printerModels.Count > 0)
				{
					// Each model adds PRINTER_MODEL = '<model>' OR to the clause. Elements must be
					// strings, or the foreach cast throws InvalidCastException.
					foreach(string strName in printerModels)
					{
						tmpList = tmpList + printerModelStr + " = '" + EscapeSqlValue(strName) + "' OR ";
					}
				}
				// Dropping the last three characters removes the trailing "OR ". For models A and
				// B, "PRINTER_MODEL = 'A' OR PRINTER_MODEL = 'B' OR " becomes "... = 'B' ", and
				// SQL ignores the one trailing space.
				strSearch = tmpList.Substring(0,tmpList.Length - 3);
					
				// Ordered by name only, so for a name shared by several models, the row read first
				// is whichever the database returns first among equal names.
				strSqlCommand = string.Format("SELECT * FROM {0} WHERE {1} ORDER BY {2} ASC;", "COST_TABLE", strSearch, "CT_CONSU_NAME");
				
				nReturn = uatDatabase.ExecuteQuery(dbConnection, strSqlCommand, "COST_TABLE", ref dataSet);

                if (nReturn != 0)
                {
                    Exception ex = new Obrefen.UAT.BusinessObjects.UATException(Obrefen.UAT.BusinessObjects.enErrorCodes.DATABSE_ERROR, "");
                    throw ex;
                }
				{
					long lRow=0;
						
					bool bNewConsName;

					// Records every consumable name already seen. Only the first row for each name
					// becomes a CConsumableCost, so a name shared by several models yields one
					// entry with that first row's PrinterModel and values, and later rows' dates
					// are not compared.
					ArrayList savedConsName = new ArrayList();
						
					foreach(DataRow row in dataSet.Tables["COST_TABLE"].Rows)
					{
						bNewConsName = false;
						string tmpConsName = row["CT_CONSU_NAME"].ToString();

						// The first row always counts as new. Later rows count as new only if
						// their name is not in savedConsName yet.
						if(lRow == 0) 
						{
							bNewConsName = true;
							savedConsName.Add(tmpConsName);
						}
						else
						{
							if(!savedConsName.Contains(tmpConsName))
							{
								bNewConsName = true;
								savedConsName.Add(tmpConsName);
							}
						}
						if(bNewConsName != false)
						{
							Obrefen.UAT.BusinessObjects.CConsumableCost consumableCost = new Obrefen.UAT.BusinessObjects.CConsumableCost();
							consumableCost.ConsumableName = tmpConsName;

							strBool = row["CT_CONSU_IS_MEDIA"].ToString();
							
							if(string.Compare(strBool, "TRUE", true) == 0)
							{
								consumableCost.ConsumableMedia = true;
							}
							else
							{
								consumableCost.ConsumableMedia = false;
							}

							consumableCost.PrinterModel = row["PRINTER_MODEL"].ToString();
							
							String strCustomBaseType = row["CT_BASEMEDIA_TYPE"].ToString();
							if(strCustomBaseType.Trim() != "")
							{
								consumableCost.CustomBaseType = strCustomBaseType;
							}
							else
							{
								consumableCost.CustomBaseType = " ";
							}

							{
								String l_strEffectiveDate = row["CT_EFFECTIVE_DATE"].ToString();
								if(l_strEffectiveDate != "")
								{
									consumableCost.EffectiveDate = Convert.ToDateTime(l_strEffectiveDate);
								}
								else
								{
									consumableCost.EffectiveDate = DateTime.MinValue;
								}
							}

							strBool = row["CT_QNTY"].ToString();
							
							if(strBool != "")
							{
								consumableCost.Quantity = Convert.ToUInt32(strBool);
							}
							else
							{
								consumableCost.Quantity = 1;
							}

							strBool = row["CT_COST"].ToString();
							
							if(strBool != "")
							{
								consumableCost.Cost = Convert.ToDouble(strBool);
							}
							else
							{
								consumableCost.Cost = 0;
							}
							
							index = consumableCostCollection.IndexOf(consumableCost.ConsumableName);

							if(index < 0)
							{
								consumableCostCollection.Add(consumableCost);
							}
							else// found consumable already in collection
							{
								existingCost = (Obrefen.UAT.BusinessObjects.CConsumableCost)consumableCostCollection[index];
							
								if(existingCost.EffectiveDate < consumableCost.EffectiveDate)
								{
									consumableCostCollection.RemoveAt(index);
								
									consumableCostCollection.Add(consumableCost);
								}
							}
						}
						lRow++;
					}
					
					//hack: get the include media cost state from config and add a consumable "include media" to the collection
					CUATConfig uatConfig = new CUATConfig();
					// Appends one INCLUDE_MEDIA entry per requested model, in the order given,
					// each holding that model's flag. The collection therefore ends with
					// printerModels.Count such entries, and PrinterModel is not set on any of
					// them.
					foreach (string strName in printerModels)
					{
						Obrefen.UAT.BusinessObjects.CConsumableCost consumableCost = new Obrefen.UAT.BusinessObjects.CConsumableCost();
						consumableCost.ConsumableName = "INCLUDE_MEDIA";
					
						if (uatConfig.IsIncludeMediaCost(strName))
						{
							consumableCost.ConsumableMedia = true;
						}
						else
						{
							consumableCost.ConsumableMedia = false;
						}
						//store include media cost state in consumableCostCollection
						consumableCostCollection.Add(consumableCost);
					}
						
					uatDataSet.Dispose();
					uatDataSet = null;
				}
			}
			catch
			{
				if( uatDataSet != null)
                {
                    uatDataSet.Dispose();
                    uatDataSet = null;
                }
				throw;
			}
			
			return consumableCostCollection;
		}		
		
		//retrieve a set of costs given the entry date
		public Obrefen.UAT.BusinessObjects.CConsumableCostCollection GetConsumablesCost(string printerModel, DateTime effectiveDate)
		{
			// Returns every cost row for the model in effect on or before the given date, one
			// CConsumableCost per row.
			DataSet dataSet = null;
			string strSqlCommand;
			Obrefen.UAT.BusinessObjects.CConsumableCostCollection consumableCostCollection = new Obrefen.UAT.BusinessObjects.CConsumableCostCollection();
			int nReturn;
			Obrefen.UAT.UATDataManager.CUATDataSet uatDataSet = null;
			//can be used to reset the culture info later
			CultureInfo enUsCulture = new CultureInfo("en-US", false); 
			try
			{
				String[] tables = {"COST_TABLE"};
				uatDataSet = new Obrefen.UAT.UATDataManager.CUATDataSet(tables);
					
				Obrefen.UAT.UATDataManager.CUATDatabase uatDatabase = new Obrefen.UAT.UATDataManager.CUATDatabase();
				Obrefen.UAT.BusinessObjects.enErrorCodes error = uatDataSet.GetDataSet(ref dataSet);
                //Added against #51659
                if (error != Obrefen.UAT.BusinessObjects.enErrorCodes.E_SUCCESS)
                {
                    Exception ex = new Obrefen.UAT.BusinessObjects.UATException(error, "");
                    uatDataSet = null;
                    throw ex;
                }
                if (dataSet == null)
                {
                    Exception ex = new Obrefen.UAT.BusinessObjects.UATException(error, "");
                    throw ex;
                }
				// The date is written between # delimiters using the en-US "g" pattern (short
				// date, then short time), so the month comes before the day whatever the server
				// culture, and .Date makes the time midnight. There is no ORDER BY, so rows come
				// back in database order.
				strSqlCommand = string.Format("SELECT * FROM {0} WHERE {1} = '{2}' AND {3} <= #{4}#", "COST_TABLE", "PRINTER_MODEL", EscapeSqlValue(printerModel), "CT_EFFECTIVE_DATE", effectiveDate.Date.ToString("g", enUsCulture));
				
				nReturn = uatDatabase.ExecuteQuery(dbConnection, strSqlCommand, "COST_TABLE", ref dataSet);

				if(nReturn != 0)
                {
                    Exception ex = new Obrefen.UAT.BusinessObjects.UATException(Obrefen.UAT.BusinessObjects.enErrorCodes.DATABSE_ERROR, "");
                    throw ex;
                }

				foreach(DataRow row in dataSet.Tables["COST_TABLE"].Rows)
				{
					Obrefen.UAT.BusinessObjects.CConsumableCost consumableCost = new Obrefen.UAT.BusinessObjects.CConsumableCost();
					consumableCost.ConsumableName = row["CT_CONSU_NAME"].ToString();
					
					string l_strBool = row["CT_CONSU_IS_MEDIA"].ToString();
					
					if(string.Compare(l_strBool, "TRUE", true) == 0)
					{
						consumableCost.ConsumableMedia = true;
					}
					else
					{
						consumableCost.ConsumableMedia = false;
					}

					consumableCost.PrinterModel = row["PRINTER_MODEL"].ToString();
					
					String strCustomBaseType = row["CT_BASEMEDIA_TYPE"].ToString();
					// Only an exactly empty base type becomes a single space here; whitespace-only
					// text is kept as read.
					if(strCustomBaseType != "")
					{
		   				consumableCost.CustomBaseType = strCustomBaseType;
					}
					else
					{
						consumableCost.CustomBaseType = " ";
					}

					{
						string l_strEffectiveDate = row["CT_EFFECTIVE_DATE"].ToString();
						// An empty effective date falls back to the requested date instead of
						// DateTime.MinValue.
						if(l_strEffectiveDate != "")
						{
							consumableCost.EffectiveDate = Convert.ToDateTime(l_strEffectiveDate);
						}
						else
						{
							consumableCost.EffectiveDate = effectiveDate;
						}
					}

					l_strBool = row["CT_QNTY"].ToString();
					
					if(l_strBool != "")
					{
						consumableCost.Quantity = Convert.ToUInt32(l_strBool);
					}
					else
					{
						consumableCost.Quantity = 1;
					}

					l_strBool = row["CT_COST"].ToString();
					
					if(l_strBool != "")
					{
						consumableCost.Cost = Convert.ToDouble(l_strBool);
					}
					else
					{
						consumableCost.Cost = 0;
					}
					
					// Rows are added without a name lookup, so several dated rows for one
					// consumable all appear, and no INCLUDE_MEDIA entry is appended.
					consumableCostCollection.Add(consumableCost);
				}

				uatDataSet.Dispose();
				uatDataSet = null;

			}
			catch
			{
				if( uatDataSet != null)
                {
                    uatDataSet.Dispose();
                    uatDataSet = null;
                }
				throw;
			}
			
			return consumableCostCollection;
		}
		
		/// <summary>
		/// Saves each cost: updates the matching COST_TABLE row when cost, quantity or date differ,
		/// or inserts one when none exists, then refreshes usage record costs. The caller's
		/// collection is changed, since a trailing INCLUDE_MEDIA entry is removed from it.
		/// </summary>
		public void UpdateNewCost(Obrefen.UAT.BusinessObjects.CConsumableCostCollection consumableCostCollection)
		{
			string strSqlCommand;
			string strSqlInsert;
			string strStringValue;
			DataSet dataSet = null;
			int nReturn;
			Obrefen.UAT.UATDataManager.CUATDataSet uatDataSet = null;
			double dbValue;
			double dbValue2;
			DateTime l_dtTempDate;
			// Reset for each item; marks whether that item's model needs its usage costs
			// recomputed.
			bool bChanged = false;

			try
			{					
				String[] tables = {"COST_TABLE"};
				//The stringcollection used to update usage costs if cost table is changed
				StringCollection modelCollection = new StringCollection();
				uatDataSet = new Obrefen.UAT.UATDataManager.CUATDataSet(tables);
					
				Obrefen.UAT.UATDataManager.CUATDatabase uatDatabase = new Obrefen.UAT.UATDataManager.CUATDatabase();
				//in US
				CultureInfo enUsCulture = new CultureInfo("en-US", false);
                //6378254
				bool bIncludeMediaChanged = false;
				// Stays empty unless the include-media flag changed, and is used only by the
				// usage-cost fallback at the end.
				string strPrinterModel = "";
				//pop off the "include media" consumable and store its state in dbase
				//remove it from collection so it won't be updated as a consumable
                if (consumableCostCollection.Count>0 && consumableCostCollection[consumableCostCollection.Count-1].ConsumableName == "INCLUDE_MEDIA")
				{
                    // Only the last item is checked, and its flag is compared with the
                    // configuration for the first item's PrinterModel. Configuration is written
                    // only when they differ, but the entry is removed either way. This happens
                    // before any cost row is saved, so the configuration change stays even if a
                    // later database step throws.
                    CUATConfig uatConfig = new CUATConfig();
                    if (uatConfig.IsIncludeMediaCost(consumableCostCollection[0].PrinterModel) != consumableCostCollection[consumableCostCollection.Count-1].ConsumableMedia)
					{
                        bIncludeMediaChanged = true;//it was changed
                        strPrinterModel = consumableCostCollection[0].PrinterModel;
                        if (consumableCostCollection[consumableCostCollection.Count - 1].ConsumableMedia)
                        {
                            uatConfig.SetIncludeMediaCost(consumableCostCollection[0].PrinterModel.ToString(), true);
                        }
                        else
                        {
                            uatConfig.SetIncludeMediaCost(consumableCostCollection[0].PrinterModel.ToString(), false);
                        }
					}
					consumableCostCollection.RemoveAt(consumableCostCollection.Count - 1);
				}

                //Added against #51659
                Obrefen.UAT.BusinessObjects.enErrorCodes error = uatDataSet.GetDataSet(ref dataSet);
                if (error != Obrefen.UAT.BusinessObjects.enErrorCodes.E_SUCCESS)
                {
                    Exception ex = new Obrefen.UAT.BusinessObjects.UATException(error, "");
                    uatDataSet = null;
                    throw ex;
                }
                if (dataSet == null)
                {
                    Exception ex = new Obrefen.UAT.BusinessObjects.UATException(error, "");
                    throw ex;
                }
				
				foreach(Obrefen.UAT.BusinessObjects.CConsumableCost l_consumableCost in consumableCostCollection)
				{
					bChanged = false;
					// Clears the previous item's rows so that Rows[0] below cannot be a leftover
					// from another model or consumable.
					dataSet.Tables["COST_TABLE"].Rows.Clear();
					strSqlCommand = string.Format("SELECT * FROM {0} WHERE ({1} = '{2}' AND {3} = '{4}');", "COST_TABLE", "PRINTER_MODEL", EscapeSqlValue(l_consumableCost.PrinterModel), "CT_CONSU_NAME", EscapeSqlValue(l_consumableCost.ConsumableName));
					
					nReturn = uatDatabase.ExecuteQuery(dbConnection, strSqlCommand, "COST_TABLE", ref dataSet);

					if(nReturn != 0)
                    {
                        Exception ex = new Obrefen.UAT.BusinessObjects.UATException(Obrefen.UAT.BusinessObjects.enErrorCodes.DATABSE_ERROR, "");
                        throw ex;
                    }
						
					// Only Rows[0] is read. If several rows match, the UPDATE still rewrites all
					// of them, because its WHERE uses the same model and name.
					if(dataSet.Tables["COST_TABLE"].Rows.Count != 0)
					{
						strStringValue = dataSet.Tables["COST_TABLE"].Rows[0]["CT_COST"].ToString();
						// An empty stored cost or quantity reads as 0 here, while the readers
						// default quantity to 1. An existing row with an empty quantity is
						// therefore updated whenever Quantity is positive.
						if(strStringValue == "" || strStringValue == null)
						{
							dbValue = 0.0f;
						}
						else
						{
							dbValue = Convert.ToDouble(strStringValue);
						}
							
						strStringValue = dataSet.Tables["COST_TABLE"].Rows[0]["CT_QNTY"].ToString();
						if(strStringValue == "" || strStringValue == null)
						{
							dbValue2 = 0.0f;
						}
						else
						{
							dbValue2 = Convert.ToDouble(strStringValue);
						}							

						// An empty stored date reads as DateTime.MinValue.
						strStringValue = dataSet.Tables["COST_TABLE"].Rows[0]["CT_EFFECTIVE_DATE"].ToString();
						if(strStringValue == "" || strStringValue == null)
						{
							l_dtTempDate = DateTime.MinValue;
						}
						else
						{
							l_dtTempDate = Convert.ToDateTime(strStringValue);
						}							
							
						// The stored cost is compared with NewCost, not Cost, using exact equality
						// for the doubles and for the dates, time of day included. Example: stored
						// 12.5, quantity 1 and the same date, against NewCost 12.5 and Quantity 1,
						// writes nothing and leaves bChanged false.
						if(dbValue != l_consumableCost.NewCost || dbValue2 != l_consumableCost.Quantity || l_dtTempDate != l_consumableCost.EffectiveDate)
						{
							bChanged = true;
							// en-US formatting keeps a dot as the decimal separator, so a NewCost
							// of 12.5 is written 12.5, not 12,5 under a comma-decimal culture. The
							// date uses the en-US short date pattern (month/day/year) between #
							// delimiters, with no time of day. The media flag is written unquoted
							// as True or False.
							strSqlCommand = string.Format("UPDATE {0} SET {1} = {2}, {3} = {4}, {5} = #{6}#, {7} = {8} WHERE ({9} = '{10}' AND {11} = '{12}');", "COST_TABLE", "CT_QNTY", l_consumableCost.Quantity, "CT_COST", l_consumableCost.NewCost.ToString(enUsCulture),  "CT_EFFECTIVE_DATE", l_consumableCost.EffectiveDate.ToString("d", enUsCulture), "CT_CONSU_IS_MEDIA", l_consumableCost.ConsumableMedia.ToString(), "PRINTER_MODEL", EscapeSqlValue(l_consumableCost.PrinterModel), "CT_CONSU_NAME", EscapeSqlValue(l_consumableCost.ConsumableName) );

							nReturn = uatDatabase.ExecuteNonQuery(dbConnection, strSqlCommand, "COST_TABLE", ref dataSet);

							if(nReturn != 0)
                                throw new Obrefen.UAT.BusinessObjects.UATException(Obrefen.UAT.BusinessObjects.enErrorCodes.DATABSE_ERROR, "");
						}
					}


						
					else
					{
						bChanged = true;
						// Inserts a row for a model and consumable pair that has none.
						// CT_BASEMEDIA_TYPE is not among the inserted columns.
						strSqlInsert = string.Format("INSERT INTO {0} ({1}, {2}, {3}, {4}, {5}, {6}) VALUES ('{7}', '{8}', {9}, #{10}#, {11}, {12});", "COST_TABLE", "PRINTER_MODEL", "CT_CONSU_NAME", "CT_CONSU_IS_MEDIA", "CT_EFFECTIVE_DATE", "CT_QNTY", "CT_COST", EscapeSqlValue(l_consumableCost.PrinterModel), EscapeSqlValue(l_consumableCost.ConsumableName), l_consumableCost.ConsumableMedia.ToString() , l_consumableCost.EffectiveDate.ToString("d",enUsCulture), l_consumableCost.Quantity, l_consumableCost.NewCost.ToString(enUsCulture) );
	
						nReturn = uatDatabase.ExecuteNonQuery(dbConnection, strSqlInsert, "COST_TABLE", ref dataSet);

						if(nReturn != 0)
                            throw new Obrefen.UAT.BusinessObjects.UATException(Obrefen.UAT.BusinessObjects.enErrorCodes.DATABSE_ERROR, "");
					}
						
					// Each changed model is listed once, whatever the number of its consumables
					// that changed.
					if(bChanged != false && modelCollection.IndexOf(l_consumableCost.PrinterModel) < 0)
						modelCollection.Add(l_consumableCost.PrinterModel);
				}

				// Disposed before the usage refresh, which goes through CJobDatabase rather than
				// this data set.
				uatDataSet.Dispose();
				uatDataSet = null;
				{
					//Update usage record costs
                    CJobDatabase jobDB = new CJobDatabase();
					// When any rows changed, only those models are refreshed. The model whose
					// include-media flag changed is refreshed on its own only when no cost row
					// changed at all.
					if(modelCollection.Count!=0)
					{
						jobDB.UpdateUsageRecordCosts(modelCollection);
					}
                    else if(bIncludeMediaChanged && strPrinterModel != "")
                    {
                        //if include media was changed and there is no new cost table updated
                        //we need to update the model passed in with the include media now
                        //so the usage item will get a new cost calculated that includes media
                        
                        modelCollection.Add(strPrinterModel);
                        jobDB.UpdateUsageRecordCosts(modelCollection);
                    }

				}
			}
			catch
			{
				if( uatDataSet != null)
                {
                    uatDataSet.Dispose();
                    uatDataSet = null;
                }
				throw;
			}
		}

		/// <summary>
		/// Returns every CAPACITY_CONSTANT row for one model, in database order, without merging
		/// rows that share a name.
		/// </summary>
		public Obrefen.UAT.BusinessObjects.CConsumableCapacityCollection GetConsumableCapacities(string printerModel)
		{
			DataSet dataSet = null;
			string strSqlCommand;
			string strBool;
			Obrefen.UAT.BusinessObjects.CConsumableCapacityCollection capacityCollection = new Obrefen.UAT.BusinessObjects.CConsumableCapacityCollection();
			int nReturn;
			Obrefen.UAT.UATDataManager.CUATDataSet uatDataSet = null;

			try
			{					
				String[] tables = {"CAPACITY_CONSTANT"};
				uatDataSet = new Obrefen.UAT.UATDataManager.CUATDataSet(tables);
					
				Obrefen.UAT.UATDataManager.CUATDatabase uatDatabase = new Obrefen.UAT.UATDataManager.CUATDatabase();
				Obrefen.UAT.BusinessObjects.enErrorCodes error = uatDataSet.GetDataSet(ref dataSet);
                //Added against #51659
                if (error != Obrefen.UAT.BusinessObjects.enErrorCodes.E_SUCCESS)
                {
                    Exception ex = new Obrefen.UAT.BusinessObjects.UATException(error, "");
                    uatDataSet = null;
                    throw ex;
                }
                if (dataSet == null)
                {
                    Exception ex = new Obrefen.UAT.BusinessObjects.UATException(error, "");
                    throw ex;
                }
				strSqlCommand = string.Format("SELECT * FROM {0} WHERE {1} = '{2}'", "CAPACITY_CONSTANT", "PRINTER_MODEL", EscapeSqlValue(printerModel));
				
				nReturn = uatDatabase.ExecuteQuery(dbConnection, strSqlCommand, "CAPACITY_CONSTANT", ref dataSet);

                if (nReturn != 0)
                {
                    Exception ex = new Obrefen.UAT.BusinessObjects.UATException(Obrefen.UAT.BusinessObjects.enErrorCodes.DATABSE_ERROR, "");
                    throw ex;
                }
					
				foreach(DataRow row in dataSet.Tables["CAPACITY_CONSTANT"].Rows)
				{
					Obrefen.UAT.BusinessObjects.CConsumableCapacity consumableCapacity = new Obrefen.UAT.BusinessObjects.CConsumableCapacity();
					consumableCapacity.ConsumableName = row["CC_CONSU_NAME"].ToString();
						
					// Same case-insensitive TRUE test as the cost readers.
					strBool = row["CT_CONSU_IS_MEDIA"].ToString();
				
					if(string.Compare(strBool, "TRUE", true) == 0)
					{
						consumableCapacity.IsConsumableMedia = true;
					}
					else
					{
						consumableCapacity.IsConsumableMedia = false;
					}

					consumableCapacity.PrinterModel = row["PRINTER_MODEL"].ToString();
				
					strBool = row["CC_CAPACITY"].ToString();
				
					// An empty capacity becomes 0. Other text is parsed with the current culture.
					if(strBool != "")
					{
						consumableCapacity.Capacity = Convert.ToDouble(strBool);
					}
					else
					{
						consumableCapacity.Capacity = 0;
					}
				
					capacityCollection.Add(consumableCapacity);
				}

				uatDataSet.Dispose();
				uatDataSet = null;
			}
			catch
			{
				if( uatDataSet != null)
                {
                    uatDataSet.Dispose();
                    uatDataSet = null;
                }
				throw;
			}
			
			return capacityCollection;
		}

		/// <summary>
		/// Saves each capacity by model and consumable name: updates CC_CAPACITY when it differs
		/// from the stored value, or inserts a row when none exists. It neither removes
		/// INCLUDE_MEDIA entries nor refreshes usage costs.
		/// </summary>
		public void UpdateConsumableCapacities(Obrefen.UAT.BusinessObjects.CConsumableCapacityCollection consumableCapacityCollection)
		{
			DataSet dataSet = null;
			string strSqlCommand;
			string strSqlInsert;
			string strBool;
			double fCapacity;
			Obrefen.UAT.UATDataManager.CUATDataSet uatDataSet = null;
			CultureInfo enUsCulture = new CultureInfo("en-US", false);

			try
			{					
				String[] tables = {"CAPACITY_CONSTANT"};
				uatDataSet = new Obrefen.UAT.UATDataManager.CUATDataSet(tables);
					
				Obrefen.UAT.UATDataManager.CUATDatabase uatDatabase = new Obrefen.UAT.UATDataManager.CUATDatabase();
                
                Obrefen.UAT.BusinessObjects.enErrorCodes error = uatDataSet.GetDataSet(ref dataSet);
                if (error != Obrefen.UAT.BusinessObjects.enErrorCodes.E_SUCCESS)
                {
                    Exception ex = new Obrefen.UAT.BusinessObjects.UATException(error, "");
                    uatDataSet = null;
                    throw ex;
                }
                if (dataSet == null)
                {
                    Exception ex = new Obrefen.UAT.BusinessObjects.UATException(error, "");
                    throw ex;
                }

				foreach(Obrefen.UAT.BusinessObjects.CConsumableCapacity capacity in consumableCapacityCollection)
				{
					// Cleared before each item's query for the same reason as in UpdateNewCost.
					dataSet.Tables["CAPACITY_CONSTANT"].Rows.Clear();
					strSqlCommand = string.Format("SELECT * FROM {0} WHERE ({1} = '{2}' AND {3} = '{4}');", "CAPACITY_CONSTANT", "PRINTER_MODEL", EscapeSqlValue(capacity.PrinterModel), "CC_CONSU_NAME", EscapeSqlValue(capacity.ConsumableName));
					
					int nReturn = uatDatabase.ExecuteQuery(dbConnection, strSqlCommand, "CAPACITY_CONSTANT", ref dataSet);

					if(nReturn != 0)
						throw new Obrefen.UAT.BusinessObjects.UATException(Obrefen.UAT.BusinessObjects.enErrorCodes.DATABSE_ERROR, "");
						
					if(dataSet.Tables[0].Rows.Count != 0)
					{
						strBool = dataSet.Tables[0].Rows[0]["CC_CAPACITY"].ToString();
							
						if(strBool != "")
						{
							fCapacity = Convert.ToDouble(strBool);
						}
						else
						{
							fCapacity = 0.0f;
						}

						// Exact double comparison. Only CC_CAPACITY is updated, so a changed
						// IsConsumableMedia on an existing row is not written.
						if(fCapacity != capacity.Capacity)
						{
							strSqlCommand = string.Format("UPDATE {0} SET {1} = {2} WHERE ({3} = '{4}' AND {5} = '{6}');", "CAPACITY_CONSTANT", "CC_CAPACITY", capacity.Capacity.ToString(enUsCulture), "PRINTER_MODEL", EscapeSqlValue(capacity.PrinterModel),  "CC_CONSU_NAME", EscapeSqlValue(capacity.ConsumableName) );

							nReturn = uatDatabase.ExecuteNonQuery(dbConnection, strSqlCommand, "CAPACITY_CONSTANT", ref dataSet);

							if(nReturn != 0)
								throw new Obrefen.UAT.BusinessObjects.UATException(Obrefen.UAT.BusinessObjects.enErrorCodes.DATABSE_ERROR, "");
						}
					}
					else
					{
						// The media flag is written unquoted as True or False, and the capacity is
						// formatted with en-US so its decimal separator is a dot.
						strSqlInsert = string.Format("INSERT INTO {0} ({1}, {2}, {3}, {4}) VALUES ('{5}', '{6}', {7}, {8});", "CAPACITY_CONSTANT", "PRINTER_MODEL", "CC_CONSU_NAME", "CT_CONSU_IS_MEDIA", "CC_CAPACITY", EscapeSqlValue(capacity.PrinterModel), EscapeSqlValue(capacity.ConsumableName), capacity.IsConsumableMedia ? "True" : "False", capacity.Capacity.ToString(enUsCulture) );

						nReturn = uatDatabase.ExecuteNonQuery(dbConnection, strSqlInsert, "CAPACITY_CONSTANT", ref dataSet);

						if(nReturn != 0)
	                        throw new Obrefen.UAT.BusinessObjects.UATException(Obrefen.UAT.BusinessObjects.enErrorCodes.DATABSE_ERROR, "");
					}
				}
				if( uatDataSet != null)
				{
					uatDataSet.Dispose();
					uatDataSet = null;
				}
			}
			catch
			{
				if( uatDataSet != null)
                {
                    uatDataSet.Dispose();
                    uatDataSet = null;
                }
				throw;
			}
		}


		/// <summary>
		/// Fetches capacity rows for all the given models in one query. An empty collection returns
		/// an empty result without touching the database.
		/// </summary>
		public Obrefen.UAT.BusinessObjects.CConsumableCapacityCollection GetConsumableCapacities(StringCollection printerModels)
		{
			DataSet dataSet = null;
			string strSqlCommand;
			string strBool;
			Obrefen.UAT.BusinessObjects.CConsumableCapacityCollection capacityCollection = new Obrefen.UAT.BusinessObjects.CConsumableCapacityCollection();
			int nReturn;
			Obrefen.UAT.UATDataManager.CUATDataSet uatDataSet = null;
			if (printerModels.Count == 0)
				return capacityCollection;

			try
			{					
				String[] tables = {"CAPACITY_CONSTANT"};
				uatDataSet = new Obrefen.UAT.UATDataManager.CUATDataSet(tables);
					
				Obrefen.UAT.UATDataManager.CUATDatabase uatDatabase = new Obrefen.UAT.UATDataManager.CUATDatabase();
				Obrefen.UAT.BusinessObjects.enErrorCodes error = uatDataSet.GetDataSet(ref dataSet);
				if (error != Obrefen.UAT.BusinessObjects.enErrorCodes.E_SUCCESS)
                {
                    Exception ex = new Obrefen.UAT.BusinessObjects.UATException(error, "");
                    uatDataSet = null;
                    throw ex;
                }

                if (dataSet == null)
                {
                    Exception ex = new Obrefen.UAT.BusinessObjects.UATException(error, "");
                    throw ex;
                }
					
				string printerModelStr = "";
				// Puts " OR " only between terms, so A and B give PRINTER_MODEL = 'A' OR
				// PRINTER_MODEL = 'B' and no trimming is needed.
				foreach(string strName in printerModels)
				{
					if(printerModelStr == "")
						printerModelStr = printerModelStr + "PRINTER_MODEL = '" + EscapeSqlValue(strName) + "'";
					else
						printerModelStr = printerModelStr + " OR PRINTER_MODEL = '" + EscapeSqlValue(strName) + "'";
				}
				// The OR clause is wrapped in parentheses inside the WHERE.
				strSqlCommand = string.Format("SELECT * FROM {0} WHERE ({2});", "CAPACITY_CONSTANT", "PRINTER_MODEL", printerModelStr);
				
				nReturn = uatDatabase.ExecuteQuery(dbConnection, strSqlCommand, "CAPACITY_CONSTANT", ref dataSet);

                if (nReturn != 0)
                {
                    Exception ex = new Obrefen.UAT.BusinessObjects.UATException(Obrefen.UAT.BusinessObjects.enErrorCodes.DATABSE_ERROR, "");
                    throw ex;
                }
					
				foreach(DataRow row in dataSet.Tables["CAPACITY_CONSTANT"].Rows)
				{
					Obrefen.UAT.BusinessObjects.CConsumableCapacity consumableCapacity = new Obrefen.UAT.BusinessObjects.CConsumableCapacity();
					consumableCapacity.ConsumableName = row["CC_CONSU_NAME"].ToString();
						
					strBool = row["CT_CONSU_IS_MEDIA"].ToString();
				
					if(string.Compare(strBool, "TRUE", true) == 0)
					{
						consumableCapacity.IsConsumableMedia = true;
					}
					else
					{
						consumableCapacity.IsConsumableMedia = false;
					}

					consumableCapacity.PrinterModel = row["PRINTER_MODEL"].ToString();
				
					strBool = row["CC_CAPACITY"].ToString();
				
					if(strBool != "")
					{
						consumableCapacity.Capacity = Convert.ToDouble(strBool);
					}
					else
					{
						consumableCapacity.Capacity = 0;
					}
				
					capacityCollection.Add(consumableCapacity);
				}

				uatDataSet.Dispose();
				uatDataSet = null;
			}
			catch
			{
				if( uatDataSet != null)
                {
                    uatDataSet.Dispose();
                    uatDataSet = null;
                }
				throw;
			}
			
			return capacityCollection;
		}

	}

    /// <summary>
    /// As a struct, each copy holds its own fields, which default to null strings and false flags.
    /// </summary>
    internal struct CPrinterModel
    {
        public string modelName;
        public string sysObjectID;
        public bool supportedModel;
        public bool canDiscover;
    }
}
