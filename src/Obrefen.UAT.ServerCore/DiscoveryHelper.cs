/*
 * Wraps the native discovery and SNMP helper libraries for the server. The extern entry points are
 * imported by ordinal and called through public static Interop* methods. These methods default or
 * check community names, allocate unmanaged buffers, copy the results back into the sequential
 * Unicode structs declared here, and free the buffers. The struct layouts and fixed string lengths
 * must match what the native code writes, because every result is read by stepping a pointer by
 * Marshal.SizeOf of the struct. Two managed helpers split a semicolon list into IPv4 and IPv6
 * parts and find the zone suffix of an active Ethernet interface's IPv6 address.
 */
using System;
using System.Text;
using System.Net;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;
using System.Resources;
using Obrefen.UAT.BusinessObjects;
using Obrefen.UAT.UATDataManager;
using System.Net.Sockets;

namespace Obrefen.UAT.ServerCore
{
	/// <summary>
	/// This class has all the functions that the server uses to call 
	/// the native DLLs that perform the 
	/// discovery and SNMP Queries
	/// </summary>
	internal class DiscoveryHelper
	{
		/// <summary>
		/// Fixed character length of SimpleObject.m_oid.
		/// </summary>
		public const int OID_MAX = 512; 
		/// <summary>
		/// Status values compared with native return codes. INTEROP_LESS_BUFFER makes
		/// InteropQueryLocalSubnet retry with a bigger buffer, and INTEROP_FAILURE makes
		/// InteropQuerySubnet retry.
		/// </summary>
		public const int INTEROP_FAILURE = -1;
		public const int INTEROP_SUCCESS = 0;
		public const int INTEROP_LESS_BUFFER = -10;
		public const int INTEROP_DISCOVERY_ALREADY_RUNNING = -11;
		public const int SNMPDATATYPE_INTEGER = 2;
		public const int SNMPDATATYPE_STRING = 4;	

		#region COM Interface

		/// <summary>
		/// The four extern methods below bind to xcmhelpr.dll exports by ordinal rather than by
		/// name, so the ordinal and the parameter order must match the native export. Community
		/// names are marshalled as ANSI strings, while the address follows the Unicode setting of
		/// the declaration.
		/// </summary>
		[DllImport( "xcmhelpr.dll" , EntryPoint = "#2" ,CharSet = CharSet.Unicode)]
		private static extern Boolean DoGetOneOID(
			[MarshalAs(UnmanagedType.LPStr)]string publicCommunityName , //public community name
			[MarshalAs(UnmanagedType.LPStr)]string privateCommunityName , //private community name
			[MarshalAs(UnmanagedType.LPTStr)]string IPAddress , //ip address
			StringBuilder oid , //out paramer
			ref SNMPDataType snmpDataType//out paramerter
			);

		/// <summary>
		/// InteropQueryLocalSubnet treats an INTEROP_LESS_BUFFER result from this call as a request
		/// for a larger Printer buffer.
		/// </summary>
		[DllImport( "xcmhelpr.dll" , EntryPoint = "#4" ,CharSet = CharSet.Unicode)]
		private static extern int DoDiscoverLocalDevices(
			[MarshalAs(UnmanagedType.LPStr)]string publicCommunityName , //public community name
			IntPtr printers , //array of printers
			out int noOfPrinters //no of printers
			);

		/// <summary>
		/// The MultiSimpleObject is passed by out, so the struct, including its array pointer, is
		/// whatever the native side leaves on return.
		/// </summary>
		[DllImport( "xcmhelpr.dll" , EntryPoint = "#3" ,CharSet = CharSet.Unicode)]
		private static extern Boolean DoExecuteMultOID(
			[MarshalAs(UnmanagedType.LPStr)]string publicCommunityName , //public community name
			[MarshalAs(UnmanagedType.LPStr)]string privateCommunityName , //private community name
			[MarshalAs(UnmanagedType.LPTStr)]string IPAddress , //ip address
			out MultiSimpleObject multiSimpleObject
			);

