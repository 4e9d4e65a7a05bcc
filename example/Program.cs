using System;
using System.IO;
using SOLTATOR.Compress;

namespace Example
{
	public class Program
	{
		/// <summary>
		/// Thaws the archive named as the first argument into a new folder and prints that folder.
		/// </summary>
		public static void Main(string[] args){
			ThawClass thaw=new ThawClass();
			thaw.FilePath=Path.GetFullPath(args[0]);
			thaw.DirectoryMakeFlag=true;
			thaw.Thaw();
			Console.WriteLine(Directory.GetCurrentDirectory());
		}
	}
}
