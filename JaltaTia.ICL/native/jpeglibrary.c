/*
 * JaltaTia.JPEGLibrary: the native JPEG writer and quality reader that ImageFormatJPEG imports,
 * over libjpeg.
 *   JPEG_Save           writes a 24-bit B,G,R buffer (GDI+ row layout) as a JPEG file.
 *   GetJpegQuality      estimates the quality a JPEG file was saved at from its quantisation tables.
 *   StopReadJPEGQuality stops a GetJpegQuality that is running.
 * Return codes are the JpegError values of ICL.
 */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <setjmp.h>
#include <jpeglib.h>

#define JPEGERROR_SUCCESS         0
#define JPEGERROR_COULDNOTREADRGB 2
#define JPEGERROR_COULDNOTWRITE   3
#define JPEGERROR_OUTOFMEMORY     4
#define JPEGERROR_INVALIDFORMAT   5
#define JPEGERROR_UNKNOWN         6

static volatile int stopRead = 0;

struct error_mgr {
	struct jpeg_error_mgr pub;
	jmp_buf jump;
};

static void on_error(j_common_ptr cinfo)
{
	longjmp(((struct error_mgr *)cinfo->err)->jump, 1);
}

static void on_message(j_common_ptr cinfo)
{
	(void)cinfo;
}

/* Callers name files the Windows way, with backslashes; here the separator is '/'. */
static FILE *open_file(const char *path, const char *mode)
{
	char name[4096];
	size_t i;
	for (i = 0; path[i] != 0 && i < sizeof(name) - 1; i++)
		name[i] = path[i] == '\\' ? '/' : path[i];
	name[i] = 0;
	return fopen(name, mode);
}

int JPEG_Save(unsigned char *inputData, int inputDataSize, int width, int height, int stride,
	const char *outputJpeg, int quality, int imageDPI, int writeHeaderInfo, const char *key)
{
	struct jpeg_compress_struct cinfo;
	struct error_mgr jerr;
	unsigned char *row;
	FILE *out;
	int x;
	(void)key;

	if (inputData == NULL || width <= 0 || height <= 0 || stride < width * 3 || inputDataSize < stride * height)
		return JPEGERROR_COULDNOTREADRGB;
	out = open_file(outputJpeg, "wb");
	if (out == NULL)
		return JPEGERROR_COULDNOTWRITE;
	row = malloc((size_t)width * 3);
	if (row == NULL) {
		fclose(out);
		return JPEGERROR_OUTOFMEMORY;
	}

	cinfo.err = jpeg_std_error(&jerr.pub);
	jerr.pub.error_exit = on_error;
	jerr.pub.output_message = on_message;
	if (setjmp(jerr.jump)) {
		jpeg_destroy_compress(&cinfo);
		free(row);
		fclose(out);
		return JPEGERROR_COULDNOTWRITE;
	}
	jpeg_create_compress(&cinfo);
	jpeg_stdio_dest(&cinfo, out);
	cinfo.image_width = width;
	cinfo.image_height = height;
	cinfo.input_components = 3;
	cinfo.in_color_space = JCS_RGB;
	jpeg_set_defaults(&cinfo);
	jpeg_set_quality(&cinfo, quality, TRUE);
	cinfo.optimize_coding = TRUE;
	if (imageDPI > 0) {
		cinfo.density_unit = 1;
		cinfo.X_density = (UINT16)imageDPI;
		cinfo.Y_density = (UINT16)imageDPI;
	}
	jpeg_start_compress(&cinfo, TRUE);
	if (writeHeaderInfo) {
		char comment[32];
		int n = snprintf(comment, sizeof(comment), "Quality=%d", quality);
		jpeg_write_marker(&cinfo, JPEG_COM, (const JOCTET *)comment, (unsigned int)n);
	}
	while (cinfo.next_scanline < cinfo.image_height) {
		const unsigned char *src = inputData + (size_t)cinfo.next_scanline * stride;
		for (x = 0; x < width; x++) {
			row[x * 3] = src[x * 3 + 2];
			row[x * 3 + 1] = src[x * 3 + 1];
			row[x * 3 + 2] = src[x * 3];
		}
		jpeg_write_scanlines(&cinfo, &row, 1);
	}
	jpeg_finish_compress(&cinfo);
	jpeg_destroy_compress(&cinfo);
	free(row);
	if (fclose(out) != 0)
		return JPEGERROR_COULDNOTWRITE;
	return JPEGERROR_SUCCESS;
}

/* The luminance table of the JPEG standard (Annex K), which quality scaling starts from. */
static const unsigned int std_luminance[DCTSIZE2] = {
	16, 11, 10, 16, 24, 40, 51, 61, 12, 12, 14, 19, 26, 58, 60, 55,
	14, 13, 16, 24, 40, 57, 69, 56, 14, 17, 22, 29, 51, 87, 80, 62,
	18, 22, 37, 56, 68, 109, 103, 77, 24, 35, 55, 64, 81, 104, 113, 92,
	49, 64, 78, 87, 103, 121, 120, 101, 72, 92, 95, 98, 112, 100, 103, 99
};

/* The quality whose scaled standard table lies nearest the file's first table. */
static int estimate_quality(const JQUANT_TBL *table)
{
	long best = -1;
	int q, i, bestQuality = -1;
	for (q = 1; q <= 100 && !stopRead; q++) {
		long scale = q < 50 ? 5000 / q : 200 - q * 2, diff = 0;
		for (i = 0; i < DCTSIZE2; i++) {
			long v = ((long)std_luminance[i] * scale + 50) / 100;
			if (v <= 0) v = 1;
			if (v > 255) v = 255;
			diff += labs(v - (long)table->quantval[i]);
		}
		if (best < 0 || diff < best) {
			best = diff;
			bestQuality = q;
		}
	}
	return bestQuality;
}

int GetJpegQuality(const char *filename, int *quality)
{
	struct jpeg_decompress_struct cinfo;
	struct error_mgr jerr;
	FILE *in;
	int i;

	stopRead = 0;
	*quality = -1;
	in = open_file(filename, "rb");
	if (in == NULL)
		return JPEGERROR_INVALIDFORMAT;
	cinfo.err = jpeg_std_error(&jerr.pub);
	jerr.pub.error_exit = on_error;
	jerr.pub.output_message = on_message;
	if (setjmp(jerr.jump)) {
		jpeg_destroy_decompress(&cinfo);
		fclose(in);
		return JPEGERROR_INVALIDFORMAT;
	}
	jpeg_create_decompress(&cinfo);
	jpeg_stdio_src(&cinfo, in);
	jpeg_read_header(&cinfo, TRUE);
	for (i = 0; i < NUM_QUANT_TBLS && !stopRead; i++) {
		if (cinfo.quant_tbl_ptrs[i] != NULL) {
			*quality = estimate_quality(cinfo.quant_tbl_ptrs[i]);
			break;
		}
	}
	jpeg_destroy_decompress(&cinfo);
	fclose(in);
	return stopRead ? JPEGERROR_UNKNOWN : JPEGERROR_SUCCESS;
}

void StopReadJPEGQuality(void)
{
	stopRead = 1;
}
