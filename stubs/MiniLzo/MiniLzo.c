/*
 * Stand-in for the native MiniLzo.dll, which no registry serves. It is built as libMiniLzo.so,
 * which Mono loads for [DllImport("MiniLzo.dll")], over Debian's liblzo2. It exports the names that
 * SyteLix.Math.LZOCompress imports and that liblzo2 lacks: lzo_init2, lzo_memcompress and
 * lzo_memdecompress. lzo1x_1_compress, lzo1x_decompress, lzo1x_decompress_safe and lzo_version
 * resolve to liblzo2, which this library is linked against.
 *
 * Build: gcc -shared -fPIC -o libMiniLzo.so MiniLzo.c -llzo2
 */
#include <lzo/lzo1x.h>

int lzo_init2(void)
{
    return lzo_init();
}

/* Work memory for compression, in 32-bit words (the caller allocates a UInt32 array). */
unsigned int lzo_memcompress(void)
{
    return (LZO1X_1_MEM_COMPRESS + 3) / 4;
}

/* Work memory for decompression, in 32-bit words. */
unsigned int lzo_memdecompress(void)
{
    return (LZO1X_MEM_DECOMPRESS + 3) / 4;
}
