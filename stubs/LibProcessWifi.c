/*
 * Stand-in for LibProcessWifi.dll, the camera maker's native image-link library (not to be had).
 * It reads the image link of the Wi-Fi camera stand-in: each frame is width and height as 32-bit
 * little-endian integers, then width*height*3 bytes of RGB, handed to the callback as
 * (pixels, length, width, height).
 */
#include <arpa/inet.h>
#include <pthread.h>
#include <stdint.h>
#include <stdlib.h>
#include <string.h>
#include <sys/socket.h>
#include <unistd.h>

typedef void (*GotFrame_Callback)(unsigned char *data, int length, int width, int height);

static GotFrame_Callback callback;
static int sock = -1;
static pthread_t reader;
static volatile int connected;
static volatile int paused;
static volatile int frame_count;
static volatile uint64_t byte_count;

int Init(GotFrame_Callback gotframe)
{
    callback = gotframe;
    return 1;
}

static int read_all(int s, void *buf, size_t n)
{
    size_t got = 0;
    while (got < n) {
        ssize_t r = recv(s, (char *)buf + got, n - got, 0);
        if (r <= 0)
            return 0;
        got += r;
        byte_count += r;
    }
    return 1;
}

static void *read_frames(void *arg)
{
    int s = (int)(intptr_t)arg;
    unsigned char *pixels = NULL;
    size_t capacity = 0;
    uint32_t header[2];
    while (read_all(s, header, sizeof header)) {
        size_t size = (size_t)header[0] * header[1] * 3;
        if (size > capacity) {
            free(pixels);
            pixels = malloc(size);
            capacity = size;
        }
        if (!pixels || !read_all(s, pixels, size))
            break;
        frame_count++;
        if (!paused && callback)
            callback(pixels, (int)size, (int)header[0], (int)header[1]);
    }
    free(pixels);
    connected = 0;
    return NULL;
}

int DisConnectServer(void)
{
    if (sock < 0)
        return 0;
    shutdown(sock, SHUT_RDWR);
    pthread_join(reader, NULL);
    close(sock);
    sock = -1;
    connected = 0;
    return 1;
}

int ConnectServer(const char *ip, int port)
{
    struct sockaddr_in addr;
    int s;
    DisConnectServer();
    memset(&addr, 0, sizeof addr);
    addr.sin_family = AF_INET;
    addr.sin_port = htons((uint16_t)port);
    if (inet_pton(AF_INET, ip, &addr.sin_addr) != 1)
        return -1;
    s = socket(AF_INET, SOCK_STREAM, 0);
    if (s < 0)
        return -1;
    if (connect(s, (struct sockaddr *)&addr, sizeof addr) != 0) {
        close(s);
        return -1;
    }
    sock = s;
    connected = 1;
    if (pthread_create(&reader, NULL, read_frames, (void *)(intptr_t)s) != 0) {
        close(s);
        sock = -1;
        connected = 0;
        return -1;
    }
    return 1;
}

int Close(void)
{
    DisConnectServer();
    callback = NULL;
    return 1;
}

int GetConnectStatus(void)
{
    return connected;
}

int GetDecodeFrameCount(void)
{
    return frame_count;
}

int PauseThePreview(int pause)
{
    paused = pause;
    return 1;
}

uint64_t GetRecvByteCount(void)
{
    return byte_count;
}
