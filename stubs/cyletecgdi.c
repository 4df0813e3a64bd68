/*
 * Stand-in for five Windows metafile calls, for machines without gdi32.dll and
 * a full gdiplus.dll (Mono on Linux with libgdiplus). IT RENDERS NOTHING: the
 * metafile it yields holds only its header and its end record, so a picture
 * that CyleTec writes through it is an empty frame of the image's real size.
 *
 * Exports CreateEnhMetaFile, CloseEnhMetaFile, GetEnhMetaFileBits,
 * DeleteEnhMetaFile and GdipEmfToWmfBits, as CyleTec declares them
 * (src/CyleTecReport/CyleTec.Core.cs).
 * CyleTec.dll.config maps gdi32.dll and gdiplus.dll to this library for the
 * CyleTec assembly only.
 *
 * The device context that CreateEnhMetaFile returns is a libgdiplus graphics
 * on a 1x1 bitmap of its own: libgdiplus's GdipCreateFromHDC (behind
 * Graphics.FromHdc) takes an HDC to be such a graphics, so Graphics.FromHdc
 * works on it and what is drawn there goes nowhere. The metafile's bounds and
 * frame are the rectangle the caller gives, or else the size and resolution
 * of the reference device (CyleTec passes the HDC of a graphics on the image).
 *
 * DeleteEnhMetaFile frees a metafile handle and the bitmap kept with it.
 *
 * Build: gcc -shared -fPIC -O2 -o libcyletecgdi.so cyletecgdi.c -lgdiplus -lpthread
 */
#include <stdint.h>
#include <stdlib.h>
#include <string.h>
#include <pthread.h>

typedef int GpStatus;
typedef struct { float X, Y, Width, Height; } GpRectF;
typedef struct { int32_t left, top, right, bottom; } RECTL;

/* libgdiplus */
GpStatus GdipCreateBitmapFromScan0(int width, int height, int stride, int format, unsigned char *scan0, void **bitmap);
GpStatus GdipGetImageGraphicsContext(void *image, void **graphics);
GpStatus GdipCreateFromHDC(void *hdc, void **graphics);
GpStatus GdipDeleteGraphics(void *graphics);
GpStatus GdipDisposeImage(void *image);
GpStatus GdipGetVisibleClipBounds(void *graphics, GpRectF *rect);
GpStatus GdipGetDpiX(void *graphics, float *dpi);
GpStatus GdipGetDpiY(void *graphics, float *dpi);

#define PixelFormat32bppARGB 0x0026200A
#define EMF_MAGIC 0x43544D46u
#define EMR_HEADER 1
#define EMR_EOF 14
#define HEADER_SIZE 108
#define EOF_SIZE 20
#define EMF_SIZE (HEADER_SIZE + EOF_SIZE)
#define WMF_SIZE 52

typedef struct emf {
	uint32_t magic;
	void *bitmap;            /* the 1x1 bitmap behind the device context; kept with the metafile */
	unsigned char bits[EMF_SIZE];
} emf;

typedef struct dc {
	void *graphics;          /* the HDC */
	emf *meta;
	struct dc *next;
} dc;

static dc *open_dcs;
static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;

static void put16(unsigned char *p, uint32_t v) { p[0] = v & 0xFF; p[1] = (v >> 8) & 0xFF; }
static void put32(unsigned char *p, uint32_t v) { put16(p, v & 0xFFFF); put16(p + 2, v >> 16); }
static void putrect(unsigned char *p, RECTL r) { put32(p, r.left); put32(p + 4, r.top); put32(p + 8, r.right); put32(p + 12, r.bottom); }
static int32_t rnd(double v) { return (int32_t)(v < 0 ? v - 0.5 : v + 0.5); }
static int32_t get32(const unsigned char *p) { return (int32_t)(p[0] | (p[1] << 8) | (p[2] << 16) | ((uint32_t)p[3] << 24)); }

/* the header of an empty enhanced metafile; frame in .01 mm, bounds in device pixels */
static void write_emf(unsigned char *b, RECTL bounds, RECTL frame, double dpix, double dpiy)
{
	unsigned char *e = b + HEADER_SIZE;
	memset(b, 0, EMF_SIZE);
	put32(b, EMR_HEADER);
	put32(b + 4, HEADER_SIZE);
	putrect(b + 8, bounds);
	putrect(b + 24, frame);
	put32(b + 40, 0x464D4520);      /* " EMF" */
	put32(b + 44, 0x00010000);      /* version */
	put32(b + 48, EMF_SIZE);        /* bytes */
	put32(b + 52, 2);               /* records */
	put16(b + 56, 1);               /* handles: the reserved one */
	/* description none (60, 64), palette none (68) */
	/* reference device: an A4 page at the reference resolution */
	put32(b + 72, rnd(210 / 25.4 * dpix));
	put32(b + 76, rnd(297 / 25.4 * dpiy));
	put32(b + 80, 210);
	put32(b + 84, 297);
	/* pixel format none (88, 92), not OpenGL (96) */
	put32(b + 100, 210000);
	put32(b + 104, 297000);
	put32(e, EMR_EOF);
	put32(e + 4, EOF_SIZE);
	put32(e + 8, 0);                /* palette entries */
	put32(e + 12, 16);              /* offset of the (empty) palette */
	put32(e + 16, EOF_SIZE);
}

