/* Stand-in for the maker's SNMP helper DLLs, built as xcmhelpr.dll.so (#2 DoGetOneOID,
 * #3 DoExecuteMultOID, #4 DoDiscoverLocalDevices, #5 DoAddPrinterByIP) and xnt886Mu.dll.so
 * (#337 QuerySubnet). It sends SNMP v1 GETs through net-snmp, to loopback (127.0.0.0/8) only:
 * the local subnet is 127.0.0.1-254, QuerySubnet asks the /24 of the address it is given, and
 * any other target is "no device". The ordinal entry points are exported as symbols named "#N". */
#include <net-snmp/net-snmp-config.h>
#include <net-snmp/net-snmp-includes.h>
#include <arpa/inet.h>
#include <pthread.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

#define INTEROP_FAILURE -1
#define INTEROP_SUCCESS 0
#define INTEROP_LESS_BUFFER -10
#define TIMEOUT_US 100000
#define RETRIES 1

typedef uint16_t wchar16;

typedef struct { wchar16 m_Data[256]; int32_t m_type; uint32_t m_lData; int32_t m_length; } SNMPDataType;
typedef struct { wchar16 m_oid[512]; SNMPDataType m_DataType; } SimpleObject;
typedef struct { SimpleObject *m_SimpleObjectArr; int32_t m_Size; } MultiSimpleObject;
typedef struct { wchar16 m_IPAddress[64], m_MacAddress[64], m_Name[64], m_SysObjectId[64], m_PrinterModel[64]; } Printer;
/* m_IPAddress, m_MacAddress, m_DNS, m_NetworkMask, m_Router, m_Name, m_ServerName, m_Product, m_Model,
 * m_SharedName, m_PortType, m_PortValue, m_Parameters, m_PortName, m_MonitorName, m_DriverName,
 * m_Version, m_SysObjectId; then seven 32-bit flags. */
typedef struct { wchar16 fields[18][64]; int32_t flags[7]; } Printer_Struct;
enum { PS_IP = 0, PS_MAC = 1, PS_NAME = 5, PS_PRODUCT = 7, PS_MODEL = 8, PS_SYSOBJECTID = 17 };

/* sysObjectID.0, sysName.0, hrDeviceDescr.1, ifPhysAddress.1 */
static const char *printerOids[] = { "1.3.6.1.2.1.1.2.0", "1.3.6.1.2.1.1.5.0", "1.3.6.1.2.1.25.3.2.1.3.1", "1.3.6.1.2.1.2.2.1.6.1" };

static pthread_once_t initOnce = PTHREAD_ONCE_INIT;

static void init_library(void)
{
    netsnmp_ds_set_boolean(NETSNMP_DS_LIBRARY_ID, NETSNMP_DS_LIB_DONT_READ_CONFIGS, 1);
    netsnmp_ds_set_boolean(NETSNMP_DS_LIBRARY_ID, NETSNMP_DS_LIB_DISABLE_PERSISTENT_LOAD, 1);
    netsnmp_ds_set_boolean(NETSNMP_DS_LIBRARY_ID, NETSNMP_DS_LIB_DISABLE_PERSISTENT_SAVE, 1);
    snmp_disable_log();
    setenv("MIBS", "", 1); /* no MIB is needed: numeric OIDs only */
    init_snmp("uatstub");
}

static void from_utf16(const wchar16 *source, char *target, size_t size)
{
    size_t i = 0;
    for (; source != NULL && source[i] != 0 && i + 1 < size; i++)
        target[i] = (char)source[i];
    target[i] = '\0';
}

/* One byte to one character, with the terminator. */
static void to_utf16(const unsigned char *source, size_t length, wchar16 *target, size_t size)
{
    size_t i = 0;
    for (; i < length && i + 1 < size; i++)
        target[i] = source[i];
    target[i] = 0;
}

static void str_to_utf16(const char *source, wchar16 *target, size_t size)
{
    to_utf16((const unsigned char *)source, strlen(source), target, size);
}

static int is_loopback(const char *ip)
{
    struct in_addr address;
    return inet_pton(AF_INET, ip, &address) == 1 && (ntohl(address.s_addr) >> 24) == 127;
}

static int parse_oid(const char *text, oid *name, size_t *length)
{
    size_t n = 0;
    const char *p = text;
    while (*p != '\0' && n < MAX_OID_LEN)
    {
        char *end;
        unsigned long arc = strtoul(p, &end, 10);
        if (end == p)
            return 0;
        name[n++] = (oid)arc;
        p = *end == '.' ? end + 1 : end;
    }
    *length = n;
    return n > 1;
}

static void oid_to_string(const oid *name, size_t length, char *text, size_t size)
{
    size_t used = 0;
    text[0] = '\0';
    for (size_t i = 0; i < length && used < size; i++)
        used += snprintf(text + used, size - used, i == 0 ? "%lu" : ".%lu", (unsigned long)name[i]);
}

