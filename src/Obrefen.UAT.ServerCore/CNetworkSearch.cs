using System.Collections.Specialized;
using Obrefen.UAT.BusinessObjects;
using Obrefen.UAT.ServerCore;
using Obrefen.UAT.UATDataManager;

namespace Obrefen.UAT.ServerCore
{
	//============================================
	/// <summary>
	/// Abstract base class for search methods. This abstract base class should not
	/// be instantiated. This class also keeps track of the discovery status.
	/// </summary>
	//============================================
	public abstract class CNetworkSearch 
	{
		/// <summary>
		/// Subnets accumulate here for derived classes to search. Nothing in this class removes or
		/// validates them.
		/// </summary>
		protected StringCollection subNetList = new StringCollection();
		/// <summary>
		/// Holds the enum's zero value until assigned.
		/// </summary>
		protected DISCOVERY_STATUS discoveryStatus;

		//===================================================
		/// <summary>
		/// Gets or sets the current discovery status. 
		/// </summary>
		//===================================================
		public DISCOVERY_STATUS DiscoveryStatus
		{
			get {return this.discoveryStatus;}
			set {this.discoveryStatus = value;}
		}

		//===================================================
		/// <summary>
		/// Search printers in the network using discovery scope and printer model 
		///  information from appSettings.xml.
		/// </summary>
		/// <returns> CPrinterGroupCollection </returns>
		//===================================================
		public abstract CPrinterGroupCollection SearchPrinters();

		//===================================================
		/// <summary>
		/// This method adds subnet address that need be searched
		/// for printers.
		/// </summary>
		/// <param name="subnet"> subnet address in which the printers
		/// have to be searched </param>
		//===================================================
		public int AddSubnetToSearch(string subnet)
		{
			// Returns the zero-based index of the new entry. Duplicates and null are stored as
			// given, so the same subnet can be listed twice.
			return this.subNetList.Add(subnet);
		}
	}
}
