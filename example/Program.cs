using System;
using System.IO;
using SOLTATOR.Compress;

namespace Example
{
	public class Program
	{
		/// <summary>
		/// Thaws the archive named as the first argument into a new folder, prints that folder and
		/// exits with the archiver's return code.
		/// </summary>
		public static int Main(string[] args){
			ThawClass thaw=new ThawClass();
			thaw.FilePath=Path.GetFullPath(args[0]);
			thaw.DirectoryMakeFlag=true;
			int result=thaw.Thaw();
			Console.WriteLine(Directory.GetCurrentDirectory());
			return result;
		}
	}
}
