/*
 * Tests ExtractForm by filling its private controls through reflection, clicking its buttons and
 * answering each dialog that opens in turn. Each test gets its own temp folder and a shown form
 * from the constructor, and both are removed in Dispose. Zip writes the archive, Extract points
 * the form at it, and Click pumps messages until the window takes input again. Press records each
 * message box's text in messages, so assertions can check what the user was told and in what
 * order.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using ICSharpCode.SharpZipLib.Zip;
using Xunit;
using Timer = System.Windows.Forms.Timer;

namespace FreeRarExtractor.Tests
{
	/// <summary>
	/// Drives the window through its own controls, and answers the dialogs that open over it by
	/// pressing their buttons, as a user would. SharpCompress, behind the SevenZip stand-in, reads zip
	/// as it reads RAR, and no RAR writer is served, so the archives here are zip files.
	/// </summary>
	public class ExtractFormTests : IDisposable
	{
		/// <summary>
		/// A random name under the temp path, so each test instance works in its own folder.
		/// </summary>
		private readonly string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

		/// <summary>
		/// xUnit builds a new class instance for every test, so each test starts with a fresh form.
		/// </summary>
		private readonly ExtractForm form = new ExtractForm();

		/// <summary>
		/// Dialog texts in the order their dialogs were answered.
		/// </summary>
		private readonly List<string> messages = new List<string>();

		public ExtractFormTests()
		{
			Directory.CreateDirectory(this.folder);
			// The form is shown so its buttons can be selected, which PerformClick needs before it
			// raises Click.
			this.form.Show();
		}

		public void Dispose()
		{
			this.form.Dispose();
			Directory.Delete(this.folder, true);
		}

		[Fact]
		public void StartOpensTheWindowWithItsIconAndControls()
		{
			Form shown = null;
			string names = null;
			// Main blocks in Application.Run until the window closes, so the checks run from this
			// timer's tick inside that loop.
			Timer timer = new Timer { Interval = 50, Enabled = true };
			timer.Tick += (sender, e) =>
			{
				// Disposing the timer first makes the tick run only once.
				timer.Dispose();
				shown = Application.OpenForms.Cast<Form>().Last();
				names = string.Join(" ", Controls(shown).Select(control => control.Name));
				shown.Close();
			};
			// Main takes no parameters, so the entry point is invoked with null arguments.
			typeof(ExtractForm).Assembly.EntryPoint.Invoke(null, null);
			Assert.Equal("Free RAR Extractor", shown.Text);
			Assert.Equal(16, shown.Icon.Width);
			// Controls walks depth first, each control before its children, so this string fixes
			// both the names and how they nest.
			Assert.Equal("optionsGroupBox openFolderCheckBox overwriteCheckBox passwordTextBox passwordCheckBox progressGroupBox progressBar linkLabel closeButton extractButton folderGroupBox browseButton folderTextBox fileGroupBox openButton fileTextBox", names);
		}

		/// <summary>
		/// Each row gives a file name and the text expected after the test folder in folderTextBox;
		/// the third row shows ':', '&lt;', '&gt;' and '|' dropped from the name.
		/// </summary>
		[Theory]
		[InlineData("movie.part01.rar", "\\movie\\")]
		[InlineData("movie.rar.001", "\\movie\\\\")]
		[InlineData("a:b<c>d|e.rar", "\\abcde\\")]
		public void OpenFillsTheFileAndSuggestsAFolderBesideIt(string name, string suggested)
		{
			string file = Path.Combine(this.folder, name);
			File.WriteAllText(file, "");
			this.Get<TextBox>("fileTextBox").Text = file;
			// Set beforehand so that the later check for 0 shows Open resets the bar.
			this.Get<ProgressBar>("progressBar").Value = 50;
			this.Click("openButton", this.Press("Open"));
			Assert.Equal(file, this.Get<TextBox>("fileTextBox").Text);
			Assert.Equal(this.folder + suggested, this.Get<TextBox>("folderTextBox").Text);
			Assert.Equal(0, this.Get<ProgressBar>("progressBar").Value);
		}

		[Fact]
		public void BrowseFillsTheChosenFolder()
		{
			this.Click("browseButton", dialog =>
			{
				// The first root's children are searched for the node shown as "Personal", which
				// is selected before OK.
				TreeView tree = Controls(dialog).OfType<TreeView>().Single();
				tree.SelectedNode = tree.Nodes[0].Nodes.Cast<TreeNode>().Single(node => node.Text == "Personal");
				this.Press("OK")(dialog);
			});
			Assert.Equal(Environment.GetFolderPath(Environment.SpecialFolder.Personal), this.Get<TextBox>("folderTextBox").Text);
		}

		[Fact]
		public void PasswordTickMakesThePasswordBoxUsableAndUntickClearsIt()
		{
			CheckBox passwordCheckBox = this.Get<CheckBox>("passwordCheckBox");
			TextBox passwordTextBox = this.Get<TextBox>("passwordTextBox");
			// Setting Checked raises the change directly, with no click needed.
			passwordCheckBox.Checked = true;
			Assert.True(passwordTextBox.Enabled);
			passwordTextBox.Text = "secret";
			passwordCheckBox.Checked = false;
			Assert.False(passwordTextBox.Enabled);
			Assert.Equal("", passwordTextBox.Text);
		}

		[Fact]
		public void CloseClosesTheWindow()
		{
			this.Click("closeButton");
			// Closing a shown, non-modal form disposes it, so IsDisposed shows the window closed.
			Assert.True(this.form.IsDisposed);
		}

		[Fact]
		public void ExtractWritesEveryFileAndFillsTheProgressBar()
		{
			// Two dialogs come up in turn and get Yes, then OK.
			string output = this.Extract(this.Zip(null, "a.txt", "dir/b.txt"), "Yes", "OK");
			Assert.Equal("a.txt", File.ReadAllText(output + "/a.txt"));
			Assert.Equal("dir/b.txt", File.ReadAllText(output + "/dir/b.txt"));
			Assert.Equal(100, this.Get<ProgressBar>("progressBar").Value);
			Assert.StartsWith("Finished", this.messages.Last());
			Assert.True(this.Get<Button>("extractButton").Enabled);
			// After No is answered, the UNC path comes back with a trailing backslash.
			this.Get<TextBox>("folderTextBox").Text = "\\\\server\\share\\out";
			this.Click("extractButton", this.Press("No"));
			Assert.Equal("\\\\server\\share\\out\\", this.Get<TextBox>("folderTextBox").Text);
		}

		[Fact]
		public void ExtractNamesAMissingFileOrFolderAndADamagedArchive()
		{
			// With the file box empty, the first click gives the first of the three messages
			// checked below.
			this.Click("extractButton", this.Press("OK"));
			this.Get<TextBox>("fileTextBox").Text = this.Zip(null, "a.txt");
			this.Click("extractButton", this.Press("OK"));
			// Replacing the archive with plain text gives the "Failed to extract" message.
			File.WriteAllText(this.Get<TextBox>("fileTextBox").Text, "no archive");
			this.Extract(this.Get<TextBox>("fileTextBox").Text, "OK");
			Assert.Equal(new[] { "Please input a valid RAR file.", "Please input an output folder.", "Failed to extract the file. If the RAR file is encrypted, enter the correct password." }, this.messages);
			Assert.True(this.Get<Button>("extractButton").Enabled);
		}

		[Fact]
		public void ExtractTakesTheRightPasswordOnly()
		{
			string archive = this.Zip("right", "a.txt");
			this.Get<CheckBox>("passwordCheckBox").Checked = true;
			this.Get<TextBox>("passwordTextBox").Text = "wrong";
			string output = this.Extract(archive, "OK");
			Assert.StartsWith("Failed to extract the file.", this.messages.Last());
			this.Get<TextBox>("passwordTextBox").Text = "right";
			this.Extract(archive, "Yes", "OK");
			Assert.Equal("a.txt", File.ReadAllText(output + "/a.txt"));
		}

		[Fact]
		public void ExistingFilesAreSkippedOnNoStoppedOnCancelAndOverwrittenAutomatically()
		{
			// Entries come out in archive order: No skips a, c is written, then Cancel at b stops
			// everything, so d is never written.
			string archive = this.Zip(null, "a.txt", "c.txt", "b.txt", "d.txt");
			string output = Path.Combine(this.folder, "out");
			Directory.CreateDirectory(output);
			File.WriteAllText(output + "/a.txt", "old");
			File.WriteAllText(output + "/b.txt", "old");
			this.Extract(archive, "Yes", "No", "Cancel");
			Assert.Equal("old", File.ReadAllText(output + "/a.txt"));
			Assert.Equal("c.txt", File.ReadAllText(output + "/c.txt"));
			Assert.Equal("old", File.ReadAllText(output + "/b.txt"));
			Assert.False(File.Exists(output + "/d.txt"));
			Assert.DoesNotContain(this.messages, message => message.StartsWith("Finished"));
			Assert.True(this.Get<Button>("extractButton").Enabled);
			// With overwrite ticked, no question about existing files comes up, so only Yes and OK
			// are answered.
			this.Get<CheckBox>("overwriteCheckBox").Checked = true;
			this.Extract(archive, "Yes", "OK");
			Assert.Equal("a.txt", File.ReadAllText(output + "/a.txt"));
			Assert.Equal("b.txt", File.ReadAllText(output + "/b.txt"));
			Assert.StartsWith("Finished", this.messages.Last());
		}

		private static IEnumerable<Control> Controls(Control parent)
		{
			return parent.Controls.Cast<Control>().SelectMany(control => new[] { control }.Concat(Controls(control)));
		}

		private T Get<T>(string name)
		{
			return (T)typeof(ExtractForm).GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(this.form);
		}

		/// <summary>
		/// Writes a zip archive beside the test's folder whose entries hold their own names.
		/// </summary>
		private string Zip(string password, params string[] names)
		{
			// Every call writes the same path, so a later archive replaces an earlier one.
			string archive = Path.Combine(this.folder, "archive.rar");
			// A null password leaves the entries unencrypted; any other value encrypts each entry
			// with it.
			using (ZipOutputStream zip = new ZipOutputStream(File.Create(archive)) { Password = password })
			{
				foreach (string name in names)
				{
					zip.PutNextEntry(new ZipEntry(name));
					byte[] data = System.Text.Encoding.ASCII.GetBytes(name);
					// Each entry holds its own name, for example "dir/b.txt", which the tests
					// compare against the extracted file.
					zip.Write(data, 0, data.Length);
				}
			}
			return archive;
		}

		/// <summary>
		/// Extracts the archive into "out" in the test's folder with the given answers, and gives that folder.
		/// </summary>
		private string Extract(string archive, params string[] answers)
		{
			this.Get<TextBox>("fileTextBox").Text = archive;
			this.Get<TextBox>("folderTextBox").Text = this.folder + "\\out";
			this.Click("extractButton", answers.Select(this.Press).ToArray());
			return Path.Combine(this.folder, "out");
		}

		/// <summary>
		/// Presses the button of a dialog, and keeps the dialog's message.
		/// </summary>
		private Action<Form> Press(string button)
		{
			return dialog =>
			{
				// Only dialogs with a private field of this name add to messages; others, such as
				// the file dialogs, are just answered.
				FieldInfo message = dialog.GetType().GetField("msgbox_text", BindingFlags.Instance | BindingFlags.NonPublic);
				if (message != null)
				{
					this.messages.Add((string)message.GetValue(dialog));
				}
				// Ampersands are removed so mnemonic captions such as "&Yes" match; Single throws
				// if no button or more than one matches.
				Controls(dialog).OfType<Button>().Single(control => control.Text.Replace("&", "") == button).PerformClick();
			};
		}

		/// <summary>
		/// Clicks the named button of the window and answers each dialog that opens over it in turn,
		/// then waits until the window takes input again after an extraction.
		/// </summary>
		private void Click(string button, params Action<Form>[] answers)
		{
			Queue<Action<Form>> queue = new Queue<Action<Form>>(answers);
			// A dialog still visible on the next tick is in this set, so it is not answered twice.
			HashSet<Form> answered = new HashSet<Form>();
			Timer timer = new Timer { Interval = 50, Enabled = true };
			timer.Tick += (sender, e) =>
			{
				Form dialog = Application.OpenForms.Cast<Form>().Last();
				// The newest open form is taken, and the main window, hidden forms and an empty
				// queue are skipped.
				if (dialog != this.form && dialog.Visible && queue.Count > 0 && answered.Add(dialog))
				{
					queue.Dequeue()(dialog);
				}
			};
			// A modal dialog opened by the click runs its own message loop, in which the timer
			// keeps ticking, so answers arrive while PerformClick is still running.
			this.Get<Button>(button).PerformClick();
			DateTime deadline = DateTime.Now.AddSeconds(30);
			// Messages are pumped so that events the extraction thread sends to this thread get
			// handled; the loop ends when the window closes, extractButton is enabled again, or 30
			// seconds pass.
			while (!this.form.IsDisposed && !this.Get<Button>("extractButton").Enabled && DateTime.Now < deadline)
			{
				Application.DoEvents();
				System.Threading.Thread.Sleep(10);
			}
			timer.Dispose();
			// Any answer left unused fails the test, since it means an expected dialog never
			// opened.
			Assert.Empty(queue);
		}
	}
}
