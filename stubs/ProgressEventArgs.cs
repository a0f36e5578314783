// Stand-in for ProgressEventArgs of the 7-Zip wrapper library SevenZipSharp (see SevenZipExtractor.cs).
using System;

namespace SevenZip
{
	public class ProgressEventArgs : EventArgs
	{
		public ProgressEventArgs(byte percentDelta)
		{
			this.PercentDelta = percentDelta;
		}

		/// <summary>
		/// The percentage done since the last event.
		/// </summary>
		public byte PercentDelta { get; private set; }
	}
}
