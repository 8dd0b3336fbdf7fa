/* Stand-in for the two Windows kernel32 functions the ServerCore calls, built as kernel32.Dll.so
 * and libkernel32.so so that .NET on Linux finds them under the names of its DllImports.
 * GetVersionEx reports the running system's version (uname); GetLocaleInfo reports the language
 * and country of the process locale (LC_ALL, LC_MONETARY, LANG; en and US where unset or C). */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <stdint.h>
#include <sys/utsname.h>

#define LOCALE_SISO639LANGNAME  0x0059
#define LOCALE_SISO3166CTRYNAME 0x005A

typedef struct
{
    int32_t dwOSVersionInfoSize;
    int32_t dwMajorVersion;
    int32_t dwMinorVersion;
    int32_t dwBuildNumber;
    int32_t dwPlatformId;
    char szCSDVersion[128];
} OSVERSIONINFOA;

short GetVersionEx(OSVERSIONINFOA *info)
{
    struct utsname name;
    if (uname(&name) != 0)
        return 0;
    info->dwMajorVersion = info->dwMinorVersion = info->dwBuildNumber = 0;
    sscanf(name.release, "%d.%d.%d", &info->dwMajorVersion, &info->dwMinorVersion, &info->dwBuildNumber);
    info->dwPlatformId = 0;
    info->szCSDVersion[0] = '\0';
    return 1;
}

/* The process locale's language ("en") or country ("US"). */
static void locale_part(int lcType, char *part)
{
    const char *names[] = { "LC_ALL", "LC_MONETARY", "LANG" };
    const char *locale = NULL;
    for (int i = 0; i < 3 && locale == NULL; i++)
    {
        const char *value = getenv(names[i]);
        if (value != NULL && value[0] != '\0')
            locale = value;
    }
    strcpy(part, lcType == LOCALE_SISO639LANGNAME ? "en" : "US");
    if (locale == NULL || strcmp(locale, "C") == 0 || strncmp(locale, "C.", 2) == 0 || strcmp(locale, "POSIX") == 0)
        return;
    size_t langLength = strcspn(locale, "_.@");
    if (lcType == LOCALE_SISO639LANGNAME)
    {
        if (langLength > 0 && langLength < 8)
        {
            memcpy(part, locale, langLength);
            part[langLength] = '\0';
        }
    }
    else if (locale[langLength] == '_')
    {
        const char *country = locale + langLength + 1;
        size_t countryLength = strcspn(country, ".@");
        if (countryLength > 0 && countryLength < 8)
        {
            memcpy(part, country, countryLength);
            part[countryLength] = '\0';
        }
    }
}

/* Writes the asked part as UTF-16 with its terminator; returns its length in characters,
 * the length needed when cchData is 0, or 0 when the buffer is too small. */
int GetLocaleInfo(int locale, int lcType, uint16_t *lcData, int cchData)
{
    char part[8];
    if (lcType != LOCALE_SISO639LANGNAME && lcType != LOCALE_SISO3166CTRYNAME)
        return 0;
    locale_part(lcType, part);
    int length = (int)strlen(part) + 1;
    if (cchData == 0)
        return length;
    if (cchData < length || lcData == NULL)
        return 0;
    for (int i = 0; i < length; i++)
        lcData[i] = (uint16_t)(unsigned char)part[i];
    return length;
}