void *CreateEnhMetaFile(void *hdcRef, const char *fileName, const RECTL *rect, const char *description)
{
	double dpix = 96, dpiy = 96, w = 0, h = 0;
	RECTL bounds, frame;
	void *ref = NULL, *bitmap = NULL, *graphics = NULL;
	emf *meta;
	dc *d;
	(void)description;

	if (fileName)
		return NULL;            /* only memory metafiles are stood in for */
	if (hdcRef && GdipCreateFromHDC(hdcRef, &ref) == 0) {
		GpRectF r;
		float f;
		if (GdipGetDpiX(ref, &f) == 0 && f > 0) dpix = f;
		if (GdipGetDpiY(ref, &f) == 0 && f > 0) dpiy = f;
		if (GdipGetVisibleClipBounds(ref, &r) == 0) { w = r.Width; h = r.Height; }
		GdipDeleteGraphics(ref);
	}
	if (rect) {
		frame = *rect;
		bounds.left = rnd(rect->left * dpix / 2540);
		bounds.top = rnd(rect->top * dpiy / 2540);
		bounds.right = rnd(rect->right * dpix / 2540);
		bounds.bottom = rnd(rect->bottom * dpiy / 2540);
	} else {
		bounds.left = bounds.top = 0;
		bounds.right = rnd(w) - 1;
		bounds.bottom = rnd(h) - 1;
		frame.left = frame.top = 0;
		frame.right = rnd(w * 2540 / dpix) - 1;
		frame.bottom = rnd(h * 2540 / dpiy) - 1;
	}

	if (GdipCreateBitmapFromScan0(1, 1, 0, PixelFormat32bppARGB, NULL, &bitmap) != 0)
		return NULL;
	if (GdipGetImageGraphicsContext(bitmap, &graphics) != 0)
		return NULL;
	meta = calloc(1, sizeof(emf));
	d = calloc(1, sizeof(dc));
	if (!meta || !d) {
		free(meta);
		free(d);
		GdipDeleteGraphics(graphics);
		return NULL;
	}
	meta->magic = EMF_MAGIC;
	meta->bitmap = bitmap;
	write_emf(meta->bits, bounds, frame, dpix, dpiy);
	d->graphics = graphics;
	d->meta = meta;
	pthread_mutex_lock(&lock);
	d->next = open_dcs;
	open_dcs = d;
	pthread_mutex_unlock(&lock);
	return graphics;
}

void *CloseEnhMetaFile(void *hdc)
{
	dc **p, *d = NULL;
	emf *meta;

	pthread_mutex_lock(&lock);
	for (p = &open_dcs; *p; p = &(*p)->next) {
		if ((*p)->graphics == hdc) {
			d = *p;
			*p = d->next;
			break;
		}
	}
	pthread_mutex_unlock(&lock);
	if (!d)
		return NULL;
	meta = d->meta;
	GdipDeleteGraphics(d->graphics);
	free(d);
	return meta;
}

static const emf *valid(const void *h)
{
	const emf *m = h;
	return m && m->magic == EMF_MAGIC ? m : NULL;
}

uint32_t GetEnhMetaFileBits(void *hemf, uint32_t size, unsigned char *buffer)
{
	const emf *m = valid(hemf);
	if (!m)
		return 0;
	if (!buffer)
		return EMF_SIZE;
	if (size < EMF_SIZE)
		return 0;
	memcpy(buffer, m->bits, EMF_SIZE);
	return EMF_SIZE;
}

int DeleteEnhMetaFile(void *hemf)
{
	emf *m = (emf *)valid(hemf);
	if (!m)
		return 0;
	m->magic = 0;
	GdipDisposeImage(m->bitmap);
	free(m);
	return 1;
}

/* a plain (not placeable) Windows metafile: map mode, window origin and extent (the
   metafile's bounds), end; flags are not looked at */
uint32_t GdipEmfToWmfBits(void *hemf, uint32_t size, unsigned char *buffer, uint32_t mapMode, int32_t flags)
{
	const emf *m = valid(hemf);
	unsigned char *b = buffer;
	int32_t l, t, r, bo;
	(void)flags;
	if (!m)
		return 0;
	if (!buffer)
		return WMF_SIZE;
	if (size < WMF_SIZE)
		return 0;
	l = get32(m->bits + 8);
	t = get32(m->bits + 12);
	r = get32(m->bits + 16);
	bo = get32(m->bits + 20);
	memset(b, 0, WMF_SIZE);
	put16(b, 1);                    /* in memory */
	put16(b + 2, 9);                /* header words */
	put16(b + 4, 0x0300);
	put32(b + 6, WMF_SIZE / 2);     /* size in words */
	put16(b + 10, 0);               /* objects */
	put32(b + 12, 5);               /* largest record in words */
	put16(b + 16, 0);
	b += 18;
	put32(b, 4); put16(b + 4, 0x0103); put16(b + 6, mapMode);                  /* META_SETMAPMODE */
	b += 8;
	put32(b, 5); put16(b + 4, 0x020B); put16(b + 6, t); put16(b + 8, l);        /* META_SETWINDOWORG */
	b += 10;
	put32(b, 5); put16(b + 4, 0x020C); put16(b + 6, bo - t + 1); put16(b + 8, r - l + 1); /* META_SETWINDOWEXT */
	b += 10;
	put32(b, 3); put16(b + 4, 0x0000);                                         /* META_EOF */
	return WMF_SIZE;
}
