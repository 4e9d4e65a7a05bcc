/*
 * These tests run the archiver against fixture archives copied into a fresh temporary folder, then
 * check which files appear and what they hold. Thaw is tested for the folder it makes and enters,
 * for extraction beside the archive, for numbering a folder name that a file already holds, and
 * for unknown extensions. Direct LCTP calls cover listing, extraction to memory, pattern-limited
 * extraction and zipping.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using SOLTATOR.Compress;
using Xunit;

namespace Tests
{
	/// <summary>
	/// Thaw and the extraction calls work in the process-wide current directory, so every test
	/// stays in this one class, whose tests run one at a time. The folder's name holds a space, so
	/// each command line's quoted path must stay whole.
	/// </summary>
	public class ThawTests : IDisposable
	{
		/// <summary>
		/// xUnit builds a new instance for each test, so each test gets its own random folder.
		/// </summary>
		private string dir=Path.Combine(Path.GetTempPath(),"thaw "+Path.GetRandomFileName());

		public ThawTests(){
			Directory.CreateDirectory(dir);
		}

		public void Dispose(){
			// Thaw and several tests leave this folder as the current directory, which can block
			// its deletion, so the process moves out first.
			Directory.SetCurrentDirectory(Path.GetTempPath());
			Directory.Delete(dir,true);
		}

		private string Copy(string name){
			string path=Path.Combine(dir,name);
			// File.Copy without overwrite throws if the target exists, so a test copies each
			// fixture at most once.
			File.Copy(Path.Combine(AppContext.BaseDirectory,"data",name),path);
			return path;
		}

		private static void Thaw(string path,bool directoryMakeFlag){
			ThawClass thaw=new ThawClass();
			thaw.FilePath=path;
			thaw.DirectoryMakeFlag=directoryMakeFlag;
			thaw.Thaw();
		}

		private static void AssertThawed(string path){
			Assert.Equal("alpha\n",File.ReadAllText(Path.Combine(path,"a.txt")));
			Assert.Equal("bravo\n",File.ReadAllText(Path.Combine(path,"sub","b.txt")));
		}

		[Theory]
		[InlineData("sample.zip")]
		[InlineData("sample.lzh")]
		[InlineData("sample.rar")]
		[InlineData("sample.7z")]
		public void ThawExtractsIntoNewFolderNamedAfterArchive(string name){
			Thaw(Copy(name),true);
			// Thaw leaves the process in the folder it made.
			Assert.Equal(Path.Combine(dir,"sample"),Directory.GetCurrentDirectory());
			AssertThawed(Path.Combine(dir,"sample"));
		}

		[Fact]
		public void ThawWithoutNewFolderExtractsBesideArchive(){
			Thaw(Copy("sample.zip"),false);
			AssertThawed(dir);
		}

		[Fact]
		public async Task ThawNumbersNewFolderOnlyWhenFileBearsItsName(){
			// An empty file already named "sample" holds that name, so Thaw must pick "sample0".
			File.WriteAllText(Path.Combine(dir,"sample"),"");
			Thaw(Copy("sample.7z"),true);
			AssertThawed(Path.Combine(dir,"sample0"));
			// No folder can ever take a name with a null character in it.
			Task<Exception> thaw=Task.Run(()=>Record.Exception(()=>Thaw(Path.Combine(dir,"sam\0ple.zip"),true)));
			// The 10-second race makes a Thaw that never returns fail the test rather than hang
			// it.
			Assert.Same(thaw,await Task.WhenAny(thaw,Task.Delay(TimeSpan.FromSeconds(10))));
			Assert.IsType<ArgumentException>(await thaw);
		}

		[Fact]
		public void ThawOfUnknownExtensionExtractsNothing(){
			string path=Path.Combine(dir,"sample.tar");
			File.Move(Copy("sample.zip"),path);
			Thaw(path,true);
			// The folder is still made for an unknown extension, and GetFileSystemEntries would
			// throw if it were missing.
			Assert.Empty(Directory.GetFileSystemEntries(Path.Combine(dir,"sample")));
		}

		[Fact]
		public void ListingGivesEachEntrysNameAndSize(){
			LCTP.INDIVIDUALINFO info=new LCTP.INDIVIDUALINFO();
			StringBuilder sb=new StringBuilder(LCTP.FNAME_MAX32);
			List<string> entries=new List<string>();
			IntPtr harc=LCTP.RAR.UnrarOpenArchive(IntPtr.Zero,Copy("sample.rar"),0);
			// Find calls return 0 while an entry matches, and the loop stops at the first nonzero
			// result, which is -1 after the last entry.
			for(int r=LCTP.RAR.UnrarFindFirst(harc,"*",ref info);r==0;r=LCTP.RAR.UnrarFindNext(harc,ref info)){
				LCTP.RAR.UnrarGetFileName(harc,sb,LCTP.FNAME_MAX32);
				// Both entries report 6 bytes, the length of "alpha\n" and "bravo\n".
				entries.Add(sb+" "+LCTP.RAR.UnrarGetOriginalSize(harc));
			}
			Assert.Equal(new string[]{"a.txt 6","sub/b.txt 6"},entries);
			// FindFirst starts over, at the first entry that matches its pattern.
			Assert.Equal(0,LCTP.RAR.UnrarFindFirst(harc,"sub/*",ref info));
			LCTP.RAR.UnrarGetFileName(harc,sb,LCTP.FNAME_MAX32);
			Assert.Equal("sub/b.txt",sb.ToString());
			Assert.Equal(-1,LCTP.RAR.UnrarFindNext(harc,ref info));
			LCTP.RAR.UnrarCloseArchive(harc);
			File.WriteAllText(Path.Combine(dir,"text.rar"),"not an archive");
			// A file that isn't a valid archive gives a zero handle instead of an exception.
			Assert.Equal(IntPtr.Zero,LCTP.RAR.UnrarOpenArchive(IntPtr.Zero,Path.Combine(dir,"text.rar"),0));
		}

		[Fact]
		public void ExtractMemReturnsOneEntrysBytes(){
			string path=Copy("sample.lzh");
			byte[] buffer=new byte[64];
			int time=0;
			uint size=0;
			// On success, size holds the entry's byte count (6 here), which bounds the decoded
			// text.
			Assert.Equal(0,LCTP.LHA.UnlhaExtractMem(IntPtr.Zero,"\""+path+"\" sub/b.txt",buffer,(uint)buffer.Length,ref time,IntPtr.Zero,ref size));
			Assert.Equal("bravo\n",Encoding.ASCII.GetString(buffer,0,(int)size));
			// IntPtr.Zero for the time and size arguments asks for neither value back.
			Assert.NotEqual(0,LCTP.LHA.UnlhaExtractMem(IntPtr.Zero,"\""+path+"\" c.txt",buffer,(uint)buffer.Length,IntPtr.Zero,IntPtr.Zero,IntPtr.Zero));
		}

		[Fact]
		public void ZipWritesArchiveThatUnZipExtracts(){
			Directory.CreateDirectory(Path.Combine(dir,"in","sub"));
			File.WriteAllText(Path.Combine(dir,"in","a.txt"),"alpha\n");
			File.WriteAllText(Path.Combine(dir,"in","sub","b.txt"),"bravo\n");
			Directory.SetCurrentDirectory(Path.Combine(dir,"in"));
			StringBuilder sb=new StringBuilder(LCTP.FNAME_MAX32);
			// Names are relative to the "in" folder, so entries are stored as a.txt and sub/b.txt,
			// and the archive lands one level up.
			Assert.Equal(0,LCTP.ZIP.Zip(IntPtr.Zero,"-r \"../out.zip\" a.txt sub",sb,LCTP.FNAME_MAX32));
			Thaw(Path.Combine(dir,"out.zip"),true);
			AssertThawed(Path.Combine(dir,"out"));
		}

		[Fact]
		public void ExtractionTakesOnlyMatchingNamesAndFailsOnMissingArchive(){
			StringBuilder sb=new StringBuilder(LCTP.FNAME_MAX32);
			Directory.SetCurrentDirectory(dir);
			Assert.Equal(0,LCTP.ZIP.UnZip(IntPtr.Zero,"-x \""+Copy("sample.zip")+"\" sub/*",sb,LCTP.FNAME_MAX32));
			Assert.True(File.Exists(Path.Combine(dir,"sub","b.txt")));
			Assert.False(File.Exists(Path.Combine(dir,"a.txt")));
			Assert.NotEqual(0,LCTP.ZIP.UnZip(IntPtr.Zero,"-x \""+Path.Combine(dir,"none.zip")+"\" *",sb,LCTP.FNAME_MAX32));
			// A failed call leaves a message in the output buffer.
			Assert.NotEqual("",sb.ToString());
		}
	}
}
