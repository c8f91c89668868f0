/*
 * Reads and writes biometric image records laid out big-endian. The IIR header classes serialize
 * to bytes through GetBytes, while FromIir and FromFir walk an unmanaged buffer holding an iris or
 * fingerprint record. Header classes use sequential Pack = 1 layout with big-endian wrapper
 * structs, so Marshal.PtrToStructure maps raw bytes onto their fields and the wrappers convert to
 * host order on read. Both parsers move a pointer and a remaining-length counter in step, checking
 * each part against the counter before reading it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Runtime.InteropServices;
using System.Text;

namespace UidEnrollPoC
{
	static class ISO19794
	{
		// capture device
		public const ushort CAPTURE_DEVICE_UNDEF = 0;

		// image properties
		public const ushort HORZ_ORIENTATION_UNDEF = 0;
		/// <summary>
		/// Property flags use separate bit ranges combined with OR: horizontal orientation in bits
		/// 0-1, vertical in 2-3, scan type in 4-5, then single bits 64, 128 and 256; for example
		/// base, base, progressive gives 1|4|16 = 21.
		/// </summary>
		public const ushort HORZ_ORIENTATION_BASE = 1;
		public const ushort HORZ_ORIENTATION_FLIPPED = 2;
		public const ushort VERT_ORIENTATION_UNDEF = 0;
		public const ushort VERT_ORIENTATION_BASE = 4;
		public const ushort VERT_ORIENTATION_FLIPPED = 8;
		public const ushort SCAN_TYPE_CORRECTED = 0;
		public const ushort SCAN_TYPE_PROGRESSIVE = 16;
		public const ushort SCAN_TYPE_INTERLACE_FRAME = 32;
		public const ushort SCAN_TYPE_INTERLACE_FIELD = 48;
		public const ushort IROCC_UNDEF = 0;
		public const ushort IROCC_PROCESSED = 64;
		public const ushort IROCC_ZEROFILL = 0;
		public const ushort IROC_UNITFILL = 128;
		public const ushort IRBNDY_UNDEF = 0;
		public const ushort IRBNDY_PROCESSED = 256;

		// image format
		public const ushort IMAGEFORMAT_MONO_RAW = 0x2;
		public const ushort IMAGEFORMAT_RGB_RAW = 0x4;
		public const ushort IMAGEFORMAT_MONO_JPEG = 0x6;
		public const ushort IMAGEFORMAT_RGB_JPEG = 0x8;
		public const ushort IMAGEFORMAT_MONO_JPEG_LS = 0xa;
		public const ushort IMAGEFORMAT_RGB_JPEG_LS = 0xc;
		public const ushort IMAGEFORMAT_MONO_JPEG2000 = 0xe;
		public const ushort IMAGEFORMAT_RGB_JPEG2000 = 0x10;

		// image
		public const ushort WIDTH_UNDEF = 0;
		public const ushort HEIGHT_UNDEF = 0;
		public const ushort INTENSITY_DEPTH_UNDEF = 0;
		public const byte TRANS_UNDEF = 0;
		public const byte TRANS_STD = 1;

		// eye
		public const byte EYE_UNDEF = 0;
		public const byte EYE_RIGHT = 1;
		public const byte EYE_LEFT = 2;
		/// <summary>
		/// Undefined rotation is -1 and undefined uncertainty is 0xFFFF, the all-ones value of each
		/// field's type.
		/// </summary>
		public const short ROT_ANGLE_UNDEF = -1;
		public const ushort ROT_UNCERTAIN_UNDEF = ushort.MaxValue;


		/// <summary>
		/// Holds the value in network byte order so its two bytes in memory match a big-endian
		/// record; the implicit conversions swap to and from host order, so on a little-endian host
		/// 0x0102 is stored as bytes 01 02 and reads back as 0x0102.
		/// </summary>
		public struct ShortBigEndian {
			short val;
			public ShortBigEndian(short v) { val = IPAddress.HostToNetworkOrder(v); }
			public static implicit operator short(ShortBigEndian v) { return IPAddress.NetworkToHostOrder(v.val); }
			public static implicit operator ShortBigEndian(short v) { return new ShortBigEndian(v); }
		}
		/// <summary>
		/// Goes through short casts because IPAddress has no ushort overload; the casts keep the
		/// bit pattern, so 0xFFFF passes as -1 and converts back to 0xFFFF.
		/// </summary>
		public struct UShortBigEndian {
			ushort val;
			public UShortBigEndian(ushort v) { val = (ushort)IPAddress.HostToNetworkOrder((short)v); }
			public static implicit operator ushort(UShortBigEndian v) { return (ushort)IPAddress.NetworkToHostOrder((short)v.val); }
			public static implicit operator UShortBigEndian(ushort v) { return new UShortBigEndian(v); }
		}
		public struct IntBigEndian {
			int val;
			public IntBigEndian(int v) { val = System.Net.IPAddress.HostToNetworkOrder(v); }
			public static implicit operator int(IntBigEndian v) { return IPAddress.NetworkToHostOrder(v.val); }
			public static implicit operator IntBigEndian(int v) { return new IntBigEndian(v); }
		}


		/// <summary>
		/// Two fixed 4-byte string fields; on read, ByValTStr stops at the first NUL, so bytes
		/// 'I','I','R',0 become the string "IIR" that FromIir compares against.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, Pack = 1)]
		public class RecordHeader {
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 4)]
			public string FormatId;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 4)]
			public string FormatVersion;
		}

		/// <summary>
		/// As in FirRecordHeader, the fields are held big-endian, so PtrToStructure reads a record
		/// that GetBytes wrote big-endian through BigEndianBinaryWriter.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, Pack = 1)]
		public class IirRecordHeader : RecordHeader {
			/// <summary>
			/// Writes fields in declaration order into a fresh buffer, NUL-padding FormatId and
			/// FormatVersion to 4 characters and UniqueDeviceID to 16; all three must be non-null,
			/// since PadRight on null throws.
			/// </summary>
			public byte[] GetBytes() {
				MemoryStream ms = new MemoryStream();
				BigEndianBinaryWriter bew = new BigEndianBinaryWriter(ms);
				ASCIIEncoding enc = new ASCIIEncoding();
				bew.Write(enc.GetBytes(FormatId.PadRight(4, '\0')));
				bew.Write(enc.GetBytes(FormatVersion.PadRight(4, '\0')));
				bew.Write(RecordLength);
				bew.Write(CaptureDeviceId);
				bew.Write(NumEyes);
				bew.Write(RecordHeaderLength);
				bew.Write(IrisProperties);
				bew.Write(IrisDiameter);
				bew.Write(ImageFormat);
				bew.Write(Width);
				bew.Write(Height);
				bew.Write(IntensityDepth);
				bew.Write(ImageTranform);
				bew.Write(enc.GetBytes(UniqueDeviceID.PadRight(16, '\0')));
				return ms.ToArray();
			}
			public IntBigEndian RecordLength;
			public UShortBigEndian CaptureDeviceId;
			public byte NumEyes;
			/// <summary>
			/// Defaults to the marshaled size of this class, 45 bytes with Pack = 1
			/// (4+4+4+2+1+2+2+2+2+2+2+1+1+16); FromIir rejects a record whose header length
			/// differs.
			/// </summary>
			public UShortBigEndian RecordHeaderLength = (ushort)Marshal.SizeOf(typeof(IirRecordHeader));
			public UShortBigEndian IrisProperties;
			public UShortBigEndian IrisDiameter;
			public UShortBigEndian ImageFormat;
			public UShortBigEndian Width;
			public UShortBigEndian Height;
			public byte IntensityDepth;
			public byte ImageTranform;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)]
			public string UniqueDeviceID;
		}

		/// <summary>
		/// Per-eye header of 3 bytes: the eye subtype and how many image headers follow it.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, Pack = 1)]
		public class IirSubtypeHeader {
			public byte Subtype;
			public UShortBigEndian NumberOfImages;
			public byte[] GetBytes() {
				MemoryStream ms = new MemoryStream();
				BigEndianBinaryWriter bew = new BigEndianBinaryWriter(ms);
				bew.Write(Subtype);
				bew.Write(NumberOfImages);
				return ms.ToArray();
			}
		}
		
        /// <summary>
        /// Per-image header of 11 bytes; ImageLength counts only the pixel bytes after it.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
		public class IirImageHeader {
			public ShortBigEndian ImageNumber;
			public byte Quality;
			public ShortBigEndian Rotation;
			public UShortBigEndian RotationUncertainty;
			public IntBigEndian ImageLength;
			public byte[] GetBytes() {
				MemoryStream ms = new MemoryStream();
				BigEndianBinaryWriter bew = new BigEndianBinaryWriter(ms);
				bew.Write(ImageNumber);
				bew.Write(Quality);
				bew.Write(Rotation);
				bew.Write(RotationUncertainty);
				bew.Write(ImageLength);
				return ms.ToArray();
			}
		}

		[StructLayout(LayoutKind.Sequential, Pack = 1)]
		class FirRecordHeader : RecordHeader {
			public ShortBigEndian RecordLengthHigh;
			public IntBigEndian RecordLength;
			public ShortBigEndian CaptureDeviceId;
			public ShortBigEndian ImageAcquisitionLevel;
			public byte NumberOfFingers;
			public byte ScaleUnits;
			public ShortBigEndian ScanResolutionX;
			public ShortBigEndian ScanResolutionY;
			public ShortBigEndian ImageResolutionX;
			public ShortBigEndian ImageResolutionY;
			public byte PixelDepth;
			public Compression ImageCompressionAlgo;
			short Reserved = 0;
		}

		/// <summary>
		/// Per-finger header of 14 bytes; unlike IirImageHeader, ImageRecordLength counts this
		/// header plus the pixel data.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, Pack=1)]
		class FirImageRecordHeader {
			public IntBigEndian ImageRecordLength;
			public byte FingerPosition;
			public byte CountOfViews;
			public byte ViewNumber;
			public byte Quality;
			public byte ImpressionType;
			public ShortBigEndian Width;
			public ShortBigEndian Height;
			byte Reserved = 0;
		}

		public static readonly int sizeIirRecordHeader = System.Runtime.InteropServices.Marshal.SizeOf(typeof(IirRecordHeader));
		public static readonly int sizeIirSubtypeHeader = System.Runtime.InteropServices.Marshal.SizeOf(typeof(IirSubtypeHeader));
		public static readonly int sizeIirImageHeader = System.Runtime.InteropServices.Marshal.SizeOf(typeof(IirImageHeader));

		/// <summary>
		/// Lazy iterator, so nothing is checked until enumeration starts. The same IrisImage
		/// instance is yielded for every image and overwritten on the next step, and its pixels
		/// pointer refers into the caller's buffer, so copy values and keep the buffer alive while
		/// using them.
		/// </summary>
		public static IEnumerable<IrisImage> FromIir(IntPtr p, int length) {
			int iirHdrSize = Marshal.SizeOf(typeof(IirRecordHeader));
			int iirSubHdrSize = Marshal.SizeOf(typeof(IirSubtypeHeader));
			int iirImgHdrSize = Marshal.SizeOf(typeof(IirImageHeader));
			if (length < iirHdrSize)
				throw new ArgumentException("IIR length is too small");
			IirRecordHeader iirHdr = Marshal.PtrToStructure(p, typeof(IirRecordHeader)) as IirRecordHeader;
			if (iirHdr.FormatId != "IIR")
				throw new ArgumentException("Incorrect IIR Format ID");
			if (iirHdr.RecordHeaderLength != iirHdrSize)
				throw new ArgumentException("Incorrect IIR Record Header Length");
			// From here the declared record length, not the buffer length, bounds the walk, so any
			// tail beyond it is ignored.
			if (iirHdr.RecordLength > length)
				throw new ArgumentException("IIR buffer is to small");
			length = iirHdr.RecordLength;
			p = (IntPtr)((Int64)p + iirHdrSize);
			length -= iirHdrSize;
			IrisImage iri = new IrisImage();
			iri.Width = iirHdr.Width;
			iri.Height = iirHdr.Height;
			iri.ImageFormat = iirHdr.ImageFormat;
			iri.ExpectedIrisDiameter = iirHdr.IrisDiameter;
			iri.BppPerColor = iirHdr.IntensityDepth;
			for (int eyes = 0; eyes < iirHdr.NumEyes; eyes++) {
				if (length < iirSubHdrSize)
					throw new ArgumentException("IIR length is too small");
				IirSubtypeHeader iirSubHdr = Marshal.PtrToStructure(p, typeof(IirSubtypeHeader)) as IirSubtypeHeader;
				iri.Eye = iirSubHdr.Subtype;
				p = (IntPtr)((Int64)p + iirSubHdrSize);
				length -= iirSubHdrSize;
				for (int images = 0; images < iirSubHdr.NumberOfImages; images++) {
					if (length < iirImgHdrSize)
						throw new ArgumentException("IIR length is too small");
					IirImageHeader iirImgHdr = Marshal.PtrToStructure(p, typeof(IirImageHeader)) as IirImageHeader;
					p = (IntPtr)((Int64)p + iirImgHdrSize);
					length -= iirImgHdrSize;
					if (iirImgHdr.ImageLength < 0)
						throw new ArgumentException("Incorrect IIR Image Length");
					// Example: one eye with one 1000-byte image in a 1059-byte record takes length
					// 1059→1014→1011→1000 through the three headers, so the image fits exactly and
					// pixels starts 59 bytes in.
					if (length < iirImgHdr.ImageLength)
						throw new ArgumentException("IIR length is too small");
					iri.ImageLength = iirImgHdr.ImageLength;
					iri.pixels = p;
					iri.Rotation = iirImgHdr.Rotation;
					iri.Quality = iirImgHdr.Quality;
					yield return iri;
					// This advance runs only when the consumer asks for the next image.
					p = (IntPtr)((Int64)p + iri.ImageLength);
					length -= iri.ImageLength;
				}
			}
		}


		/// <summary>
		/// Same lazy, single-instance pattern as FromIir for fingerprint records; only single-view
		/// images are accepted, and the header's compression is shared by all images.
		/// </summary>
		public static IEnumerable<FingerprintImage> FromFir(IntPtr p, int length) {
			int firHdrSize = Marshal.SizeOf(typeof(FirRecordHeader));
			int firImgHdrSize = Marshal.SizeOf(typeof(FirImageRecordHeader));
			if (length < firHdrSize)
				throw new ArgumentException("FIR length is too small");
			FirRecordHeader firHdr = Marshal.PtrToStructure(p, typeof(FirRecordHeader)) as FirRecordHeader;
			if (firHdr.FormatId != "FIR")
				throw new ArgumentException("Incorrect FIR Format ID");
			if (firHdr.RecordLength > length)
				throw new ArgumentException("FIR buffer is to small");
			length = firHdr.RecordLength;
			p = (IntPtr)((Int64)p + firHdrSize);
			length -= firHdrSize;
			FingerprintImage fp = new FingerprintImage();
			fp.Compression = firHdr.ImageCompressionAlgo;
			for (int fingers = 0; fingers < firHdr.NumberOfFingers; fingers++) {
				if (length < firImgHdrSize)
					throw new ArgumentException("FIR length is too small");
				FirImageRecordHeader firImgHdr = Marshal.PtrToStructure(p, typeof(FirImageRecordHeader)) as FirImageRecordHeader;
				p = (IntPtr)((Int64)p + firImgHdrSize);
				if (firImgHdr.ImageRecordLength < firImgHdrSize)
					throw new ArgumentException("Incorrect FIR Image Record Length");
				// Example: ImageRecordLength 514 gives 500 pixel bytes; the pointer moves 14
				// before the yield and 500 after, while length drops by the full 514.
				int imgLen = firImgHdr.ImageRecordLength - firImgHdrSize;
				if (length < firImgHdr.ImageRecordLength)
					throw new ArgumentException("FIR length is too small");
				if (firImgHdr.CountOfViews != 1)
					throw new ArgumentException("Multiple views not supported");
				fp.pixels = p;
				fp.ImageLength = imgLen;
				fp.Width = firImgHdr.Width;
				fp.Height = firImgHdr.Height;
				fp.Quality = firImgHdr.Quality;
				fp.FingerPosition = firImgHdr.FingerPosition;

				yield return fp;

				length -= firImgHdr.ImageRecordLength;
				p = (IntPtr)((Int64)p + imgLen);
			}
		}

	}
}
