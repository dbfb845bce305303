/* Stand-in for Windows' kernel32.dll: only the CreateFileW, DeviceIoControl and CloseHandle
 * calls of AtapiDevice.GetHddInfo. \\.\PhysicalDriveN is the Nth disk (by name) under
 * /sys/block that has a device; SMART_RCV_DRIVE_DATA answers ATA IDENTIFY data carrying
 * that disk's serial (/sys/block/X/serial or /sys/block/X/device/serial, blank when none).
 * Built by tests/ and example/ into their output folders as kernel32.dll.so. */
#include <dirent.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <unistd.h>

#define INVALID_HANDLE_VALUE ((void *)(intptr_t)-1)
#define SMART_RCV_DRIVE_DATA 0x0007C088
#define ID_CMD 0xEC
#define IDENTIFY_BUFFER_SIZE 512
#define OUT_HEADER 16 /* SENDCMDOUTPARAMS: cBufferSize, DRIVERSTATUS */

typedef struct Drive { char name[256]; } Drive;

static int by_name(const void *a, const void *b) { return strcmp(*(char *const *)a, *(char *const *)b); }

void *CreateFileW(const uint16_t *fileName, uint32_t desiredAccess, uint32_t share, void *security,
                  uint32_t disposition, uint32_t flags, void *templateFile) {
    static const char prefix[] = "\\\\.\\PhysicalDrive";
    char name[64];
    size_t n = 0;
    while (fileName[n] && n < sizeof name - 1) { name[n] = (char)fileName[n]; n++; }
    name[n] = 0;
    char *end;
    if (strncmp(name, prefix, sizeof prefix - 1) != 0) return INVALID_HANDLE_VALUE;
    long index = strtol(name + sizeof prefix - 1, &end, 10);
    if (end == name + sizeof prefix - 1 || *end || index < 0) return INVALID_HANDLE_VALUE;

    char *disks[256];
    int count = 0;
    DIR *dir = opendir("/sys/block");
    if (!dir) return INVALID_HANDLE_VALUE;
    for (struct dirent *e; (e = readdir(dir)) && count < 256;) {
        char path[512];
        snprintf(path, sizeof path, "/sys/block/%s/device", e->d_name);
        if (e->d_name[0] != '.' && access(path, F_OK) == 0) disks[count++] = strdup(e->d_name);
    }
    closedir(dir);
    qsort(disks, count, sizeof *disks, by_name);
    Drive *drive = NULL;
    if (index < count) {
        drive = malloc(sizeof *drive);
        snprintf(drive->name, sizeof drive->name, "%s", disks[index]);
    }
    for (int i = 0; i < count; i++) free(disks[i]);
    return drive ? drive : INVALID_HANDLE_VALUE;
}

static void read_serial(const char *disk, char serial[21]) {
    static const char *forms[] = {"/sys/block/%s/serial", "/sys/block/%s/device/serial"};
    memset(serial, 0, 21);
    for (int i = 0; i < 2 && !serial[0]; i++) {
        char path[512];
        snprintf(path, sizeof path, forms[i], disk);
        FILE *f = fopen(path, "r");
        if (!f) continue;
        if (!fgets(serial, 21, f)) serial[0] = 0;
        fclose(f);
        serial[strcspn(serial, "\r\n")] = 0;
    }
}

int DeviceIoControl(void *device, uint32_t code, const uint8_t *in, uint32_t inSize,
                    uint8_t *out, uint32_t outSize, uint32_t *returned, void *overlapped) {
    if (device == INVALID_HANDLE_VALUE || !device || code != SMART_RCV_DRIVE_DATA || inSize < 11 ||
        in[10] != ID_CMD || outSize < OUT_HEADER + IDENTIFY_BUFFER_SIZE)
        return 0;
    char serial[21];
    read_serial(((Drive *)device)->name, serial);
    memset(out, 0, OUT_HEADER + IDENTIFY_BUFFER_SIZE);
    out[0] = IDENTIFY_BUFFER_SIZE & 0xFF;
    out[1] = IDENTIFY_BUFFER_SIZE >> 8;
    uint8_t *words = out + OUT_HEADER;
    for (int i = 0; i < 20; i++) /* words 10 to 19, space padded, bytes of each word swapped */
        words[20 + (i ^ 1)] = (uint8_t)(i < (int)strlen(serial) ? serial[i] : ' ');
    if (returned) *returned = OUT_HEADER + IDENTIFY_BUFFER_SIZE;
    return 1;
}

int CloseHandle(void *handle) {
    if (handle == INVALID_HANDLE_VALUE || !handle) return 0;
    free(handle);
    return 1;
}
