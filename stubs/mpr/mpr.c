/*
 * Stand-in for Windows' mpr.dll (the network provider router), built into libmpr.so so that
 * JaldaRel.FileSystem's Network runs off Windows. It exports only the two calls Network makes.
 * Its state is a text table named by the environment variable MPR_TABLE: one line a drive and
 * the share it is mapped to, "Z: \\server\share". A share named there exists; without a table
 * nothing is mapped and no share exists.
 */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>

#define NO_ERROR 0
#define ERROR_BAD_NETPATH 53
#define ERROR_MORE_DATA 234
#define ERROR_NOT_CONNECTED 2250

/* Laid out as Network.NETRESOURCE: four ints, then four string pointers. */
typedef struct
{
    int dwScope;
    int dwType;
    int dwDisplayType;
    int dwUsage;
    char *lpLocalName;
    char *lpRemoteName;
    char *lpComment;
    char *lpProvider;
} NETRESOURCE;

/* Tells whether path starts with prefix, followed by a backslash or the path's end. */
static int has_prefix(const char *path, const char *prefix)
{
    size_t n = strlen(prefix);
    return n > 0 && strncasecmp(path, prefix, n) == 0 && (path[n] == '\0' || path[n] == '\\');
}

/*
 * Walks the table; for each line whose drive (key 0) or share (key 1) prefixes path, copies the
 * share into share and returns the length of the matched prefix. Returns 0 when none matches.
 */
static size_t find_mapping(const char *path, int key, char *share, size_t size)
{
    const char *name = getenv("MPR_TABLE");
    FILE *table;
    char line[1024], drive[256], remote[768];
    size_t found = 0;

    if (path == NULL || name == NULL || (table = fopen(name, "r")) == NULL)
        return 0;
    while (found == 0 && fgets(line, sizeof(line), table) != NULL)
    {
        if (sscanf(line, "%255s %767s", drive, remote) != 2)
            continue;
        if (has_prefix(path, key == 0 ? drive : remote))
        {
            snprintf(share, size, "%s", remote);
            found = strlen(key == 0 ? drive : remote);
        }
    }
    fclose(table);
    return found;
}

/* Level 1 (UNIVERSAL_NAME_INFO): the string pointer first, the string after it in the buffer. */
int WNetGetUniversalName(const char *lpLocalPath, int dwInfoLevel, void *lpBuffer, int *lpBufferSize)
{
    char share[768];
    size_t drive = find_mapping(lpLocalPath, 0, share, sizeof(share));
    size_t length, needed;

    (void)dwInfoLevel;
    if (drive == 0)
        return ERROR_NOT_CONNECTED;
    length = strlen(share) + strlen(lpLocalPath + drive);
    needed = sizeof(char *) + length + 1;
    if (*lpBufferSize < (int)needed)
    {
        *lpBufferSize = (int)needed;
        return ERROR_MORE_DATA;
    }
    char *text = (char *)lpBuffer + sizeof(char *);
    snprintf(text, length + 1, "%s%s", share, lpLocalPath + drive);
    *(char **)lpBuffer = text;
    return NO_ERROR;
}

/* Connects when lpRemoteName is a share of the table or a path below one. */
int WNetUseConnection(void *hwndOwner, NETRESOURCE *lpNetResource, const char *lpPassword, const char *lpUserID,
    int dwFlags, const char *lpAccessName, const char *lpBufferSize, const char *lpResult)
{
    char share[768];

    (void)hwndOwner; (void)lpPassword; (void)lpUserID; (void)dwFlags;
    (void)lpAccessName; (void)lpBufferSize; (void)lpResult;
    if (lpNetResource == NULL || find_mapping(lpNetResource->lpRemoteName, 1, share, sizeof(share)) == 0)
        return ERROR_BAD_NETPATH;
    return NO_ERROR;
}
