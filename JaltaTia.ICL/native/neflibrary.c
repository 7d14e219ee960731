/*
 * JaltaTia.NEFLibrary: reads Nikon NEF raw pictures for ImageFormatNEF (ICL), over libraw.
 *
 * Status codes are those NEFException.FormatMessage names: 0 no error, 1 initialisation method not
 * called, 4 out of memory, 5 operation not supported, 6 invalid parameter, 8 bug in NEF library,
 * 9 file IO error, 11 user cancelation, 12 unknown error.
 *
 * A session decodes its file when it opens. NEF_Load writes the picture as stored (not yet turned
 * upright) into the caller's buffer: height rows of B, G, R bytes, each row bufferSize / height
 * bytes apart, as a locked 24bpp GDI+ bitmap holds them. The orientation it hands back is the EXIF
 * orientation (1 to 8), which ImageFormatNEF.Load's switch turns upright.
 */
#include <stdlib.h>
#include <string.h>
#include <pthread.h>
#include <libraw/libraw.h>

#define NEF_OK 0
#define NEF_NOTINITIALISED 1
#define NEF_OUTOFMEMORY 4
#define NEF_NOTSUPPORTED 5
#define NEF_INVALIDPARAMETER 6
#define NEF_APPLICATIONERROR 8
#define NEF_FILEIO 9
#define NEF_CANCELLED 11
#define NEF_UNKNOWN 12

typedef struct
{
	libraw_processed_image_t *image;
	int orientation;
} nef_session;

static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;
static int initialised = 0;
static nef_session **sessions = NULL;
static unsigned int sessionCount = 0;

/* libraw's flip (bit 4 transpose, then bit 2 mirror rows, bit 1 mirror columns) to the
   EXIF orientation that shows the picture the same way. */
static const int orientationOfFlip[8] = { 1, 2, 4, 3, 5, 8, 6, 7 };

static int nef_status(int librawError)
{
	switch (librawError)
	{
	case LIBRAW_SUCCESS: return NEF_OK;
	case LIBRAW_FILE_UNSUPPORTED:
	case LIBRAW_NOT_IMPLEMENTED: return NEF_NOTSUPPORTED;
	case LIBRAW_UNSUFFICIENT_MEMORY:
	case LIBRAW_MEMPOOL_OVERFLOW:
	case LIBRAW_TOO_BIG: return NEF_OUTOFMEMORY;
	case LIBRAW_DATA_ERROR:
	case LIBRAW_IO_ERROR:
	case LIBRAW_INPUT_CLOSED: return NEF_FILEIO;
	case LIBRAW_CANCELLED_BY_CALLBACK: return NEF_CANCELLED;
	case LIBRAW_REQUEST_FOR_NONEXISTENT_IMAGE:
	case LIBRAW_OUT_OF_ORDER_CALL: return NEF_APPLICATIONERROR;
	}
	return NEF_UNKNOWN;
}

/* Called with the lock held; NULL for an id that names no open session. */
static nef_session *nef_find(unsigned int sessionId)
{
	if (sessionId == 0 || sessionId > sessionCount)
		return NULL;
	return sessions[sessionId - 1];
}

static void nef_free(nef_session *s)
{
	if (s->image != NULL)
		libraw_dcraw_clear_mem(s->image);
	free(s);
}

/* libdir and tempFilePath are not needed: libraw is linked in and decodes in memory. */
int NEF_OneTimeInit(const char *libdir, const char *tempFilePath, const char *key)
{
	pthread_mutex_lock(&lock);
	initialised = 1;
	pthread_mutex_unlock(&lock);
	return NEF_OK;
}

int NEF_OneTimeDispose(void)
{
	unsigned int i;
	pthread_mutex_lock(&lock);
	for (i = 0; i < sessionCount; i++)
		if (sessions[i] != NULL)
			nef_free(sessions[i]);
	free(sessions);
	sessions = NULL;
	sessionCount = 0;
	initialised = 0;
	pthread_mutex_unlock(&lock);
	return NEF_OK;
}

