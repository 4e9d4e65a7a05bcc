using System;
using System.Text;
using System.IO;

namespace SOLTATOR.Compress
{
	public class ThawClass
	{
		private string filePath;
		private bool directoryMakeFlag;
		private IntPtr handle;

		public string FilePath{
			get{
				return this.filePath;
			}
			set{
				this.filePath = value;
			}
		}

		public bool DirectoryMakeFlag{
			get{
				return this.directoryMakeFlag;
			}
			set{
				this.directoryMakeFlag = value;
			}
		}

		public IntPtr Handle{
			get{
				return this.handle;
			}
			set{
				this.handle = value;
			}
		}

		/// <summary>
		/// Changes the process-wide current directory and leaves it changed, because the command
		/// lines below give no output folder and rely on it. Returns the archiver's return code,
		/// which is 0 on success and for an extension that is not listed.
		/// </summary>
		public int Thaw(){
			string path,cmdLine;
			int result=0;
			StringBuilder sb=new StringBuilder(LCTP.FNAME_MAX32);

			//ディレクトリの作成およびカレントディレクトリの変更
			if(directoryMakeFlag){
				// For example, C:\a\b.zip gives the folder C:\a\b.
				path=Path.GetDirectoryName(filePath)
					+Path.DirectorySeparatorChar+Path.GetFileNameWithoutExtension(filePath);
				try{
					Directory.CreateDirectory(path);
				}
				catch{
					// When the first name fails, numbers are appended with no separator, giving
					// b0, b1 and so on. The loop goes on only while a file holds the name tried, and
					// any other failure is thrown.
					int i=0;
					string tempPath;
					while(true){
						tempPath=path+i.ToString();
						try{
							Directory.CreateDirectory(tempPath);
							break;
						}
						catch{
							if(!File.Exists(tempPath)){
								throw;
							}
							++i;
						}
					}
					path=tempPath;
				}
			}
			else{
				path=Path.GetDirectoryName(filePath);
			}
			Directory.SetCurrentDirectory(path);

			// The comparison is case-insensitive, and any other extension extracts nothing while
			// still leaving the current directory changed.
			switch(Path.GetExtension(filePath).ToLower()){
				case ".zip":
					cmdLine="-x \""+filePath+"\" *";
					// The output text in sb is ignored.
					result=LCTP.ZIP.UnZip(handle,cmdLine,sb,LCTP.FNAME_MAX32);
					break;
				case ".lzh":
					cmdLine="X -r2 -a1 \""+filePath+"\" *";
					result=LCTP.LHA.Unlha(handle,cmdLine,sb,LCTP.FNAME_MAX32);
					break;
				case ".rar":
					cmdLine="-x \""+filePath+"\" *";
					result=LCTP.RAR.Unrar(handle,cmdLine,sb,LCTP.FNAME_MAX32);
					break;
				case ".gca":
					cmdLine="e \""+filePath+"\"";
					result=LCTP.GCA.UnGCA(handle,cmdLine,sb,LCTP.FNAME_MAX32);
					break;
				case ".7z":
					cmdLine="x \""+filePath+"\"";
					result=LCTP.Zip7.SevenZip(handle,cmdLine,sb,LCTP.FNAME_MAX32);
					break;
				default:
					break;
			}
			return result;
		}

	}
}
