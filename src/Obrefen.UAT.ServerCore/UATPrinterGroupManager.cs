/*
 * Exposes printer-group operations through string arguments and integer result codes, passing each
 * request to a new CPrintersData instance. Every public method first checks its string arguments
 * and returns UAT_INVALID_ARG without calling the data layer when one is null or empty.
 * Collections travel as XML strings: incoming printer and group lists are deserialized with
 * XmlSerializer, and outgoing groups are serialized the same way. Data-layer and conversion
 * failures propagate as exceptions, while UAT_SUCCESS is returned only after the data call
 * completes.
 */
using System;
using System.IO;
using System.Xml.Serialization;

using Obrefen.UAT.BusinessObjects;
using Obrefen.UAT.UATDataManager;

namespace Obrefen.UAT.ServerCore
{
	public class CPrinterGroupManager:IPrinterGroupManager
	{
		public CPrinterGroupManager()
		{
		}

		public int AddPrinterGroup(string groupName)
		{
			if ((null == groupName) || ("" == groupName))
			{
				return (int)enErrorCodes.UAT_INVALID_ARG;
			}
			try
			{
				CPrintersData printersData=new CPrintersData();
				printersData.AddPrinterGroup(groupName);
			}
			catch (UATException exception)
			{
				throw exception;
			}
			catch (Exception exception)
			{
				throw exception;
			}
			return (int)enErrorCodes.UAT_SUCCESS;
		}

		public int AddPrintersToGroup(string printers, string groupName)
		{
			if ((null == printers) || ("" == printers))
			{
				return (int)enErrorCodes.UAT_INVALID_ARG;
			}
			if ((null == groupName) || ("" == groupName))
			{
				return (int)enErrorCodes.UAT_INVALID_ARG;
			}
			try
			{
				CPrintersData printersData=new CPrintersData();
				CPrinterCollection printerCollection=DeSerializePrinterCollection(printers);
				// An XML document that parses but holds no printers returns UAT_PRINTER_NOT_FOUND
				// instead of calling the data layer. Unparseable XML throws DESERIALIZE_ERROR from
				// the helper.
				if ((null != printerCollection) && (0 != printerCollection.Count))
				{
					printersData.AddPrintersToGroup(printerCollection, groupName);
				}
				else
				{
					return (int)enErrorCodes.UAT_PRINTER_NOT_FOUND;
				}
			}
			catch (UATException exception)
			{
				throw exception;
			}
			catch (Exception exception)
			{
				throw exception;
			}
			return (int)enErrorCodes.UAT_SUCCESS;
		}

		public int AddPrinterToGroups(string printerMacAddress, string groups)
		{
			if ((null == printerMacAddress) || ("" == printerMacAddress))
			{
				return (int)enErrorCodes.UAT_INVALID_ARG;
			}
			if ((null == groups) || ("" == groups))
			{
				return (int)enErrorCodes.UAT_INVALID_ARG;
			}
			try
			{
				CPrintersData printersData=new CPrintersData();
				CPrinterGroupCollection printerGroups=DeSerializePrinterGroupCollection(groups);
				// As in AddPrintersToGroup, an empty group list is reported as
				// UAT_PRINTER_NOT_FOUND.
				if ((null != printerGroups) && (0 != printerGroups.Count))
				{
					printersData.AddPrinterToGroups(printerMacAddress, printerGroups);
				}
				else
				{
					return (int)enErrorCodes.UAT_PRINTER_NOT_FOUND;
				}
			}
			catch (UATException exception)
			{
				throw exception;
			}
			catch (Exception exception)
			{
				throw exception;
			}
			return (int)enErrorCodes.UAT_SUCCESS;
		}

