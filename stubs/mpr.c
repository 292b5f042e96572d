/* Stand-in for the Windows mpr.dll call of GetParameter.SetupNetShare: WNetAddConnection2W accepts
   a \\server\share remote name, and answers a Windows error code for any other. No connection is
   made. */
#include <stdint.h>

#define NO_ERROR 0
#define ERROR_BAD_NET_NAME 67

typedef struct {
    int32_t dwScope, dwType, dwDisplayType, dwUsage;
    const uint16_t *lpLocalName, *lpRemoteName, *lpComment, *lpProvider;
} NETRESOURCEW;

int32_t WNetAddConnection2W(NETRESOURCEW *resource, const uint16_t *password, const uint16_t *userName, int32_t flags)
{
    const uint16_t *name = resource->lpRemoteName;
    if (!name || name[0] != '\\' || name[1] != '\\')
        return ERROR_BAD_NET_NAME;
    int parts = 0, length = 0; /* server and share: two non-empty names after the leading \\ */
    for (const uint16_t *c = name + 2;; c++) {
        if (*c == '\\' || *c == 0) {
            if (length == 0)
                return ERROR_BAD_NET_NAME;
            parts++;
            length = 0;
            if (*c == 0)
                break;
        } else {
            length++;
        }
    }
    return parts >= 2 ? NO_ERROR : ERROR_BAD_NET_NAME;
}