int NEF_OpenSession(const char *filename, unsigned int *sessionId)
{
	libraw_data_t *raw;
	nef_session *s, **grown;
	unsigned int i;
	int error;

	if (!initialised)
		return NEF_NOTINITIALISED;
	if (filename == NULL || sessionId == NULL)
		return NEF_INVALIDPARAMETER;

	raw = libraw_init(0);
	s = calloc(1, sizeof(nef_session));
	if (raw == NULL || s == NULL)
	{
		if (raw != NULL)
			libraw_close(raw);
		free(s);
		return NEF_OUTOFMEMORY;
	}
	error = libraw_open_file(raw, filename);
	if (error == LIBRAW_SUCCESS)
	{
		s->orientation = orientationOfFlip[raw->sizes.flip & 7];
		/* the picture is turned upright by the caller, so libraw keeps it as stored */
		raw->params.user_flip = 0;
		raw->params.use_camera_wb = 1;
		error = libraw_unpack(raw);
	}
	if (error == LIBRAW_SUCCESS)
		error = libraw_dcraw_process(raw);
	if (error == LIBRAW_SUCCESS)
		s->image = libraw_dcraw_make_mem_image(raw, &error);
	libraw_close(raw);
	if (error != LIBRAW_SUCCESS || s->image == NULL)
	{
		nef_free(s);
		return error != LIBRAW_SUCCESS ? nef_status(error) : NEF_UNKNOWN;
	}
	if (s->image->type != LIBRAW_IMAGE_BITMAP || s->image->colors != 3 || s->image->bits != 8)
	{
		nef_free(s);
		return NEF_NOTSUPPORTED;
	}

	pthread_mutex_lock(&lock);
	for (i = 0; i < sessionCount && sessions[i] != NULL; i++)
		;
	if (i == sessionCount)
	{
		grown = realloc(sessions, (sessionCount + 1) * sizeof(nef_session *));
		if (grown == NULL)
		{
			pthread_mutex_unlock(&lock);
			nef_free(s);
			return NEF_OUTOFMEMORY;
		}
		sessions = grown;
		sessionCount++;
	}
	sessions[i] = s;
	*sessionId = i + 1;
	pthread_mutex_unlock(&lock);
	return NEF_OK;
}

int NEF_GetImageInfo(unsigned int sessionId, unsigned int *width, unsigned int *height)
{
	nef_session *s;
	int result = NEF_OK;

	if (width == NULL || height == NULL)
		return NEF_INVALIDPARAMETER;
	pthread_mutex_lock(&lock);
	s = nef_find(sessionId);
	if (s == NULL)
		result = initialised ? NEF_INVALIDPARAMETER : NEF_NOTINITIALISED;
	else
	{
		*width = s->image->width;
		*height = s->image->height;
	}
	pthread_mutex_unlock(&lock);
	return result;
}

int NEF_Load(unsigned int sessionId, unsigned char *outputData, int outputDataSize, int *orientation)
{
	nef_session *s;
	const unsigned char *from;
	unsigned char *to;
	int stride, x, y;
	int result = NEF_OK;

	if (outputData == NULL || orientation == NULL)
		return NEF_INVALIDPARAMETER;
	pthread_mutex_lock(&lock);
	s = nef_find(sessionId);
	if (s == NULL)
		result = initialised ? NEF_INVALIDPARAMETER : NEF_NOTINITIALISED;
	else if ((stride = outputDataSize / s->image->height) < s->image->width * 3)
		result = NEF_INVALIDPARAMETER;
	else
	{
		for (y = 0; y < s->image->height; y++)
		{
			from = s->image->data + (size_t)y * s->image->width * 3;
			to = outputData + (size_t)y * stride;
			for (x = 0; x < s->image->width; x++, from += 3, to += 3)
			{
				to[0] = from[2];
				to[1] = from[1];
				to[2] = from[0];
			}
		}
		*orientation = s->orientation;
	}
	pthread_mutex_unlock(&lock);
	return result;
}

int NEF_CloseSession(unsigned int sessionId)
{
	nef_session *s;
	int result = NEF_OK;

	pthread_mutex_lock(&lock);
	s = nef_find(sessionId);
	if (s == NULL)
		result = initialised ? NEF_INVALIDPARAMETER : NEF_NOTINITIALISED;
	else
	{
		nef_free(s);
		sessions[sessionId - 1] = NULL;
	}
	pthread_mutex_unlock(&lock);
	return result;
}
