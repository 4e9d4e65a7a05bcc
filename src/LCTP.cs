/*
 * Declares entry points into external archiver DLLs so that managed code can call them. There is
 * one nested class per format, plus a shared size constant, an extension list and a per-entry
 * struct. Each class binds its own library by name, so a missing DLL shows up as an exception only
 * when one of its methods is first called. Where a format offers listing, the handle from its
 * OpenArchive call goes to FindFirst, FindNext and the getters, and then to CloseArchive; the find
 * calls fill an INDIVIDUALINFO passed by ref.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;

namespace SOLTATOR.Compress
{
	public class LCTP
	{
		/// <summary>
		/// The struct reserves FNAME_MAX32+1 characters for the file name, and ThawClass sizes its
		/// output StringBuilder with this value and passes it as the buffer size.
		/// </summary>
		public const int FNAME_MAX32 = 512;
		/// <summary>
		/// Entries are lower case with no leading dot, so matching them against Path.GetExtension
		/// output needs the dot stripped first.
		/// </summary>
		public static string[] Extensions = new string[]{"lzh","zip","rar","gca","7z"};
		/// <summary>
		/// With no StructLayout attribute, a C# struct is laid out sequentially, so field order
		/// here is the byte order the native side fills; reordering, adding or resizing a field
		/// shifts every later offset. The ByValTStr fields are fixed-length inline character
		/// arrays, not pointers.
		/// </summary>
		public struct INDIVIDUALINFO{
			uint dwOriginalSize;
			uint dwCompressedSize;
			uint dwCRC;
			uint uFlag;
			uint uOSType;
			ushort wRatio;
			ushort wDate;
			ushort wTime;
			[MarshalAs(UnmanagedType.ByValTStr,SizeConst=FNAME_MAX32+1)]string szFileName;
			[MarshalAs(UnmanagedType.ByValTStr,SizeConst=3)]string dummy1;
			[MarshalAs(UnmanagedType.ByValTStr,SizeConst=8)]string szAttribute;
			[MarshalAs(UnmanagedType.ByValTStr,SizeConst=8)]string szMode;
		};

		/// <summary>
		/// The LHA bindings cover a command call, archive listing through an open handle, and
		/// extraction straight into a byte array.
		/// </summary>
		public class LHA{
			[DllImport("UNLHA32",CharSet=CharSet.Ansi,EntryPoint="Unlha")]
			public static extern int Unlha(IntPtr hwnd,string szCmdLine, StringBuilder SzOutput, int dwSize);
			[DllImport("UNLHA32",CharSet=CharSet.Ansi,EntryPoint="UnlhaGetWriteTime")]
			public static extern uint UnlhaGetWriteTime(IntPtr _harc);
			[DllImport("UNLHA32",CharSet=CharSet.Ansi,EntryPoint="UnlhaOpenArchive")]
			public static extern IntPtr UnlhaOpenArchive(IntPtr _hwnd, string _szFileName, uint _dwMode);
			[DllImport("UNLHA32",CharSet=CharSet.Ansi,EntryPoint="UnlhaFindFirst")]
			public static extern int UnlhaFindFirst(IntPtr _harc, string _szWildName, ref INDIVIDUALINFO lpSubInfo);
			[DllImport("UNLHA32",CharSet=CharSet.Ansi,EntryPoint="UnlhaFindNext")]
			public static extern int UnlhaFindNext(IntPtr _harc, ref INDIVIDUALINFO lpSubInfo);
			[DllImport("UNLHA32",CharSet=CharSet.Ansi,EntryPoint="UnlhaGetFileName")]
			public static extern int UnlhaGetFileName(IntPtr _harc, StringBuilder _lpBuffer, int _nsize);
			[DllImport("UNLHA32",CharSet=CharSet.Ansi,EntryPoint="UnlhaGetOriginalSize")]
			public static extern uint UnlhaGetOriginalSize(IntPtr _harc);
			[DllImport("UNLHA32",CharSet=CharSet.Ansi,EntryPoint="UnlhaCloseArchive")]
			public static extern int UnlhaCloseArchive(IntPtr _harc);
			[DllImport("UNLHA32",CharSet=CharSet.Ansi,EntryPoint="UnlhaGetRunning")]
			public static extern int UnlhaGetRunning();
			/// <summary>
			/// dwSize gives the capacity of szBuffer, and lpdwWriteSize receives a size value back
			/// by ref.
			/// </summary>
			[DllImport("UNLHA32",CharSet=CharSet.Ansi,EntryPoint="UnlhaExtractMem")]
			public static extern int UnlhaExtractMem(IntPtr hWnd, string szCmdLine, byte[] szBuffer, uint dwSize, ref int lpTime, IntPtr lpwAttr, ref uint lpdwWriteSize);
			/// <summary>
			/// This overload binds the same export but takes IntPtr for the time, attribute and
			/// write-size arguments, so a caller can pass IntPtr.Zero where it needs none of these
			/// values.
			/// </summary>
			[DllImport("UNLHA32",CharSet=CharSet.Ansi,EntryPoint="UnlhaExtractMem")]
			public static extern int UnlhaExtractMem(IntPtr hWnd, string szCmdLine, byte[] szBuffer, uint dwSize, IntPtr lpTime, IntPtr lpwAttr, IntPtr lpdwWriteSize);
		};

		/// <summary>
		/// Creation binds ZIP32J.DLL while every other ZIP method binds UNZIP32, so compressing and
		/// extracting load two separate libraries.
		/// </summary>
		public class ZIP{
			[DllImport("ZIP32J.DLL",CharSet=CharSet.Ansi,EntryPoint="Zip")]
			public static extern int Zip(IntPtr hwnd, string szCmdLine, StringBuilder SzOutput, int dwSize);
			[DllImport("UNZIP32",CharSet=CharSet.Ansi,EntryPoint="UnZipGetWriteTime")]
			public static extern uint UnZipGetWriteTime(IntPtr _harc);
			[DllImport("UNZIP32",CharSet=CharSet.Ansi,EntryPoint="UnZip")]
			public static extern int UnZip(IntPtr hWnd, string szCmdLine, StringBuilder szOutput, int dwSize);
			[DllImport("UNZIP32",CharSet=CharSet.Ansi,EntryPoint="UnZipOpenArchive")]
			public static extern IntPtr UnZipOpenArchive(IntPtr _hwnd, string _szFileName, uint _dwMode);
			[DllImport("UNZIP32",CharSet=CharSet.Ansi,EntryPoint="UnZipFindFirst")]
			public static extern int UnZipFindFirst(IntPtr _harc, string _szWildName, ref INDIVIDUALINFO lpSubInfo);
			[DllImport("UNZIP32",CharSet=CharSet.Ansi,EntryPoint="UnZipGetFileName")]
			public static extern int UnZipGetFileName(IntPtr _harc, StringBuilder _lpBuffer, int _nsize);
			[DllImport("UNZIP32",CharSet=CharSet.Ansi,EntryPoint="UnZipGetOriginalSize")]
			public static extern uint UnZipGetOriginalSize(IntPtr _harc);
			[DllImport("UNZIP32",CharSet=CharSet.Ansi,EntryPoint="UnZipCloseArchive")]
			public static extern int UnZipCloseArchive(IntPtr _harc);
			[DllImport("UNZIP32",CharSet=CharSet.Ansi,EntryPoint="UnZipFindNext")]
			public static extern int UnZipFindNext(IntPtr _harc, ref INDIVIDUALINFO lpSubInfo);
			[DllImport("UNZIP32",CharSet=CharSet.Ansi,EntryPoint="UnZipExtractMem")]
			public static extern int UnZipExtractMem(IntPtr hWnd, string szCmdLine, byte[] szBuffer, uint dwSize, ref int lpTime, IntPtr lpwAttr, ref uint lpdwWriteSize);
		};

		/// <summary>
		/// RAR offers a command call and listing through an open handle, but no extraction into
		/// memory.
		/// </summary>
		public class RAR{
			[DllImport("UNRAR32.DLL",CharSet=CharSet.Ansi,EntryPoint="Unrar")]
			public static extern int Unrar(IntPtr hwnd, string szCmdLine, StringBuilder SzOutput, int dwSize);
			[DllImport("UNRAR32.DLL",CharSet=CharSet.Ansi,EntryPoint="UnrarGetWriteTime")]
			public static extern uint UnrarGetWriteTime(IntPtr _harc);
			[DllImport("UNRAR32.DLL",CharSet=CharSet.Ansi,EntryPoint="UnrarOpenArchive")]
			public static extern IntPtr UnrarOpenArchive(IntPtr _hwnd, string _szFileName, uint _dwMode);
			[DllImport("UNRAR32.DLL",CharSet=CharSet.Ansi,EntryPoint="UnrarFindFirst")]
			public static extern int UnrarFindFirst(IntPtr _harc, string _szWildName, ref INDIVIDUALINFO lpSubInfo);
			[DllImport("UNRAR32.DLL",CharSet=CharSet.Ansi,EntryPoint="UnrarGetFileName")]
			public static extern int UnrarGetFileName(IntPtr _harc, StringBuilder _lpBuffer, int _nsize);
			[DllImport("UNRAR32.DLL",CharSet=CharSet.Ansi,EntryPoint="UnrarGetOriginalSize")]
			public static extern uint UnrarGetOriginalSize(IntPtr _harc);
			[DllImport("UNRAR32.DLL",CharSet=CharSet.Ansi,EntryPoint="UnrarCloseArchive")]
			public static extern int UnrarCloseArchive(IntPtr _harc);
			[DllImport("UNRAR32.DLL",CharSet=CharSet.Ansi,EntryPoint="UnrarFindNext")]
			public static extern int UnrarFindNext(IntPtr _harc, ref INDIVIDUALINFO lpSubInfo);
		};

		/// <summary>
		/// GCA has only its command-line entry, which ThawClass calls with an "e" command and the
		/// quoted archive path.
		/// </summary>
		public class GCA{
			[DllImport("UnGCA32",CharSet=CharSet.Ansi,EntryPoint="UnGCA")]
			public static extern int UnGCA(IntPtr hwnd, string szCmdLine, StringBuilder SzOutput, int dwSize);
		};

		/// <summary>
		/// 7z likewise has only a command-line entry, which ThawClass calls with an "x" command and
		/// the quoted archive path.
		/// </summary>
		public class Zip7{
			[DllImport("7-ZIP32",CharSet=CharSet.Ansi,EntryPoint="SevenZip")]
			public static extern int SevenZip(IntPtr hwnd, string szCmdLine, StringBuilder SzOutput, int dwSize);
		};
	};
}
