/* Stand-in for Windows' kernel32 (the host, which these machines don't have): only the functions
 * that the project calls. SetDllDirectory takes the folder and answers success; the libraries are
 * found through the dllmap file. The CD drive is a device: CreateFileW opens, in its place, the raw
 * CD-DA disc image (2352-byte sectors, sector 0 first) that the environment variable
 * AUDIOCONVERTER_CD_IMAGE names, and DeviceIoControl serves its raw reads (IOCTL_CDROM_RAW_READ). */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>

#define IOCTL_CDROM_RAW_READ 0x0002403E
#define RAW_SECTOR_SIZE 2352
#define COOKED_SECTOR_SIZE 2048
#define INVALID_HANDLE_VALUE ((void *)(intptr_t)-1)

typedef struct
{
    int64_t DiskOffset;
    uint32_t SectorCount;
    int32_t TrackMode;
} RAW_READ_INFO;

int SetDllDirectory(const char *path)
{
    (void)path;
    return 1;
}

void *CreateFileW(const uint16_t *name, uint32_t access, uint32_t share, void *security, uint32_t disposition,
                  uint32_t flags, void *template_file)
{
    const char *image = getenv("AUDIOCONVERTER_CD_IMAGE");
    FILE *disc = image ? fopen(image, "rb") : NULL;
    (void)name, (void)access, (void)share, (void)security, (void)disposition, (void)flags, (void)template_file;
    return disc ? (void *)disc : INVALID_HANDLE_VALUE;
}

int DeviceIoControl(void *device, uint32_t code, void *in, uint32_t in_size, void *out, uint32_t out_size,
                    uint32_t *returned, void *overlapped)
{
    RAW_READ_INFO *info = in;
    (void)overlapped;
    if (code != IOCTL_CDROM_RAW_READ || in_size < sizeof *info || out_size < info->SectorCount * RAW_SECTOR_SIZE)
        return 0;
    if (fseek(device, info->DiskOffset / COOKED_SECTOR_SIZE * RAW_SECTOR_SIZE, SEEK_SET) != 0)
        return 0;
    *returned = (uint32_t)fread(out, 1, info->SectorCount * RAW_SECTOR_SIZE, device);
    return 1;
}

int CloseHandle(void *handle)
{
    return fclose(handle) == 0;
}
