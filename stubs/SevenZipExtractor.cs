// Stand-in for SevenZipExtractor of the 7-Zip wrapper library SevenZipSharp, which no registry here
// serves and whose native 7z.dll does not load on Linux. It has only the members that ExtractForm
// calls, and hands the reading of the archive to SharpCompress.
using System;
using System.IO;
using System.Linq;
using System.Threading;
using SharpCompress.Archives;
using SharpCompress.Readers;

namespace SevenZip
{
	public class SevenZipExtractor
	{
		private readonly string archiveFullName;

		private readonly string password;

		private readonly SynchronizationContext context;

		private long total;

		private long done;

		private int percent;

		public SevenZipExtractor(string archiveFullName) : this(archiveFullName, null)
		{
		}

		public SevenZipExtractor(string archiveFullName, string password)
		{
			this.archiveFullName = archiveFullName;
			this.password = password;
			// The events are raised on the thread that built the extractor, since their handlers
			// touch controls and show message boxes.
			this.context = SynchronizationContext.Current ?? new SynchronizationContext();
		}

		public event EventHandler<ProgressEventArgs> Extracting;

		public event EventHandler<FileOverwriteEventArgs> FileExists;

		public event EventHandler<EventArgs> ExtractionFinished;

		/// <summary>
		/// SharpCompress needs no native library, so the path is not used.
		/// </summary>
		public static void SetLibraryPath(string libraryPath)
		{
		}

		/// <summary>
		/// Reads every file of the archive. False for a damaged or unknown archive and for a wrong or
		/// missing password, with which an encrypted RAR 4 file reads short instead of throwing.
		/// </summary>
		public bool Check()
		{
			try
			{
				using (IArchive archive = this.Open())
				{
					foreach (IArchiveEntry entry in archive.Entries.Where(entry => !entry.IsDirectory))
					{
						if (this.Copy(entry, Stream.Null, false) != entry.Size)
						{
							return false;
						}
					}
				}
				return true;
			}
			catch
			{
				return false;
			}
		}

		/// <summary>
		/// Returns at once and extracts on another thread.
		/// </summary>
		public void BeginExtractArchive(string directory)
		{
			new Thread(() => this.ExtractArchive(directory)) { IsBackground = true }.Start();
		}

		private void ExtractArchive(string directory)
		{
			try
			{
				using (IArchive archive = this.Open())
				{
					this.total = archive.TotalUncompressSize;
					foreach (IArchiveEntry entry in archive.Entries)
					{
						string path = Path.Combine(directory, entry.Key);
						if (entry.IsDirectory)
						{
							Directory.CreateDirectory(path);
							continue;
						}
						if (File.Exists(path))
						{
							FileOverwriteEventArgs e = new FileOverwriteEventArgs(path);
							this.Raise(this.FileExists, e);
							if (e.Cancel)
							{
								return;
							}
							if (e.FileName == null)
							{
								this.Progress(entry.Size);
								continue;
							}
						}
						Directory.CreateDirectory(Path.GetDirectoryName(path));
						using (FileStream output = File.Create(path))
						{
							this.Copy(entry, output, true);
						}
					}
					// An archive with no data has nothing else to report.
					this.Progress(0);
				}
			}
			finally
			{
				this.Raise(this.ExtractionFinished, EventArgs.Empty);
			}
		}

		private IArchive Open()
		{
			return ArchiveFactory.Open(new FileInfo(this.archiveFullName), new ReaderOptions { Password = this.password });
		}

		private long Copy(IArchiveEntry entry, Stream output, bool extracting)
		{
			long count = 0;
			byte[] buffer = new byte[81920];
			using (Stream input = entry.OpenEntryStream())
			{
				int read;
				while ((read = input.Read(buffer, 0, buffer.Length)) > 0)
				{
					output.Write(buffer, 0, read);
					count += read;
					if (extracting)
					{
						this.Progress(read);
					}
				}
			}
			return count;
		}

		/// <summary>
		/// Raises Extracting with the whole percentage gained, so that the deltas add up to 100.
		/// </summary>
		private void Progress(long bytes)
		{
			this.done += bytes;
			int percent = this.total == 0 ? 100 : (int)(this.done * 100 / this.total);
			if (percent > this.percent)
			{
				this.Raise(this.Extracting, new ProgressEventArgs((byte)(percent - this.percent)));
				this.percent = percent;
			}
		}

		private void Raise<T>(EventHandler<T> handler, T e)
		{
			if (handler != null)
			{
				this.context.Send(state => handler(this, e), null);
			}
		}
	}
}