        public int RemovePrinterFromGroup(string printerMacAddress, string groupName,bool isManualImport)
		{
			if ((null == printerMacAddress) || ("" == printerMacAddress))
			{
				return (int)enErrorCodes.UAT_INVALID_ARG;
			}
			if ((null == groupName) || ("" == groupName))
			{
				return (int)enErrorCodes.UAT_INVALID_ARG;
			}
			try
			{
				CPrintersData printersData=new CPrintersData();
				// The isManualImport flag is passed through unchanged; this layer does not
				// interpret it.
				printersData.RemovePrinterFromGroup(printerMacAddress, groupName,isManualImport);
			}
			catch (UATException exception)
			{
				throw exception;
			}
			catch (Exception exception)
			{
				throw exception;
			}
			return (int)enErrorCodes.UAT_SUCCESS;
		}

		public int RemovePrinterGroup(string groupName)
		{
			if ((null == groupName) || ("" == groupName))
			{
				return (int)enErrorCodes.UAT_INVALID_ARG;
			}
			try
			{
				CPrintersData printersData=new CPrintersData();
				printersData.RemovePrinterGroup(groupName);
			}
			catch (UATException exception)
			{
				throw exception;
			}
			catch (Exception exception)
			{
				throw exception;
			}
			return (int)enErrorCodes.UAT_SUCCESS;
		}

		public int RenamePrinterGroup(string oldGroupName, string newGroupName)
		{
			if ((null == oldGroupName) || ("" == oldGroupName))
			{
				return (int)enErrorCodes.UAT_INVALID_ARG;
			}
			if ((null == newGroupName) || ("" == newGroupName))
			{
				return (int)enErrorCodes.UAT_INVALID_ARG;
			}
			// Renaming to the same name is rejected. The comparison is ordinal and case-sensitive,
			// so "Lab" to "lab" is allowed.
			if (oldGroupName == newGroupName)
			{
				return (int)enErrorCodes.UAT_INVALID_ARG;
			}
			try
			{
				CPrintersData printersData=new CPrintersData();
				printersData.RenamePrinterGroup(oldGroupName, newGroupName);
			}
			catch (UATException exception)
			{
				throw exception;
			}
			catch (Exception exception)
			{
				throw exception;
			}
			return (int)enErrorCodes.UAT_SUCCESS;
		}

        public int MovePrinter(string printerMacAddress, string srcGroup, string dstGroup)
		{
			if ((null == printerMacAddress) || ("" == printerMacAddress))
			{
				return (int)enErrorCodes.UAT_INVALID_ARG;
			}
			if ((null == srcGroup) || ("" == srcGroup))
			{
				return (int)enErrorCodes.UAT_INVALID_ARG;
			}
			if ((null == dstGroup) || ("" == dstGroup))
			{
				return (int)enErrorCodes.UAT_INVALID_ARG;
			}
			// Source and destination must differ by exact comparison, otherwise nothing is moved.
			if (srcGroup == dstGroup)
			{
				return (int)enErrorCodes.UAT_INVALID_ARG;
			}
			try
			{
				CPrintersData printersData=new CPrintersData();
				printersData.MovePrinter(printerMacAddress, srcGroup, dstGroup);
			}
			catch (UATException exception)
			{
				throw exception;
			}
			catch (Exception exception)
			{
				throw exception;
			}
			return (int)enErrorCodes.UAT_SUCCESS;
		}

		/// <summary>
		/// Takes no input, so there is no argument check. The out string is assigned only on the
		/// success path, and any failure reaches the caller as an exception.
		/// </summary>
		public int GetPrinterGroups(out string printerGroups)
		{
			CPrinterGroupCollection printerGrpColl=new CPrinterGroupCollection();
			try
			{
				CPrintersData printersData=new CPrintersData();
				printerGrpColl=printersData.GetPrinterGroups();
				printerGroups=SerializePrinterGroupCollection(printerGrpColl);
			}
			catch (UATException exception)
			{
				throw exception;
			}
			catch (Exception exception)
			{
				throw exception;
			}
			return (int)enErrorCodes.UAT_SUCCESS;
		}

