/* Stand-in for Windows' iphlpapi.dll (built as libiphlpapi.so, which Mono loads for
 * [DllImport("iphlpapi.dll")]). Only GetExtendedTcpTable for IPv4 with TCP_TABLE_OWNER_PID_ALL is
 * here, answered from this machine: the connections from /proc/net/tcp, and the owning process
 * found by the socket's inode in /proc/<pid>/fd. Addresses and ports are given in network byte
 * order, as Windows gives them. */
#include <arpa/inet.h>
#include <ctype.h>
#include <dirent.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <unistd.h>

#define NO_ERROR 0
#define ERROR_INSUFFICIENT_BUFFER 122
#define ERROR_INVALID_PARAMETER 87
#define AF_INET_WIN 2
#define TCP_TABLE_OWNER_PID_ALL 5

typedef struct {
    uint32_t dwState, dwLocalAddr, dwLocalPort, dwRemoteAddr, dwRemotePort, dwOwningPid;
} MIB_TCPROW_OWNER_PID;

typedef struct {
    MIB_TCPROW_OWNER_PID row;
    unsigned long inode;
} entry;

/* Linux TCP states (1 to 11) as MIB_TCP_STATE values. */
static const uint32_t state_map[] = { 0, 5, 3, 4, 6, 7, 11, 1, 8, 10, 2, 9 };

static int read_connections(entry **out)
{
    FILE *f = fopen("/proc/net/tcp", "r");
    char line[512];
    int count = 0, capacity = 64;
    entry *list = malloc(capacity * sizeof(entry));
    if (f == NULL || list == NULL) {
        if (f) fclose(f);
        free(list);
        *out = NULL;
        return 0;
    }
    fgets(line, sizeof line, f); /* header */
    while (fgets(line, sizeof line, f)) {
        unsigned int laddr, lport, raddr, rport, state;
        unsigned long inode;
        if (sscanf(line, " %*d: %8X:%4X %8X:%4X %2X %*s %*s %*s %*d %*d %lu",
                   &laddr, &lport, &raddr, &rport, &state, &inode) != 6)
            continue;
        if (count == capacity) {
            entry *grown = realloc(list, (capacity *= 2) * sizeof(entry));
            if (grown == NULL) break;
            list = grown;
        }
        list[count].row.dwState = state < 12 ? state_map[state] : 0;
        list[count].row.dwLocalAddr = laddr;
        list[count].row.dwLocalPort = htons((uint16_t)lport);
        list[count].row.dwRemoteAddr = raddr;
        list[count].row.dwRemotePort = htons((uint16_t)rport);
        list[count].row.dwOwningPid = 0;
        list[count].inode = inode;
        count++;
    }
    fclose(f);
    *out = list;
    return count;
}

static void find_owners(entry *list, int count)
{
    DIR *proc = opendir("/proc");
    struct dirent *p;
    if (proc == NULL) return;
    while ((p = readdir(proc)) != NULL) {
        char path[300], target[64];
        DIR *fds;
        struct dirent *fd;
        if (!isdigit((unsigned char)p->d_name[0])) continue;
        snprintf(path, sizeof path, "/proc/%s/fd", p->d_name);
        if ((fds = opendir(path)) == NULL) continue;
        while ((fd = readdir(fds)) != NULL) {
            unsigned long inode;
            char link[600];
            ssize_t n;
            snprintf(link, sizeof link, "%s/%s", path, fd->d_name);
            n = readlink(link, target, sizeof target - 1);
            if (n <= 0) continue;
            target[n] = '\0';
            if (sscanf(target, "socket:[%lu]", &inode) != 1) continue;
            for (int i = 0; i < count; i++)
                if (list[i].inode == inode && inode != 0)
                    list[i].row.dwOwningPid = (uint32_t)atoi(p->d_name);
        }
        closedir(fds);
    }
    closedir(proc);
}

uint32_t GetExtendedTcpTable(void *table, uint32_t *size, int order, uint32_t af, int tableClass, uint32_t reserved)
{
    entry *list;
    int count;
    uint32_t needed;
    (void)order; (void)reserved;
    if (size == NULL || af != AF_INET_WIN || tableClass != TCP_TABLE_OWNER_PID_ALL)
        return ERROR_INVALID_PARAMETER;
    count = read_connections(&list);
    needed = sizeof(uint32_t) + (uint32_t)count * sizeof(MIB_TCPROW_OWNER_PID);
    if (table == NULL || *size < needed) {
        *size = needed;
        free(list);
        return ERROR_INSUFFICIENT_BUFFER;
    }
    find_owners(list, count);
    *(uint32_t *)table = (uint32_t)count;
    for (int i = 0; i < count; i++)
        ((MIB_TCPROW_OWNER_PID *)((char *)table + sizeof(uint32_t)))[i] = list[i].row;
    free(list);
    return NO_ERROR;
}