static void fill_data_type(const netsnmp_variable_list *var, SNMPDataType *data)
{
    char text[256];
    memset(data, 0, sizeof(*data));
    data->m_type = var->type;
    switch (var->type)
    {
    case ASN_OCTET_STR:
        to_utf16(var->val.string, var->val_len, data->m_Data, 256);
        data->m_length = (int32_t)var->val_len;
        break;
    case ASN_OBJECT_ID:
        oid_to_string(var->val.objid, var->val_len / sizeof(oid), text, sizeof(text));
        str_to_utf16(text, data->m_Data, 256);
        data->m_length = (int32_t)strlen(text);
        break;
    case ASN_INTEGER:
    case ASN_COUNTER:
    case ASN_GAUGE:
    case ASN_TIMETICKS:
        data->m_lData = (uint32_t)*var->val.integer;
        data->m_length = sizeof(uint32_t);
        break;
    default:
        break;
    }
}

/* One SNMP v1 GET of the OIDs at a loopback address; fills data and returns 1 when the agent answers without error. */
static int snmp_get(const char *ip, const char *community, const char **oids, int count, SNMPDataType *data)
{
    netsnmp_session settings, *session;
    netsnmp_pdu *pdu, *response = NULL;
    char peer[64];
    int ok = 0;

    if (!is_loopback(ip) || count <= 0)
        return 0;
    pthread_once(&initOnce, init_library);
    snmp_sess_init(&settings);
    snprintf(peer, sizeof(peer), "udp:%s:161", ip);
    settings.peername = peer;
    settings.version = SNMP_VERSION_1;
    settings.community = (u_char *)(community != NULL && community[0] != '\0' ? community : "public");
    settings.community_len = strlen((const char *)settings.community);
    settings.timeout = TIMEOUT_US;
    settings.retries = RETRIES;
    session = snmp_sess_open(&settings);
    if (session == NULL)
        return 0;
    pdu = snmp_pdu_create(SNMP_MSG_GET);
    for (int i = 0; i < count; i++)
    {
        oid name[MAX_OID_LEN];
        size_t length;
        if (!parse_oid(oids[i], name, &length))
        {
            snmp_free_pdu(pdu);
            snmp_sess_close(session);
            return 0;
        }
        snmp_add_null_var(pdu, name, length);
    }
    if (snmp_sess_synch_response(session, pdu, &response) == STAT_SUCCESS && response->errstat == SNMP_ERR_NOERROR)
    {
        int i = 0;
        for (netsnmp_variable_list *var = response->variables; var != NULL && i < count; var = var->next_variable, i++)
            fill_data_type(var, &data[i]);
        ok = i == count;
    }
    if (response != NULL)
        snmp_free_pdu(response);
    snmp_sess_close(session);
    return ok;
}

int DoGetOneOID_impl(const char *publicCommunity, const char *privateCommunity, const wchar16 *ipAddress,
                            wchar16 *oidText, SNMPDataType *data)
{
    char ip[64], name[512];
    const char *oids[1] = { name };
    from_utf16(ipAddress, ip, sizeof(ip));
    from_utf16(oidText, name, sizeof(name));
    return snmp_get(ip, publicCommunity, oids, 1, data);
}

int DoExecuteMultOID_impl(const char *publicCommunity, const char *privateCommunity, const wchar16 *ipAddress,
                                 MultiSimpleObject *objects)
{
    char ip[64];
    int count = objects->m_Size, ok;
    char (*names)[512] = calloc(count, 512);
    const char **oids = calloc(count, sizeof(char *));
    SNMPDataType *data = calloc(count, sizeof(SNMPDataType));
    from_utf16(ipAddress, ip, sizeof(ip));
    for (int i = 0; i < count; i++)
    {
        from_utf16(objects->m_SimpleObjectArr[i].m_oid, names[i], 512);
        oids[i] = names[i];
    }
    ok = snmp_get(ip, publicCommunity, oids, count, data);
    for (int i = 0; ok && i < count; i++)
        objects->m_SimpleObjectArr[i].m_DataType = data[i];
    free(names);
    free(oids);
    free(data);
    return ok;
}

typedef struct { char ip[64]; char community[128]; char sysObjectId[64]; char name[64]; char model[64]; char mac[64]; int found; } Answer;

/* Asks the printer at answer->ip for what discovery keeps of it. */
static void *ask_printer(void *argument)
{
    Answer *answer = argument;
    SNMPDataType data[4];
    answer->found = snmp_get(answer->ip, answer->community, printerOids, 4, data);
    if (!answer->found)
        return NULL;
    from_utf16(data[0].m_Data, answer->sysObjectId, sizeof(answer->sysObjectId));
    from_utf16(data[1].m_Data, answer->name, sizeof(answer->name));
    from_utf16(data[2].m_Data, answer->model, sizeof(answer->model));
    answer->mac[0] = '\0';
    for (int i = 0; i < data[3].m_length && i < 6; i++)
        snprintf(answer->mac + strlen(answer->mac), 4, i == 0 ? "%02X" : ":%02X", data[3].m_Data[i] & 0xFF);
    return NULL;
}

