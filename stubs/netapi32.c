/* Stand-in for Windows' NETAPI32.DLL: only Netbios, for AtapiDevice.GetMacAddress.
 * Answers NCBENUM, NCBRESET and NCBASTAT from this machine's non-loopback network
 * interfaces under /sys/class/net, sorted by name, with their MAC addresses.
 * Built by tests/ and example/ into their output folders as NETAPI32.DLL.so. */
#include <dirent.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

#define NCBASTAT 0x33
#define NCBRESET 0x32
#define NCBENUM 0x37
#define NRC_GOODRET 0x00
#define NRC_BUFLEN 0x01
#define NRC_ILLCMD 0x03
#define NRC_BRIDGE 0x23
#define ADAPTER_STATUS_SIZE 60

typedef struct NCB {
    unsigned char ncb_command, ncb_retcode, ncb_lsn, ncb_num;
    unsigned char *ncb_buffer;
    unsigned short ncb_length;
    unsigned char ncb_callname[16], ncb_name[16];
    unsigned char ncb_rto, ncb_sto;
    void *ncb_post;
    unsigned char ncb_lana_num, ncb_cmd_cplt;
    unsigned char ncb_reserve[18];
    void *ncb_event;
} NCB;

static int by_name(const void *a, const void *b) { return strcmp(*(char *const *)a, *(char *const *)b); }

/* Fills names with the non-loopback interfaces, sorted; returns how many. */
static int adapters(char names[][256], int max) {
    char *list[256];
    int n = 0;
    DIR *dir = opendir("/sys/class/net");
    if (!dir) return 0;
    for (struct dirent *e; (e = readdir(dir)) && n < max;) {
        char path[512];
        unsigned flags = 0;
        snprintf(path, sizeof path, "/sys/class/net/%s/flags", e->d_name);
        FILE *f = fopen(path, "r");
        if (!f) continue;
        int ok = fscanf(f, "%x", &flags) == 1;
        fclose(f);
        if (ok && !(flags & 0x8)) list[n++] = strdup(e->d_name); /* 0x8: IFF_LOOPBACK */
    }
    closedir(dir);
    qsort(list, n, sizeof *list, by_name);
    for (int i = 0; i < n; i++) {
        snprintf(names[i], 256, "%s", list[i]);
        free(list[i]);
    }
    return n;
}

unsigned char Netbios(NCB *ncb) {
    static char names[254][256];
    int count = adapters(names, 254);
    unsigned char rc = NRC_GOODRET;
    if (ncb->ncb_command == NCBENUM) {
        if (ncb->ncb_length < count + 1) rc = NRC_BUFLEN;
        else {
            ncb->ncb_buffer[0] = (unsigned char)count;
            for (int i = 0; i < count; i++) ncb->ncb_buffer[i + 1] = (unsigned char)i;
        }
    } else if (ncb->ncb_command == NCBRESET || ncb->ncb_command == NCBASTAT) {
        if (ncb->ncb_lana_num >= count) rc = NRC_BRIDGE;
        else if (ncb->ncb_command == NCBASTAT) {
            char path[512];
            unsigned m[6];
            snprintf(path, sizeof path, "/sys/class/net/%s/address", names[ncb->ncb_lana_num]);
            FILE *f = fopen(path, "r");
            int ok = f && fscanf(f, "%x:%x:%x:%x:%x:%x", &m[0], &m[1], &m[2], &m[3], &m[4], &m[5]) == 6;
            if (f) fclose(f);
            if (ncb->ncb_callname[0] != '*' || !ok) rc = NRC_BRIDGE;
            else if (ncb->ncb_length < ADAPTER_STATUS_SIZE) rc = NRC_BUFLEN;
            else {
                memset(ncb->ncb_buffer, 0, ADAPTER_STATUS_SIZE);
                for (int i = 0; i < 6; i++) ncb->ncb_buffer[i] = (unsigned char)m[i];
            }
        }
    } else rc = NRC_ILLCMD;
    ncb->ncb_retcode = rc;
    ncb->ncb_cmd_cplt = rc;
    return rc;
}
