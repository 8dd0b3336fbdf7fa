using System;
using System.Xml;				// XmlDocument
using System.Xml.Schema;
using System.Xml.Serialization;	// XmlSerializer
using System.Diagnostics;		// tracing
using Obrefen.UAT.BusinessObjects;

namespace Obrefen.UAT.ServerCore	
{
	/// <summary>
	/// The Job Agent Server (JAS) provides a set of APIs to manage the Job views. 
	/// The JAS APIs are implemented as part of the ServerCore class library. 
	/// The user interface (MMC snap-in or web) consumes the APIs provided by the JAS.
	/// </summary>	
	public class CUILayoutManager : IUILayoutManager
	{		
		/// <summary>
		/// All layouts live in this one file. Every method reads the whole file again, so changes
		/// made by another caller are seen on the next call.
		/// </summary>
		public const string UI_LAYOUT_FILE = "views.xml";

		public CUILayoutManager() : base()
		{
		}

		/// <summary>
		/// This method returns all the views(UI layout) names. The views are displayed in the view selection dropdown in advanced report.
		/// </summary>
		/// <param name="lngCode">Language code for the language of preference</param>
		/// <param name="layoutNames">Returns the list of layout names</param>
		/// <param name="size">Returns the number of layouts</param>
		/// <returns>Returns the error code. CUsageDataManager.Success indicates successful completion.</returns>				
		public int GetAllLayoutNames(string lngCode, out string[] layoutNames, out int size)
		{
			try
			{
				// A null result means the file could not be read as a layout list. The caller then
				// gets ERROR_XML_INVALID with a null array and a size of 0.
				CUILayoutCollection views = CUILayoutCollection.DeSerialize(UI_LAYOUT_FILE, true);				
				if(views != null)
				{						
					layoutNames = new string[views.Count];
					int i = 0;
					foreach(CUILayout view in views)
					{
						layoutNames[i] = view.m_viewName;
						i++;
					}
					size = views.Count;
				}
				else
				{
					layoutNames = null;
					size = 0;
					return (int)enPgmErrorCode.ERROR_XML_INVALID;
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
			return (int)enPgmErrorCode.UM_SUCCESS;
		}
		
		/// <summary>
		/// This method returns the UI layout for the given long name. The layout is expressed in the XML format.
		/// </summary>
		/// <param name="lngCode">Language code for the language of preference</param>
		/// <param name="layoutName">Name of the UI layout</param>
		/// <param name="layout">Returns thelayout, corresponding to the layout name.</param>
		/// <returns>Returns the error code. CUsageDataManager.Success indicates successful completion.</returns>				
		public int GetLayout(string lngCode, string layoutName, out string layout)
		{
			if(layoutName == null || layoutName == "")
			{
				layout = null;
				return (int)enPgmErrorCode.UM_INVALID_UI_LAYOUT_NAME;
			}

			try
			{
				CUILayoutCollection views = CUILayoutCollection.DeSerialize(UI_LAYOUT_FILE, true);				
				if(views != null)
				{						
					foreach(CUILayout view in views)
					{
						// Names must match exactly and ordinally, and the first layout with the
						// name wins.
						if(view.m_viewName == layoutName)
						{
							layout = view.Serialize(null);
							return (int)enPgmErrorCode.UM_SUCCESS;
						}
					}
					layout = null;
					return (int)enPgmErrorCode.ERROR_UI_LAYOUT_NOT_FOUND;
				}
				else
				{
					layout = null;
					return (int)enPgmErrorCode.ERROR_XML_INVALID;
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
		}

		/// <summary>
		/// This method saves the given layout.
		/// </summary>
		/// <param name="lngCode">Language code for the language of preference</param>
		/// <param name="layoutName">Name of the UI layout</param>
		/// <param name="layout">Specifies the layout, corresponding to the layout name in XML format.</param>
		/// <returns>Returns the error code. CUsageDataManager.Success indicates successful completion.</returns>				
		public int SaveLayout(string lngCode, string layoutName, string layout)
		{
			if(layoutName == null || layoutName == "")
			{
				return (int)enPgmErrorCode.UM_INVALID_UI_LAYOUT_NAME;
			}
			if(layout == null || layout == "")
			{
				return (int)enPgmErrorCode.ERROR_XML_INVALID;
			}

			try
			{
				CUILayoutCollection views = CUILayoutCollection.DeSerialize(UI_LAYOUT_FILE, true);				
				if(views != null)
				{						
					int i = 0;
					// Removing during the foreach only works because the loop breaks straight
					// after. Only the first layout with this name is replaced.
					foreach(CUILayout view in views)
					{
						if(view.m_viewName == layoutName)
						{
							views.RemoveAt(i);
							break;
						}
						i++;
					}

					// The entry removed is chosen by layoutName, but the entry added carries
					// whatever name the layout XML holds. The new layout goes to the end of the
					// list, so saving changes the order.
					CUILayout newView = CUILayout.DeSerialize(layout, false);
					if(newView != null)
					{
						views.Add(newView);
						views.Serialize(UI_LAYOUT_FILE);
					}
					else
					{
						// The removal above happened only in memory. When the new layout does not
						// parse, the file is not rewritten and the old entry survives.
						return (int)enPgmErrorCode.ERROR_XML_INVALID;
					}
				}
				else
				{
					return (int)enPgmErrorCode.ERROR_XML_INVALID;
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
			return (int)enPgmErrorCode.UM_SUCCESS;
		}

		/// <summary>
		/// This method deletes the UI layout with the given name.
		/// </summary>
		/// <param name="lngCode">Language code for the language of preference</param>
		/// <param name="layoutName">Name of the UI layout</param>
		/// <returns>Returns the error code. CUsageDataManager.Success indicates successful completion.</returns>				
		public int DeleteLayout(string lngCode, string layoutName)
		{
			if(layoutName == null || layoutName == "")
			{
				return (int)enPgmErrorCode.UM_INVALID_UI_LAYOUT_NAME;
			}
			try
			{
				CUILayoutCollection views = CUILayoutCollection.DeSerialize(UI_LAYOUT_FILE, true);				
				if(views != null)
				{						
					bool bFound = false;
					int i = 0;
					foreach(CUILayout view in views)
					{
						if(view.m_viewName == layoutName)
						{
							views.RemoveAt(i);
							// The file is written before the break, so it is rewritten only when a
							// layout was actually removed.
							views.Serialize(UI_LAYOUT_FILE);
							bFound = true;
							break;
						}
						i++;
					}
					if(!bFound)
					{
						return (int)enPgmErrorCode.ERROR_UI_LAYOUT_NOT_FOUND;
					}
				}
				else
				{
					return (int)enPgmErrorCode.ERROR_XML_INVALID;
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
			return (int)enPgmErrorCode.UM_SUCCESS;
		}
	}
}