/* Asks prefix.1 to prefix.254 at once; returns the answers, found marks who answered. */
static Answer *ask_subnet(const char *prefix, const char *community)
{
    Answer *answers = calloc(254, sizeof(Answer));
    pthread_t threads[254];
    pthread_attr_t attributes;
    pthread_once(&initOnce, init_library);
    pthread_attr_init(&attributes);
    pthread_attr_setstacksize(&attributes, 256 * 1024);
    for (int i = 0; i < 254; i++)
    {
        snprintf(answers[i].ip, sizeof(answers[i].ip), "%s%d", prefix, i + 1);
        snprintf(answers[i].community, sizeof(answers[i].community), "%s", community != NULL ? community : "public");
        if (pthread_create(&threads[i], &attributes, ask_printer, &answers[i]) != 0)
            threads[i] = 0;
    }
    for (int i = 0; i < 254; i++)
        if (threads[i] != 0)
            pthread_join(threads[i], NULL);
    pthread_attr_destroy(&attributes);
    return answers;
}

static void fill_printer(const Answer *answer, Printer *printer)
{
    memset(printer, 0, sizeof(Printer));
    str_to_utf16(answer->ip, printer->m_IPAddress, 64);
    str_to_utf16(answer->mac, printer->m_MacAddress, 64);
    str_to_utf16(answer->name, printer->m_Name, 64);
    str_to_utf16(answer->sysObjectId, printer->m_SysObjectId, 64);
    str_to_utf16(answer->model, printer->m_PrinterModel, 64);
}

static int count_found(const Answer *answers)
{
    int found = 0;
    for (int i = 0; i < 254; i++)
        found += answers[i].found;
    return found;
}

int DoDiscoverLocalDevices_impl(const char *community, Printer *printers, int *count)
{
    int capacity = *count, found, n = 0;
    Answer *answers = ask_subnet("127.0.0.", community);
    found = count_found(answers);
    *count = found;
    if (found > capacity)
    {
        free(answers);
        return INTEROP_LESS_BUFFER;
    }
    for (int i = 0; i < 254; i++)
    {
        if (!answers[i].found)
            continue;
        fill_printer(&answers[i], &printers[n++]);
    }
    free(answers);
    return INTEROP_SUCCESS;
}

int DoAddPrinterByIP_impl(const char *publicCommunity, const char *privateCommunity, const wchar16 *ipAddress, Printer *printer)
{
    Answer answer;
    memset(&answer, 0, sizeof(answer));
    from_utf16(ipAddress, answer.ip, sizeof(answer.ip));
    snprintf(answer.community, sizeof(answer.community), "%s", publicCommunity != NULL ? publicCommunity : "public");
    ask_printer(&answer);
    if (!answer.found)
        return 0;
    fill_printer(&answer, printer);
    return 1;
}

/* The printers of the /24 of gateway (loopback only); returns how many answered, or INTEROP_FAILURE
 * with their number in *count when they do not fit. */
int QuerySubnet_impl(const wchar16 *gateway, const wchar16 *subnetMask, Printer_Struct *printers, int *count)
{
    char address[64], prefix[64];
    int capacity = *count, found, n = 0;
    char *lastDot;
    from_utf16(gateway, address, sizeof(address));
    *count = 0;
    lastDot = strrchr(address, '.');
    if (!is_loopback(address) || lastDot == NULL)
        return 0;
    snprintf(prefix, sizeof(prefix), "%.*s", (int)(lastDot - address + 1), address);
    Answer *answers = ask_subnet(prefix, "public");
    found = count_found(answers);
    *count = found;
    if (found > capacity)
    {
        free(answers);
        return INTEROP_FAILURE;
    }
    for (int i = 0; i < 254; i++)
    {
        if (!answers[i].found)
            continue;
        memset(&printers[n], 0, sizeof(Printer_Struct));
        str_to_utf16(answers[i].ip, printers[n].fields[PS_IP], 64);
        str_to_utf16(answers[i].mac, printers[n].fields[PS_MAC], 64);
        str_to_utf16(answers[i].name, printers[n].fields[PS_NAME], 64);
        str_to_utf16(answers[i].model, printers[n].fields[PS_PRODUCT], 64);
        str_to_utf16(answers[i].model, printers[n].fields[PS_MODEL], 64);
        str_to_utf16(answers[i].sysObjectId, printers[n].fields[PS_SYSOBJECTID], 64);
        n++;
    }
    free(answers);
    return found;
}

#define EXPORT_ORDINAL(ordinal, function) \
    __asm__(".globl \"" ordinal "\"\n\t.type \"" ordinal "\", STT_FUNC\n\t.set \"" ordinal "\", " #function)

EXPORT_ORDINAL("#2", DoGetOneOID_impl);
EXPORT_ORDINAL("#3", DoExecuteMultOID_impl);
EXPORT_ORDINAL("#4", DoDiscoverLocalDevices_impl);
EXPORT_ORDINAL("#5", DoAddPrinterByIP_impl);
EXPORT_ORDINAL("#337", QuerySubnet_impl);
