// Stand-in for the Windows Firewall / Internet Connection Sharing COM interop (NETCONLib),
// which is not to be had off Windows. It holds the members CSNMPSearch.IsICFEnabled calls;
// the sharing manager lists no connections, so no firewall is reported enabled.
using System.Collections;

namespace NETCONLib
{
    public interface INetConnection
    {
    }

    public interface INetSharingConfiguration
    {
        bool InternetFirewallEnabled { get; }
    }

    public interface INetSharingEveryConnectionCollection : IEnumerable
    {
    }

    public class NetSharingManager
    {
        private class EmptyConnectionCollection : INetSharingEveryConnectionCollection
        {
            public IEnumerator GetEnumerator()
            {
                return new INetConnection[0].GetEnumerator();
            }
        }

        public INetSharingEveryConnectionCollection EnumEveryConnection
        {
            get { return new EmptyConnectionCollection(); }
        }

        public INetSharingConfiguration get_INetSharingConfigurationForINetConnection(INetConnection connection)
        {
            return null;
        }
    }
}
