/*
 * Stand-in for BHYF_CamCtl.dll, the camera maker's native camera-control library (a USB camera's
 * driver; not to be had). It serves one stand-in camera whose frames show a bright page on a dark
 * background, handed over in BGR order unless BHYF_Camctl_BGR2RGB(1) asks for RGB. Calls return
 * 1 on success and 0 on failure; the authorisation check always refuses.
 */
#include <pthread.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <unistd.h>

typedef int32_t (*GotFrameCallBack)(unsigned char *image, int32_t width, int32_t height, int32_t size);
typedef struct { int32_t type; void *window; GotFrameCallBack got_frame; } InitData;
typedef struct { uint16_t vid, pid; char name[512]; char path[512]; } DeviceData;
typedef struct { uint32_t width, height; uint16_t color_bits, media_format; } FrameParam;
typedef struct { int32_t min, max, step, def, cur, flag; } Property;

static const FrameParam resolutions[] = { { 1920, 1080, 24, 1 }, { 1280, 720, 24, 1 }, { 640, 480, 24, 2 }, { 320, 240, 24, 2 } };
#define RESOLUTION_COUNT (int)(sizeof resolutions / sizeof resolutions[0])

static Property video_props[10], camera_props[7];
static GotFrameCallBack callback;
static int to_rgb, code;
static pthread_t previewer;
static volatile int previewing;
static unsigned char *latest;
static int latest_width, latest_height, latest_size;
static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;

int32_t BHYF_Camctl_Init(InitData *data)
{
    Property video = { 0, 255, 1, 128, 128, 2 }, camera = { -10, 10, 1, 0, 0, 2 };
    callback = data ? data->got_frame : NULL;
    for (int i = 0; i < 10; i++)
        video_props[i] = video;
    for (int i = 0; i < 7; i++)
        camera_props[i] = camera;
    return 1;
}

int32_t BHYF_Camctl_GetDeviceList(DeviceData *devices, int32_t max)
{
    if (max < 1)
        return 0;
    memset(devices, 0, sizeof *devices);
    devices->vid = 0x1234;
    devices->pid = 0x5678;
    snprintf(devices->name, sizeof devices->name, "USB Document Camera");
    snprintf(devices->path, sizeof devices->path, "usb#vid_1234&pid_5678#0");
    return 1;
}

int32_t BHYF_Camctl_GetAuthorizationStatus(void)
{
    return 0;
}

int32_t BHYF_Camctl_GetResolutionList(int32_t camera, FrameParam *list, int32_t max)
{
    int count = 0;
    for (; camera == 0 && count < RESOLUTION_COUNT && count < max; count++)
        list[count] = resolutions[count];
    return count;
}

static void *preview(void *arg)
{
    const FrameParam *res = arg;
    int width = res->width, height = res->height, size = width * height * 3;
    unsigned char *frame = malloc(size);
    for (int y = 0; y < height; y++) {
        for (int x = 0; x < width; x++) {
            int page = x >= width / 4 && x < width * 3 / 4 && y >= height / 4 && y < height * 3 / 4;
            unsigned char r = page ? 240 : 20, g = page ? 230 : 20, b = page ? 220 : 30;
            unsigned char *px = frame + ((size_t)y * width + x) * 3;
            px[0] = to_rgb ? r : b;
            px[1] = g;
            px[2] = to_rgb ? b : r;
        }
    }
    while (previewing) {
        pthread_mutex_lock(&lock);
        latest = realloc(latest, size);
        memcpy(latest, frame, size);
        latest_width = width;
        latest_height = height;
        latest_size = size;
        pthread_mutex_unlock(&lock);
        if (callback)
            callback(frame, width, height, size);
        usleep(100000);
    }
    free(frame);
    return NULL;
}

int32_t BHYF_Camctl_StopPreview(void)
{
    if (!previewing)
        return 0;
    previewing = 0;
    pthread_join(previewer, NULL);
    return 1;
}

int32_t BHYF_Camctl_StartPreview(int32_t camera, int32_t resolution)
{
    if (camera != 0 || resolution < 0 || resolution >= RESOLUTION_COUNT)
        return 0;
    BHYF_Camctl_StopPreview();
    previewing = 1;
    if (pthread_create(&previewer, NULL, preview, (void *)&resolutions[resolution]) != 0) {
        previewing = 0;
        return 0;
    }
    return 1;
}

int32_t BHYF_Camctl_QueryFrame(unsigned char *buffer, int32_t *width, int32_t *height, int32_t *size)
{
    int found;
    pthread_mutex_lock(&lock);
    found = latest_size > 0;
    if (found) {
        memcpy(buffer, latest, latest_size);
        *width = latest_width;
        *height = latest_height;
        *size = latest_size;
    }
    pthread_mutex_unlock(&lock);
    return found;
}

static int get_prop(Property *props, int count, int which, Property *out)
{
    if (which < 0 || which >= count)
        return 0;
    *out = props[which];
    return 1;
}

static int set_prop(Property *props, int count, int which, const Property *in)
{
    if (which < 0 || which >= count || in->cur < props[which].min || in->cur > props[which].max)
        return 0;
    props[which].cur = in->cur;
    props[which].flag = in->flag;
    return 1;
}

int32_t BHYF_Camctl_GetVideoProp(int32_t prop, Property *value) { return get_prop(video_props, 10, prop, value); }
int32_t BHYF_Camctl_SetVideoProp(int32_t prop, Property *value) { return set_prop(video_props, 10, prop, value); }
int32_t BHYF_Camctl_GetCameraProp(int32_t prop, Property *value) { return get_prop(camera_props, 7, prop, value); }
int32_t BHYF_Camctl_SetCameraProp(int32_t prop, Property *value) { return set_prop(camera_props, 7, prop, value); }

int32_t BHYF_Camctl_Dispose(void)
{
    BHYF_Camctl_StopPreview();
    callback = NULL;
    pthread_mutex_lock(&lock);
    free(latest);
    latest = NULL;
    latest_size = 0;
    pthread_mutex_unlock(&lock);
    return 1;
}

int32_t BHYF_Camctl_BGR2RGB(int32_t change)
{
    to_rgb = change;
    return 1;
}

int32_t BHYF_Camctl_SetCode(int32_t value)
{
    code = value;
    return 1;
}

short BHYF_Camctl_AutoAddStrote(int width, int height, int size, unsigned char *src, unsigned char *dst)
{
    memcpy(dst, src, size);
    return 1;
}

int BHYF_Camctl_RGB2BGR_Data(int width, int height, int size, unsigned char *buffer)
{
    for (int i = 0; i + 2 < size; i += 3) {
        unsigned char first = buffer[i];
        buffer[i] = buffer[i + 2];
        buffer[i + 2] = first;
    }
    return 1;
}
