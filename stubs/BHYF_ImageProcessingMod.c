/*
 * Stand-in for BHYF_ImageProcessingMod.dll, the camera maker's native image-processing library
 * (not to be had). The page is the box of bright pixels (every channel above 128). Its corners are
 * written as Left = upper left, Up = upper right, Right = lower right, Down = lower left.
 */
#include <string.h>

typedef struct { unsigned char *data; int width; int height; } SImage;
typedef struct { int left_x, left_y, right_x, right_y, up_x, up_y, down_x, down_y; } SPoint;
typedef struct { int x; int y; } SinglePoint;

static void set_box(SPoint *p, int x0, int y0, int x1, int y1)
{
    p->left_x = x0; p->left_y = y0;
    p->up_x = x1; p->up_y = y0;
    p->right_x = x1; p->right_y = y1;
    p->down_x = x0; p->down_y = y1;
}

static int find_page(SImage img, SPoint *p)
{
    int x0 = img.width, y0 = img.height, x1 = -1, y1 = -1;
    for (int y = 0; y < img.height; y++) {
        for (int x = 0; x < img.width; x++) {
            unsigned char *px = img.data + ((size_t)y * img.width + x) * 3;
            if (px[0] > 128 && px[1] > 128 && px[2] > 128) {
                if (x < x0) x0 = x;
                if (x > x1) x1 = x;
                if (y < y0) y0 = y;
                if (y > y1) y1 = y;
            }
        }
    }
    if (x1 < 0)
        return 0;
    set_box(p, x0, y0, x1, y1);
    return 1;
}

static int crop(SImage img, const SPoint *p, SImage *out)
{
    int width = p->right_x - p->left_x + 1, height = p->right_y - p->left_y + 1;
    if (width <= 0 || height <= 0 || p->left_x < 0 || p->left_y < 0 || p->right_x >= img.width || p->right_y >= img.height)
        return 0;
    for (int y = 0; y < height; y++)
        memcpy(out->data + (size_t)y * width * 3, img.data + ((size_t)(p->left_y + y) * img.width + p->left_x) * 3, (size_t)width * 3);
    out->width = width;
    out->height = height;
    return 1;
}

static int copy_image(SImage img, SImage *out)
{
    memcpy(out->data, img.data, (size_t)img.width * img.height * 3);
    out->width = img.width;
    out->height = img.height;
    return 1;
}

int BHYF_GetRectCornerPoint(SImage img, SPoint *corners, int roi_image_types)
{
    return find_page(img, corners);
}

int BHYF_CutRequestedROI(SImage img, SImage *roi, SPoint *corners, SinglePoint left_up, SinglePoint right_down, int remove_black_edge)
{
    return crop(img, corners, roi);
}

short BHYF_MulticolorOptimizeImage(SImage img, SImage *roi, SinglePoint left_up, SinglePoint right_down)
{
    return (short)copy_image(img, roi);
}

int BHYF_GetBookCornerPoint(SImage img, SPoint *big, SPoint *next)
{
    SPoint page;
    if (!find_page(img, &page))
        return 0;
    int middle = (page.left_x + page.right_x) / 2;
    set_box(big, page.left_x, page.left_y, middle, page.right_y);
    set_box(next, middle + 1, page.left_y, page.right_x, page.right_y);
    return 1;
}

int BHYF_GetSplitBook(SImage img, SImage *big_roi, SImage *next_roi, SPoint *big, SPoint *next)
{
    return crop(img, big, big_roi) && crop(img, next, next_roi);
}

int BHYF_OptimizeBook(SImage img, SImage *roi, int is_calibrate, int is_optimize)
{
    return copy_image(img, roi);
}
