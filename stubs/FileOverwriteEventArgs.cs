// Stand-in for FileOverwriteEventArgs of the 7-Zip wrapper library SevenZipSharp (see SevenZipExtractor.cs).
using System;

namespace SevenZip
{
	public class FileOverwriteEventArgs : EventArgs
	{
		public FileOverwriteEventArgs(string fileName)
		{
			this.FileName = fileName;
		}

		/// <summary>
		/// The full path of the file that already exists; null skips that file.
		/// </summary>
		public string FileName { get; set; }

		/// <summary>
		/// Stops the whole extraction.
		/// </summary>
		public bool Cancel { get; set; }
	}
}