		/// <summary>
		/// On success the native call fills one Printer record at the printer pointer.
		/// </summary>
		[DllImport( "xcmhelpr.dll" , EntryPoint = "#5" ,CharSet = CharSet.Unicode)]
		private static extern Boolean DoAddPrinterByIP(
			[MarshalAs(UnmanagedType.LPStr)]string publicCommunityName , //public community name
			[MarshalAs(UnmanagedType.LPStr)]string privateCommunityName , //private community name
			[MarshalAs(UnmanagedType.LPTStr)]string IPAddress , //ip address
			IntPtr printer 
			);

		/// <summary>
		/// QuerySubnet comes from a different native library and fills Printer_Struct entries, not
		/// Printer entries.
		/// </summary>
		[DllImport( "xnt886Mu.dll" , EntryPoint = "#337" ,CharSet = CharSet.Unicode)]
		private static extern int QuerySubnet(
			string pGateWay, 
			string pSubMask, 
			IntPtr printers, 
			out int noOfPrinters
			);

		/// <summary>
		/// Header for an unmanaged array of SimpleObject: m_SimpleObjectArr points to m_Size
		/// entries laid out back to back.
		/// </summary>
		[StructLayout( LayoutKind.Sequential , CharSet = CharSet.Unicode)]
		public struct MultiSimpleObject
		{
			public IntPtr m_SimpleObjectArr;
			public int m_Size;			
		}

