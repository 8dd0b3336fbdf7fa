/* Stand-in for the Windows IP Helper API's GetIpAddrTable, built as IPHlpApi.dll.so: it lists
 * this machine's IPv4 addresses (getifaddrs) laid out as MIB_IPADDRTABLE. */
#include <stdint.h>
#include <string.h>
#include <ifaddrs.h>
#include <net/if.h>
#include <netinet/in.h>

#define NO_ERROR 0
#define ERROR_INSUFFICIENT_BUFFER 122

typedef struct
{
    uint32_t dwAddr;
    uint32_t dwIndex;
    uint32_t dwMask;
    uint32_t dwBCastAddr;
    uint32_t dwReasmSize;
    uint16_t unused1;
    int16_t wType;
} MIB_IPADDRROW;

uint32_t GetIpAddrTable(void *table, uint32_t *size, int order)
{
    struct ifaddrs *addresses, *address;
    uint32_t count = 0;
    if (getifaddrs(&addresses) != 0)
        return 1;
    for (address = addresses; address != NULL; address = address->ifa_next)
        if (address->ifa_addr != NULL && address->ifa_addr->sa_family == AF_INET)
            count++;
    uint32_t needed = sizeof(uint32_t) + count * sizeof(MIB_IPADDRROW);
    if (table == NULL || *size < needed)
    {
        *size = needed;
        freeifaddrs(addresses);
        return ERROR_INSUFFICIENT_BUFFER;
    }
    memcpy(table, &count, sizeof(uint32_t));
    MIB_IPADDRROW *row = (MIB_IPADDRROW *)((char *)table + sizeof(uint32_t));
    for (address = addresses; address != NULL; address = address->ifa_next)
    {
        if (address->ifa_addr == NULL || address->ifa_addr->sa_family != AF_INET)
            continue;
        memset(row, 0, sizeof(MIB_IPADDRROW));
        row->dwAddr = ((struct sockaddr_in *)address->ifa_addr)->sin_addr.s_addr;
        row->dwMask = address->ifa_netmask != NULL ? ((struct sockaddr_in *)address->ifa_netmask)->sin_addr.s_addr : 0;
        row->dwIndex = if_nametoindex(address->ifa_name);
        row->dwBCastAddr = 1;
        row->dwReasmSize = 65535;
        row->wType = 1;
        row++;
    }
    freeifaddrs(addresses);
    return NO_ERROR;
}
