/*
 * Stand-in for LibProcess.dll, the camera maker's USB-camera SDK (a device; not to be had).
 * Its cameras and their button presses come from the text file that LIBPROCESS_CAMERAS names,
 * read again at each call; camera n is the n-th "camera" line, counting from 0:
 *   camera <VID> <PID> <BCD> <formats> <name>     hex numbers; formats such as MJPG,YUY2 or RGB24
 *   press <camera n> <code>                       one button press, returned once
 * The authorisation check always refuses.
 */
#include <pthread.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

typedef struct {
    uint16_t vid, pid, bcd, type;
    char port[8];
    char name[512];
    char path[512];
} DeviceData;

typedef struct {
    uint32_t width, height;
    uint16_t color_bits, media_format;
    int64_t frame_rates[16];
    uint16_t frame_rate_size, reserved;
} ResParam;

typedef struct {
    unsigned vid, pid, bcd;
    char formats[64];
    char name[512];
} Camera;

#define MAX_CAMERAS 16
#define MAX_PRESSES 1024

static Camera cameras[MAX_CAMERAS];
static int camera_count;
static int press_camera[MAX_PRESSES], press_code[MAX_PRESSES], press_count;
static char taken[MAX_PRESSES];
static char loaded_from[1024];
static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;

/* Reads the file; a new file starts the presses afresh. */
static void load(void)
{
    const char *file = getenv("LIBPROCESS_CAMERAS");
    char line[1024];
    FILE *f;
    camera_count = press_count = 0;
    if (!file || !(f = fopen(file, "r")))
        return;
    if (strcmp(file, loaded_from) != 0) {
        snprintf(loaded_from, sizeof loaded_from, "%s", file);
        memset(taken, 0, sizeof taken);
    }
    while (fgets(line, sizeof line, f)) {
        Camera *c = &cameras[camera_count];
        line[strcspn(line, "\r\n")] = 0;
        if (camera_count < MAX_CAMERAS && sscanf(line, "camera %x %x %x %63s %511[^\n]", &c->vid, &c->pid, &c->bcd, c->formats, c->name) == 5)
            camera_count++;
        else if (press_count < MAX_PRESSES && sscanf(line, "press %d %d", &press_camera[press_count], &press_code[press_count]) == 2)
            press_count++;
    }
    fclose(f);
}

/* The camera a record stands for, from the path GetDeviceList wrote; -1 when there is none. */
static int find(const DeviceData *d)
{
    int n;
    load();
    if (sscanf(d->path, "camera%d", &n) != 1 || n < 0 || n >= camera_count)
        return -1;
    return n;
}

int MySPHCam_Init(void)
{
    return 1;
}

uint16_t MySPHCam_GetDeviceList(DeviceData *buffer, uint16_t max)
{
    int i;
    pthread_mutex_lock(&lock);
    load();
    for (i = 0; i < camera_count && i < max; i++) {
        memset(&buffer[i], 0, sizeof buffer[i]);
        buffer[i].vid = cameras[i].vid;
        buffer[i].pid = cameras[i].pid;
        buffer[i].bcd = cameras[i].bcd;
        snprintf(buffer[i].port, sizeof buffer[i].port, "USB");
        snprintf(buffer[i].name, sizeof buffer[i].name, "%s", cameras[i].name);
        snprintf(buffer[i].path, sizeof buffer[i].path, "camera%d", i);
    }
    pthread_mutex_unlock(&lock);
    return (uint16_t)i;
}

int MySPHCam_OpenDeviceEx(DeviceData *device)
{
    pthread_mutex_lock(&lock);
    int found = find(device) >= 0;
    pthread_mutex_unlock(&lock);
    return found;
}

int MySPHCam_CloseDevice(DeviceData *device)
{
    return MySPHCam_OpenDeviceEx(device);
}

/* One 1920x1080 entry for each preview format the file lists. */
uint16_t MySPHCam_GetResolutionList(DeviceData *device, ResParam *buffer, uint16_t max, uint16_t res_type)
{
    static const char *names[] = { "RGB24", "MJPG", "YUY2" };
    int count = 0;
    pthread_mutex_lock(&lock);
    int n = find(device);
    for (int format = 0; n >= 0 && format < 3 && count < max; format++) {
        if (!strstr(cameras[n].formats, names[format]))
            continue;
        memset(&buffer[count], 0, sizeof buffer[count]);
        buffer[count].width = 1920;
        buffer[count].height = 1080;
        buffer[count].color_bits = 24;
        buffer[count].media_format = (uint16_t)format;
        buffer[count].frame_rates[0] = 30;
        buffer[count].frame_rate_size = 1;
        count++;
    }
    pthread_mutex_unlock(&lock);
    return (uint16_t)count;
}

/* The next press of this camera not yet returned, or 0. */
int MySPHCam_SPHCam_CheckButtonState(DeviceData *device)
{
    int code = 0;
    pthread_mutex_lock(&lock);
    int n = find(device);
    for (int i = 0; n >= 0 && i < press_count; i++) {
        if (press_camera[i] == n && !taken[i]) {
            code = press_code[i];
            taken[i] = 1;
            break;
        }
    }
    pthread_mutex_unlock(&lock);
    return code;
}

int MySPHCam_CheckCameraDeviceLegal(DeviceData *device)
{
    return 0;
}