		/// <summary>
		/// Holds five inline UTF-16 strings of 64 characters each. The native side writes
		/// fixed-size records, so changing ELEMENT_LENGTH or the field order breaks every read from
		/// the discovery buffers.
		/// </summary>
		[StructLayout( LayoutKind.Sequential , CharSet = CharSet.Unicode )]
		public struct Printer
		{
			const int ELEMENT_LENGTH = 64 ;

			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = ELEMENT_LENGTH )]
			public string m_IPAddress;

			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = ELEMENT_LENGTH )]
			public string m_MacAddress;

			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = ELEMENT_LENGTH )]
			public string m_Name;

			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = ELEMENT_LENGTH )]
			public string m_SysObjectId;

			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = ELEMENT_LENGTH )]
			public string m_PrinterModel;
		}

		/// <summary>
		/// This is the printer structure that contains all the Printer Information
		/// </summary>
		[ StructLayout(LayoutKind.Sequential, CharSet=CharSet.Unicode )]
		public struct Printer_Struct 
		{
			const int ELEMENT_LENGTH = 64;

			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = ELEMENT_LENGTH )]
			public string m_IPAddress;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = ELEMENT_LENGTH )]
			public string m_MacAddress;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = ELEMENT_LENGTH )]
			public string m_DNS;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = ELEMENT_LENGTH )]
			public string m_NetworkMask;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = ELEMENT_LENGTH )]
			public string m_Router;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = ELEMENT_LENGTH )]
			public string m_Name;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = ELEMENT_LENGTH )]
			public string m_ServerName;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = ELEMENT_LENGTH )]
			public string m_Product;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = ELEMENT_LENGTH )]
			public string m_Model;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = ELEMENT_LENGTH )]
			public string m_SharedName;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = ELEMENT_LENGTH )]
			public string m_PortType;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = ELEMENT_LENGTH )]
			public string m_PortValue;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = ELEMENT_LENGTH )]
			public string m_Parameters;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = ELEMENT_LENGTH )]
			public string m_PortName;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = ELEMENT_LENGTH )]
			public string m_MonitorName;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = ELEMENT_LENGTH )]
			public string m_DriverName;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = ELEMENT_LENGTH )]
			public string m_Version;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = ELEMENT_LENGTH )]
			public string m_SysObjectId;
			
			/// <summary>
			/// The numeric fields follow the eighteen inline strings in this exact order, and the
			/// native layout must agree.
			/// </summary>
			public uint m_AsDefault;
			public uint m_TestPage;
			public uint m_AsShared;
			public uint m_InstallFlag;
			public uint m_IsInstalled;
			public Int32 m_BeaconFlag;
			public Int32 m_PhaserDrive;
		}

		[ StructLayout(LayoutKind.Sequential, CharSet=CharSet.Unicode )]
		public struct SNMPDataType
		{
			/// <summary>
			/// m_Data is an inline 256-character string followed by three numeric fields, all read
			/// as the native side writes them.
			/// </summary>
			public const int MAX_DATA_LENGTH = 256;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = MAX_DATA_LENGTH)]
			public string m_Data;
			public Int32 m_type;
			public uint m_lData;
			public Int32 m_length;
		}

		[ StructLayout(LayoutKind.Sequential, CharSet=CharSet.Unicode )]
		public struct SimpleObject
		{
			/// <summary>
			/// Each SimpleObject embeds a full SNMPDataType after the OID, so its marshalled size
			/// is the sum of both fixed layouts.
			/// </summary>
			[MarshalAs( UnmanagedType.ByValTStr , SizeConst = OID_MAX )]
			public string m_oid;
			public SNMPDataType m_DataType;
		}
		#endregion
		//This function parses the passed ip addresses string to populate the IPV4 & IPv6 address 
		//strings
		public static void GetIPAddresses(String ipAddresses, out String ipv4Address, out String ipv6Address)
		{
            string[] addresses = null;
			int i = 0;
			// Both outputs start empty, so a list with no match yields empty strings.
			ipv4Address = "";
			ipv6Address = "";

			// Each semicolon-separated entry containing '.' becomes ipv4Address; otherwise an
			// entry containing ':' becomes ipv6Address. A later match overwrites an earlier one
			// and entries with neither character are ignored. An IPv4-mapped form that contains
			// both characters is taken as IPv4. A null ipAddresses throws at Split.
			addresses = ipAddresses.Split(';'); 
			for(i=0;i<addresses.Length;i++)
			{
				if(addresses[i].IndexOf('.')!=-1)
				{
					ipv4Address = addresses[i];
				}
				else if(addresses[i].IndexOf(':')!=-1)
				{
					ipv6Address = addresses[i];
				}
			}
		}
		//This function parses the IPV6 address & retrieves the ZoneID.
		//In case of IPV6 address, zone id determines the IP Address
		public static bool GetIPv6ZoneID(out String ZoneID)
		{
			// Scans interfaces in the order returned and stops at the first one that is up,
			// Ethernet and IPv6-capable, and has a unicast address whose text contains both ':'
			// and '%'. ZoneID keeps the '%' itself, so an address ending in %12 gives %12. The
			// method returns false with an empty ZoneID when nothing matches.
			NetworkInterface[] nets = NetworkInterface.GetAllNetworkInterfaces();
			ZoneID = "";
			foreach (NetworkInterface ni in nets)
			{
				if (ni.Supports(NetworkInterfaceComponent.IPv6) && ni.OperationalStatus == OperationalStatus.Up && ni.NetworkInterfaceType == NetworkInterfaceType.Ethernet)
				{
					IPInterfaceProperties prop = ni.GetIPProperties();
					foreach (IPAddressInformation address in prop.UnicastAddresses)
					{
						String ipAdress = address.Address.ToString();
						if (ipAdress.IndexOf(':') != -1)
						{
							int index = 0;
							index = ipAdress.LastIndexOf('%');
							if (index != -1)
							{
								ZoneID = ipAdress.Substring(index);
							}
							if (ZoneID != "")
							{
								return true;
							}
						}
					}
				}
			}
			return false;
		}

		public static Boolean InteropDoGetOneOID( 
			string publicCommunityName , //public community name
			string privateCommunityName , //private community name
			string IPAddress , //ip address
			ref StringBuilder oid , //out paramer
			out SNMPDataType snmpDataType//out paramerter
			)
		{

			// snmpDataType is an out parameter and must be assigned before any return; the empty
			// struct is what early and failed returns hand back.
			snmpDataType = new SNMPDataType();
            if (IPAddress == "" || oid == null)
			{
				return false;
			}
			// An empty public community falls back to "public", and an empty private community
			// then takes the public value, so both are non-empty before the native call.
			if(publicCommunityName == "")
			{
				publicCommunityName = "public";
			}
			if(privateCommunityName == "")
			{
				privateCommunityName = publicCommunityName;
			}		

			try
			{
				return DoGetOneOID(publicCommunityName,privateCommunityName,IPAddress, oid, ref snmpDataType);
			}
			catch
			{
				//Do nothing. Propogate this value up.
			}
			// Any exception from the native call is swallowed and reported as false, the same as a
			// failed query.
			return false;
		}

		//Discover local devices
		public static int InteropQueryLocalSubnet(
			string publicCommunityName , //public community name
			out Printer[] printers , //out param
			out int noOfPrinters //out paramer
			)
		{
			try
			{		
				printers = null;			
				// The count starts at 80 and grows by 20 before each attempt, so the first buffer
				// holds 100 Printer entries. After an INTEROP_LESS_BUFFER result, the next size is
				// the count the native call wrote back plus 20.
				noOfPrinters = 80;
				int opResult = 0;
				IntPtr printersPointer = IntPtr.Zero;

				int retryCount = 0;
				//we will repeat three times at most, growing the buffer each time
				for(;retryCount<3;retryCount++)
				{
					noOfPrinters = noOfPrinters + 20;
					printersPointer = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(Printer)) * noOfPrinters);

					if( ( opResult = DoDiscoverLocalDevices(
						publicCommunityName,//public community name
						printersPointer,//array of printers
						out noOfPrinters//no of printers
						))!= INTEROP_LESS_BUFFER)
					{
						break;
					}
					// The buffer of a rejected attempt is freed before the next allocation. After
					// three rejections none is left allocated and INTEROP_FAILURE is returned.
					Marshal.FreeHGlobal(printersPointer);
				}

				if(retryCount >= 3)
				{
					return INTEROP_FAILURE;
				}

				// A zero or negative count frees the buffer and reports success, with printers
				// left null.
				if (noOfPrinters <= 0)
				{
					Marshal.FreeHGlobal(printersPointer);
					noOfPrinters = 0;
					return INTEROP_SUCCESS;
				}
                
				int size = 0;
				printers = new Printer[noOfPrinters];

				IntPtr node;
				
                // Entry i is read at offset i times Marshal.SizeOf(Printer). Five 64-character
                // UTF-16 strings make 640 bytes, so the third entry starts at 1280.
                for (int i = 0; i < noOfPrinters; i++)
				{
					node = new IntPtr(printersPointer.ToInt64() + size);

					size = size + Marshal.SizeOf(typeof(Printer));

					printers[i] = (Printer)Marshal.PtrToStructure(node, typeof(Printer));
				}

				Marshal.FreeHGlobal(printersPointer);

				// opResult is the native return value, which can be any code other than
				// INTEROP_LESS_BUFFER.
				return opResult;
			}
			catch(Exception) 
			{
				// The out parameters are reset before rethrowing so callers never see a partly
				// filled array.
				noOfPrinters = 0;
				printers = null;
				throw;
			}
		}

		public static Boolean InteropDoExecuteMultOID(
			string publicCommunityName ,//public community name
			string privateCommunityName ,//private community name
			string IPAddress , //ip address
			ref SimpleObject[] simpleObjects
			)
		{
			try
			{
				int numElements = simpleObjects.Length;
				// Returns false for empty community names, an empty address or an empty array;
				// unlike InteropDoGetOneOID, no defaults are applied. A null array throws at
				// Length and is caught, which also gives false.
				if(publicCommunityName==""||privateCommunityName==""||IPAddress==""||numElements <= 0)
				{
					return false;
				}				
				MultiSimpleObject multiSimpleObject = new MultiSimpleObject();
				multiSimpleObject.m_Size = numElements;
				// The array is copied into COM task memory entry by entry, at SizeOf(SimpleObject)
				// strides, so the native side sees one contiguous block.
				multiSimpleObject.m_SimpleObjectArr = Marshal.AllocCoTaskMem( Marshal.SizeOf(typeof(SimpleObject))*numElements);
				int pointerPosition = 0;
				IntPtr nodeAddress;
				int i;
				for( i = 0 ; i < numElements ; i++ )
				{
					nodeAddress = new IntPtr( multiSimpleObject.m_SimpleObjectArr.ToInt64() + pointerPosition );
					pointerPosition = pointerPosition + Marshal.SizeOf(typeof(SimpleObject));					
					Marshal.StructureToPtr(simpleObjects[i],nodeAddress,true);					
				}

				if(DoExecuteMultOID(
					publicCommunityName,
					privateCommunityName,
					IPAddress,
					out multiSimpleObject
					))
				{
					// On success the entries are read back from the pointer the native call
					// returned in multiSimpleObject, overwriting simpleObjects in place for the
					// original count.
					pointerPosition = 0;
					for( i = 0 ; i < numElements ; i++ )
					{
						nodeAddress = new IntPtr( multiSimpleObject.m_SimpleObjectArr.ToInt64() + pointerPosition );
						pointerPosition = pointerPosition + Marshal.SizeOf(typeof(SimpleObject));
						simpleObjects[i] = (SimpleObject)Marshal.PtrToStructure(nodeAddress,typeof(SimpleObject));
					}
					Marshal.FreeCoTaskMem( multiSimpleObject.m_SimpleObjectArr );
					return true;
				}
				// A false native result frees the block and falls through to return false.
				Marshal.FreeCoTaskMem( multiSimpleObject.m_SimpleObjectArr );
			}
			catch
			{
			}
			return false;
		}

		#region Configure
		public static Boolean InteropDoAddPrinterByIP(
			string publicCommunityName , //public community name
			string privateCommunityName , //private community name
			string IPAddress , //ip address
			ref Printer printer //out paramer
			)
		{
			try
			{
                // Empty community names or an empty address return false without calling native
                // code.
                if (publicCommunityName == "" || privateCommunityName == "" || IPAddress == "")
				{
					return false;
				}

				// One Printer-sized block receives the native result. printer is only overwritten
				// on success, so a failed call leaves the caller's struct unchanged.
				IntPtr printerPointer = Marshal.AllocHGlobal( Marshal.SizeOf(typeof(Printer)));

				if(DoAddPrinterByIP(
					publicCommunityName,
					privateCommunityName,
					IPAddress,
					printerPointer
					))
				{
					printer = (Printer)Marshal.PtrToStructure(printerPointer,typeof(Printer));
					Marshal.FreeHGlobal(printerPointer);
					return true;
				}
				Marshal.FreeHGlobal(printerPointer);
			}
			catch
			{
			}
			return false;
		}

		#endregion
		/// <summary>
		/// This function will perform a SNMP probe on the gateway to get information on 
		/// local network printers
		/// </summary>
		public static int InteropQuerySubnet(
			string pGateWay, //gateway address
			string subnetMask, //Subnet Mask
			out Printer_Struct[] printerList ,
			out int noOfPrinters //out paramer
			)
		{
			try
			{
				printerList = null;			
				// Uses the same growth as InteropQueryLocalSubnet: a first buffer of 100
				// Printer_Struct entries, then the returned count plus 20. Here the retry trigger
				// is INTEROP_FAILURE.
				noOfPrinters = 80;
				int intPtrResult = 0;
				IntPtr printersPointer = IntPtr.Zero;

				int retryCount = 0;
				//we will repeat three times at most, growing the buffer each time
				for(;retryCount<3;retryCount++)
				{
					noOfPrinters = noOfPrinters + 20;
					printersPointer = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(Printer_Struct)) * noOfPrinters);

					if( ( intPtrResult = QuerySubnet(
						pGateWay,//gateway
						subnetMask,//subnet mask
						printersPointer, //out paramer
						out noOfPrinters //out paramer
						))!= INTEROP_FAILURE)
					{
						break;
					}
					Marshal.FreeHGlobal(printersPointer);
				}

				// After three INTEROP_FAILURE results, and also when the count is zero or less,
				// the method returns 0 with printerList null.
				if(retryCount >= 3)
				{
					return 0;
				}

				if (noOfPrinters <= 0)
				{
					Marshal.FreeHGlobal(printersPointer);
					noOfPrinters = 0;
					return 0;
				}
					
				int size = 0;
				printerList = new Printer_Struct[noOfPrinters];

				IntPtr node;

				for (int i = 0; i < noOfPrinters; i++)
				{
					node = new IntPtr(printersPointer.ToInt64() + size);

					size = size + Marshal.SizeOf(typeof(Printer_Struct));

					printerList[i] = (Printer_Struct)Marshal.PtrToStructure(node, typeof(Printer_Struct));
				}

				Marshal.FreeHGlobal(printersPointer);
			
				// intPtrResult is QuerySubnet's own return value, passed through unchanged.
				return intPtrResult;
			}
			catch (Exception) 
			{
				noOfPrinters = 0;
				printerList = null;
				throw;
			}
		}
	}
}