		public int GetPrinterGroup(string printerGroupName, out string printerGroup)
		{
			if ((null == printerGroupName) || ("" == printerGroupName))
			{
				// The out parameter must be assigned before returning, so rejected calls give back
				// an empty string.
				printerGroup="";
				return (int)enErrorCodes.UAT_INVALID_ARG;
			}
			try
			{
				CPrintersData printersData=new CPrintersData();
				CPrinterGroup printerGrpr=new CPrinterGroup();
				printerGrpr=printersData.GetPrinterGroup(printerGroupName);
				printerGroup=SerializePrinterGroup(printerGrpr);
			}
			catch (UATException exception)
			{
				throw exception;
			}
			catch (Exception exception)
			{
				throw exception;
			}
			return (int)enErrorCodes.UAT_SUCCESS;
		}

		private CPrinterGroupCollection DeSerializePrinterGroupCollection(string printerGroups)
		{
			CPrinterGroupCollection printerGrpCollection;
			try
			{
				// The lock is on this instance, so it only orders conversions within one
				// CPrinterGroupManager object.
				lock (this)
				{
					XmlSerializer serializer=new XmlSerializer(typeof(CPrinterGroupCollection));
					System.IO.TextReader reader=new System.IO.StringReader(printerGroups);
					printerGrpCollection=(CPrinterGroupCollection)serializer.Deserialize(reader);
					reader.Close();
				}
			}
			catch (Exception e)
			{
				// Any parse failure, including a root element that does not match
				// CPrinterGroupCollection, becomes DESERIALIZE_ERROR with the original message.
				UATException exception=new UATException(enErrorCodes.DESERIALIZE_ERROR, e.Message);
				throw exception;
			}
			return printerGrpCollection;
		}

		private CPrinterCollection DeSerializePrinterCollection(string printers)
		{
			CPrinterCollection printerCollection;
			try
			{
				lock (this)
				{
					XmlSerializer serializer=new XmlSerializer(typeof(CPrinterCollection));
					System.IO.TextReader reader=new System.IO.StringReader(printers);
					printerCollection=(CPrinterCollection)serializer.Deserialize(reader);
					reader.Close();
				}
			}
			catch (Exception e)
			{
				UATException exception=new UATException(enErrorCodes.DESERIALIZE_ERROR, e.Message);
				throw exception;
			}
			return printerCollection;
		}

		private string SerializePrinterGroupCollection(CPrinterGroupCollection prnGroupCollection)
		{
			string printerGroupsStr;
			try
			{
				lock (this) 
				{
					XmlSerializer serializer=new XmlSerializer(typeof(CPrinterGroupCollection));
					System.IO.TextWriter writer=new System.IO.StringWriter();
					serializer.Serialize(writer, prnGroupCollection);
					// StringWriter keeps its text after Close, so ToString still returns the whole
					// document. Because the target is a string, the XML declaration names utf-16
					// as the encoding.
					writer.Close();
					printerGroupsStr=writer.ToString();
				}
			}
			catch (Exception e)
			{
				UATException exception=new UATException(enErrorCodes.SERIALIZE_ERROR, e.Message);
				throw exception;
			}
			return printerGroupsStr;
		}

		private string SerializePrinterGroup(CPrinterGroup prnGroup)
		{
			string printerGroupStr;
			try
			{
				lock (this) 
				{
					XmlSerializer serializer=new XmlSerializer(typeof(CPrinterGroup));
					System.IO.TextWriter writer=new System.IO.StringWriter();
					serializer.Serialize(writer, prnGroup);
					writer.Close();
					printerGroupStr=writer.ToString();
				}
			}
			catch (Exception e)
			{
				// Serialization failures are reported as SERIALIZE_ERROR, separate from the
				// DESERIALIZE_ERROR used for incoming XML.
				UATException exception=new UATException(enErrorCodes.SERIALIZE_ERROR, e.Message);
				throw exception;
			}
			return printerGroupStr;
		}
	}
}
