/*
 * Calls a native LZO1X library through P/Invoke to compress and decompress byte ranges, with one
 * instance owning a work buffer and the last output length. Init sizes that buffer from the native
 * requirements and reports it to the garbage collector as memory pressure, which the finalizer
 * removes again. Compress, Decompress and DecompressSafe each pin the source, the destination and
 * the work buffer, then pass destLen by reference so the native call can report the bytes written,
 * which ReturnLength exposes. The native return codes are passed back unchanged.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using SyteLix.Core;

namespace SyteLix.Math
{
    /// <summary>
    /// Wraps the native MiniLZO library. Init must be called before compressing or decompressing.
    /// </summary>
    public class LZOCompress
    {
        #region Enums
        /// <summary>
        /// Mirrors the native status values: OK is zero and every failure code is negative.
        /// </summary>
        public enum LZOReturnCode : int
        {
            OK = 0,
            ERROR = -1,
            OUT_OF_MEMORY = -2,
            NOT_COMPRESSIBLE = -3,
            INPUT_OVERRUN = -4,
            OUTPUT_OVERRUN = -5,
            LOOKBEHIND_OVERRUN = -6,
            EOF_NOT_FOUND = -7,
            INPUT_NOT_CONSUMED = -8,
            NOT_YET_IMPLEMENTED = -9
        };
        #endregion

        #region DLL Import
        /// <summary>
        /// Every import binds to this library name, which is resolved at run time on the first
        /// call, so a missing library surfaces as a DllNotFoundException from that call rather than
        /// at construction.
        /// </summary>
        private const String DLLName = "MiniLzo.dll";
        #endregion

        #region DLL Import
		/// <summary>
		/// Called by Init only after the work buffer exists; its code is what Init returns.
		/// </summary>
		[DllImport(LZOCompress.DLLName, EntryPoint = "lzo_init2", ExactSpelling = false, CallingConvention = CallingConvention.Cdecl)]
		private static extern LZOCompress.LZOReturnCode lzo_init2();
		#endregion

		#region DLL Import
		/// <summary>
		/// Lengths are UInt32 on the native side, so the wrappers cast their int length arguments.
		/// </summary>
		[DllImport(LZOCompress.DLLName, EntryPoint = "lzo1x_1_compress", ExactSpelling = false, CallingConvention = CallingConvention.Cdecl)]
		private static unsafe extern LZOCompress.LZOReturnCode lzo1x_1_compress(Byte* src, UInt32 src_len, Byte* dst, ref UInt32 dst_len, void* wrkmem);
		#endregion

		#region DLL Import
		[DllImport(LZOCompress.DLLName, EntryPoint = "lzo1x_decompress", ExactSpelling = false, CallingConvention = CallingConvention.Cdecl)]
		private static unsafe extern LZOCompress.LZOReturnCode lzo1x_decompress(Byte* src, UInt32 src_len, Byte* dst, ref UInt32 dst_len, void* wrkmem);
		#endregion

		#region DLL Import
		/// <summary>
		/// Unlike lzo1x_decompress, this entry reads dst_len as an output limit on input, which is
		/// why DecompressSafe sets destLen first.
		/// </summary>
		[DllImport(LZOCompress.DLLName, EntryPoint = "lzo1x_decompress_safe", ExactSpelling = false, CallingConvention = CallingConvention.Cdecl)]
		private static unsafe extern LZOCompress.LZOReturnCode lzo1x_decompress_safe(Byte* src, UInt32 src_len, Byte* dst, ref UInt32 dst_len, void* wrkmem);
		#endregion

		#region DLL Import
		/// <summary>
		/// Packed version number, unpacked by the Version property.
		/// </summary>
		[DllImport(LZOCompress.DLLName, EntryPoint = "lzo_version", ExactSpelling = false, CallingConvention = CallingConvention.Cdecl)]
		private static extern UInt32 lzo_version();
		#endregion

		#region DLL Import
		/// <summary>
		/// Init treats this value and the next as UInt32 element counts, so the buffer it allocates
		/// is four times the larger one in bytes.
		/// </summary>
		[DllImport(LZOCompress.DLLName, EntryPoint = "lzo_memcompress", ExactSpelling = false, CallingConvention = CallingConvention.Cdecl)]
		private static extern UInt32 lzo_memcompress();
		#endregion

		#region DLL Import
		[DllImport(LZOCompress.DLLName, EntryPoint = "lzo_memdecompress", ExactSpelling = false, CallingConvention = CallingConvention.Cdecl)]
		private static extern UInt32 lzo_memdecompress();
		#endregion

        #region Methods
		public LZOCompress()
		{
		}
        #endregion

        #region Methods
		/// <summary>
		/// Runs only with a buffer if Init was called; an instance never initialised has no
		/// pressure to undo.
		/// </summary>
		~LZOCompress()
		{
			if (workMemory != null)
			{
				// Undoes the pressure added in Init: four bytes for each UInt32 element.
				GC.RemoveMemoryPressure(workMemory.Length * 4);
			}
		}
        #endregion


        #region Properties
		public System.Version Version
		{
			get
			{
				// For example a native value of 0x2090 gives major 2 and minor 9, so Version
				// 2.9.0.0.
				int version = (int) LZOCompress.lzo_version();
                // The major and minor parts come from bits 12 to 19 and 4 to 11 of the native
                // version value.
                return new System.Version((version & 0xff000) >> 12, (version & 0xff0) >> 4, 0, 0);
			}
		}
        #endregion
		
		#region Methods
		/// <summary>
		/// The work buffer is allocated before lzo_init2 runs, so it exists even when
		/// initialisation returns an error code.
		/// </summary>
		public LZOCompress.LZOReturnCode Init()
		{
            // One work buffer sized for the larger of the compression and decompression needs
            // serves both.
            workMemory = new UInt32[System.Math.Max(LZOCompress.lzo_memcompress(), LZOCompress.lzo_memdecompress())];
			// Pressure is given in bytes, hence four per UInt32 element.
			GC.AddMemoryPressure(workMemory.Length * 4);
			return LZOCompress.lzo_init2();
		}
		#endregion

        #region Properties
        /// <summary>
        /// Output length of the last call.
        /// </summary>
        public UInt32 ReturnLength
        {
            get { return destLen; }
        }
        #endregion

        #region Methods
        public LZOCompress.LZOReturnCode Compress(Byte[] sourceArray, int sourceIndex, Byte[] destinationArray, int destinationIndex, int length)
        {
            LZOCompress.LZOReturnCode returnCode;

            unsafe
            {
                // Taking the address of sourceArray[sourceIndex] throws IndexOutOfRangeException
                // for an index outside the array, including any index into an empty array, before
                // the native code is reached.
                fixed (Byte* psrc = &sourceArray[sourceIndex], pdst = &destinationArray[destinationIndex])
                {
                    // Pinning keeps the garbage collector from moving the work buffer while native
                    // code writes into it.
                    fixed (UInt32* pwrkmem = workMemory)
                    {
                        // destLen is not set before the call, so the native code is given whatever
                        // the last call left there.
                        returnCode = LZOCompress.lzo1x_1_compress(psrc, (UInt32)length, pdst, ref destLen, pwrkmem);
                    }
                }
            }

            return returnCode;
        }
        #endregion

        #region Methods
        /// <summary>
        /// Unchecked decompression: the destination must be large enough, since its length is not
        /// passed.
        /// </summary>
        public LZOCompress.LZOReturnCode Decompress(Byte[] sourceArray, int sourceIndex, Byte[] destinationArray, int destinationIndex, int length)
        {
            LZOCompress.LZOReturnCode returnCode;

            unsafe
            {
                fixed (Byte* psrc = &sourceArray[sourceIndex], pdst = &destinationArray[destinationIndex])
                {
                    fixed (UInt32* pwrkmem = workMemory)
                    {
                        // After the call destLen holds the bytes written, read through
                        // ReturnLength.
                        returnCode = LZOCompress.lzo1x_decompress(psrc, (UInt32)length, pdst, ref destLen, pwrkmem);
                    }
                }
            }

            return returnCode;
        }
        #endregion

        #region Methods
        public LZOCompress.LZOReturnCode DecompressSafe(Byte[] sourceArray, int sourceIndex, Byte[] destinationArray, int destinationIndex, int length)
        {
            LZOCompress.LZOReturnCode returnCode;

            unsafe
            {
                fixed (Byte* psrc = &sourceArray[sourceIndex], pdst = &destinationArray[destinationIndex])
                {
                    fixed (UInt32* pwrkmem = workMemory)
                    {
                        // The limit is the room left in the destination array from destinationIndex on.
                        destLen = (UInt32)(destinationArray.Length - destinationIndex);
                        returnCode = LZOCompress.lzo1x_decompress_safe(psrc, (UInt32)length, pdst, ref destLen, pwrkmem);
                    }
                }
            }

            return returnCode;
        }
        #endregion

        #region private data
        /// <summary>
        /// Null until Init; its size is counted in UInt32 elements, not bytes.
        /// </summary>
        UInt32[] workMemory;
        /// <summary>
        /// Shared by every call as the in and out length of the native functions.
        /// </summary>
        UInt32 destLen;
        #endregion
   }
}
