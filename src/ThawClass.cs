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
		/// lines below give no output folder and rely on it.
		/// </summary>
		public void Thaw(){
			string path,cmdLine;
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
					// b0, b1 and so on. The loop only stops once a creation succeeds, so a failure
					// that never clears keeps it running forever.
					int i=0;
					string tempPath;
					while(true){
						tempPath=path+i.ToString();
						try{
							Directory.CreateDirectory(tempPath);
							break;
						}
						catch{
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
					// The return codes and the output text in sb are ignored.
					LCTP.ZIP.UnZip(handle,cmdLine,sb,LCTP.FNAME_MAX32);
					break;
				case ".lzh":
					cmdLine="X -r2 -a1 \""+filePath+"\" *";
					LCTP.LHA.Unlha(handle,cmdLine,sb,LCTP.FNAME_MAX32);
					break;
				case ".rar":
					cmdLine="-x \""+filePath+"\" *";
					LCTP.RAR.Unrar(handle,cmdLine,sb,LCTP.FNAME_MAX32);
					break;
				case ".gca":
					cmdLine="e \""+filePath+"\"";
					LCTP.GCA.UnGCA(handle,cmdLine,sb,LCTP.FNAME_MAX32);
					break;
				case ".7z":
					cmdLine="x \""+filePath+"\"";
					LCTP.Zip7.SevenZip(handle,cmdLine,sb,LCTP.FNAME_MAX32);
					break;
				default:
					break;
			}

		}

	}
}
