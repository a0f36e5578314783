/*
 * A Windows Forms dialog that takes an archive path, derives an output folder from the archive's
 * name, and unpacks it with the SevenZip library's background extractor. The constructor points
 * the library at a native DLL next to the executable. extractButton_Click trims and normalizes
 * both paths, checks the archive, asks the user to confirm, subscribes three extractor events and
 * starts extraction. Those handlers then drive the progress bar, the per-file overwrite prompts
 * and the closing message. bCancel carries a Cancel answer from the overwrite prompt to the finish
 * handler, and enableControls locks the inputs for the length of a run.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using SevenZip;

namespace FreeRarExtractor
{
	public class ExtractForm : Form
	{
		/// <summary>
		/// Set when the user answers Cancel in an overwrite prompt, cleared before each run, and
		/// read by ExtractionFinished to skip the success message.
		/// </summary>
		private bool bCancel;

		private System.ComponentModel.IContainer components;

		private GroupBox fileGroupBox;

		private TextBox fileTextBox;

		private Button openButton;

		private GroupBox folderGroupBox;

		private Button browseButton;

		private TextBox folderTextBox;

		private Button extractButton;

		private Button closeButton;

		private OpenFileDialog openFileDialog;

		private FolderBrowserDialog folderBrowserDialog;

		private GroupBox progressGroupBox;

		private ProgressBar progressBar;

		private GroupBox optionsGroupBox;

		private CheckBox openFolderCheckBox;

		private CheckBox overwriteCheckBox;

		private TextBox passwordTextBox;

		private CheckBox passwordCheckBox;

		private LinkLabel linkLabel;

		public ExtractForm()
		{
			this.InitializeComponent();
			try
			{
				string path = Path.GetDirectoryName(Application.ExecutablePath) + "\\7z.dll";
				// A 64-bit process cannot load a 32-bit DLL, so the 64-bit library name replaces
				// the default.
				if (Environment.Is64BitProcess)
				{
					path = Path.GetDirectoryName(Application.ExecutablePath) + "\\7z64.dll";
				}
				// Any failure here is ignored so the form still opens.
				SevenZipExtractor.SetLibraryPath(path);
			}
			catch
			{
			}
		}

		private void closeButton_Click(object sender, EventArgs e)
		{
			base.Close();
		}

		private void openButton_Click(object sender, EventArgs e)
		{
			this.openFileDialog.FileName = this.fileTextBox.Text;
			if (this.openFileDialog.ShowDialog() != DialogResult.OK)
			{
				return;
			}
			this.fileTextBox.Text = this.openFileDialog.FileName;
			// The folder is the archive's directory plus its base name with characters invalid in
			// file names removed. For example, "D:\in\a.b.rar" gives "D:\in\a.b\".
			this.folderTextBox.Text = Path.GetDirectoryName(this.fileTextBox.Text) + "\\" + Path.GetFileNameWithoutExtension(this.fileTextBox.Text).Replace("\\", "").Replace("/", "").Replace(":", "").Replace("?", "").Replace("*", "").Replace("<", "").Replace(">", "").Replace("|", "") + "\\";
			// A root directory already ends in a backslash, so "C:\" plus "\" would otherwise
			// double it. The first character is kept apart so that a share's leading "\\" stays.
			this.folderTextBox.Text = this.folderTextBox.Text.Substring(0, 1) + this.folderTextBox.Text.Substring(1).Replace("\\\\", "\\");
			// Covers names like "set.rar.001", whose base name still ends in ".rar". Any doubled
			// backslash this replacement leaves is collapsed later in extractButton_Click.
			if (this.folderTextBox.Text.EndsWith(".rar\\"))
			{
				this.folderTextBox.Text = this.folderTextBox.Text.Replace(".rar", "\\");
			}
			// "set.part01.rar" has the base name "set.part01", so the folder becomes "...\set\".
			if (this.folderTextBox.Text.EndsWith(".part01\\"))
			{
				this.folderTextBox.Text = this.folderTextBox.Text.Replace(".part01\\", "\\");
			}
			// Clears a bar left full by a previous run.
			if (this.progressBar.Value != 0)
			{
				this.progressBar.Value = 0;
			}
		}

		private void browseButton_Click(object sender, EventArgs e)
		{
			this.folderBrowserDialog.SelectedPath = this.folderTextBox.Text;
			if (this.folderBrowserDialog.ShowDialog() != DialogResult.OK)
			{
				return;
			}
			this.folderTextBox.Text = this.folderBrowserDialog.SelectedPath;
		}

		public void enableControls(bool b)
		{
			this.fileGroupBox.Enabled = b;
			this.optionsGroupBox.Enabled = b;
			this.folderGroupBox.Enabled = b;
			this.extractButton.Enabled = b;
		}

		private void Extracting(object sender, ProgressEventArgs e)
		{
			try
			{
				// The bar accumulates the reported deltas, so it approaches its Maximum over the
				// run. Errors while updating are discarded.
				this.progressBar.Increment(e.PercentDelta);
				this.progressBar.Refresh();
			}
			catch
			{
			}
		}

		private void FileExists(object sender, FileOverwriteEventArgs e)
		{
			// With automatic overwrite on, e is left unchanged.
			if (this.overwriteCheckBox.Checked)
			{
				return;
			}
			DialogResult dialogResult = MessageBox.Show("The file \"" + e.FileName + "\" already exists. Do you want to overwrite it?", "Confirm", MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question);
			// No and Cancel both clear e.FileName. Cancel also sets e.Cancel and records bCancel
			// for ExtractionFinished.
			if (dialogResult != DialogResult.Yes)
			{
				e.FileName = null;
			}
			if (dialogResult == DialogResult.Cancel)
			{
				e.Cancel = true;
				this.bCancel = true;
			}
		}

		/// <summary>
		/// Runs once extraction ends. A cancelled run only re-enables the controls. Otherwise the
		/// bar is filled, success is reported, and the folder is optionally opened in the shell.
		/// </summary>
		private void ExtractionFinished(object sender, EventArgs e)
		{
			if (this.bCancel)
			{
				this.enableControls(true);
				return;
			}
			this.progressBar.Value = this.progressBar.Maximum;
			MessageBox.Show("Finished, successfully extracted to folder \"" + this.folderTextBox.Text + "\".", "Information", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
			this.enableControls(true);
			if (this.openFolderCheckBox.Checked)
			{
				try
				{
					Process.Start(this.folderTextBox.Text);
				}
				catch
				{
				}
			}
		}

		private void extractButton_Click(object sender, EventArgs e)
		{
			this.fileTextBox.Text = this.fileTextBox.Text.Trim();
			this.folderTextBox.Text = this.folderTextBox.Text.Trim();
			if (this.fileTextBox.Text == "" || !File.Exists(this.fileTextBox.Text))
			{
				MessageBox.Show("Please input a valid RAR file.", "Information", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
				return;
			}
			if (this.folderTextBox.Text == "")
			{
				MessageBox.Show("Please input an output folder.", "Information", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
				return;
			}
			if (!this.folderTextBox.Text.EndsWith("\\"))
			{
				this.folderTextBox.Text += "\\";
			}
			// Doubled backslashes are collapsed while the first character is kept apart, so a
			// share prefix survives. For example, "\\srv\out" stays as it is, and "C:\out\\"
			// becomes "C:\out\".
			this.folderTextBox.Text = this.folderTextBox.Text.Substring(0, 1) + this.folderTextBox.Text.Substring(1).Replace("\\\\", "\\");
			this.progressBar.Value = 0;
			this.enableControls(false);
			this.bCancel = false;
			try
			{
				SevenZipExtractor sevenZipExtractor;
				// A password is passed only when the box is checked and the password is non-empty.
				if (this.passwordCheckBox.Checked && this.passwordTextBox.Text != "")
				{
					sevenZipExtractor = new SevenZipExtractor(this.fileTextBox.Text, this.passwordTextBox.Text);
				}
				else
				{
					sevenZipExtractor = new SevenZipExtractor(this.fileTextBox.Text);
				}
				if (sevenZipExtractor.Check())
				{
					// An existing folder without automatic overwrite asks whether to overwrite it.
					// Otherwise the user is asked to start, and the folder is created, which is
					// harmless if it already exists. In both prompts, only Yes proceeds.
					if (Directory.Exists(this.folderTextBox.Text) && !this.overwriteCheckBox.Checked)
					{
						if (MessageBox.Show("The folder \"" + this.folderTextBox.Text + "\" already exists. Do you want to overwrite it?", "Confirm", MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question) != DialogResult.Yes)
						{
							this.enableControls(true);
							return;
						}
					}
					else
					{
						if (MessageBox.Show("Do you want to start extracting this RAR file?", "Confirm", MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question) != DialogResult.Yes)
						{
							this.enableControls(true);
							return;
						}
						Directory.CreateDirectory(this.folderTextBox.Text);
					}
					// Checked again after creation, since the path may still not be a usable
					// directory.
					if (!Directory.Exists(this.folderTextBox.Text))
					{
						MessageBox.Show("Please input a valid folder.", "Information", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
						this.enableControls(true);
						return;
					}
					// Handlers are attached before extraction starts so none of its events are
					// missed. The controls stay disabled until ExtractionFinished.
					sevenZipExtractor.Extracting += new EventHandler<ProgressEventArgs>(this.Extracting);
					sevenZipExtractor.FileExists += new EventHandler<FileOverwriteEventArgs>(this.FileExists);
					sevenZipExtractor.ExtractionFinished += new EventHandler<EventArgs>(this.ExtractionFinished);
					sevenZipExtractor.BeginExtractArchive(this.folderTextBox.Text);
				}
				else
				{
					MessageBox.Show("Failed to extract the file. If the RAR file is encrypted, enter the correct password.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Hand);
					this.enableControls(true);
				}
			}
			catch
			{
				MessageBox.Show("Failed to extract the file.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Hand);
				this.enableControls(true);
			}
		}

		private void passwordCheckBox_CheckedChanged(object sender, EventArgs e)
		{
			// The text box is usable only when the checkbox is both checked and enabled.
			if (this.passwordCheckBox.Checked && this.passwordCheckBox.Enabled)
			{
				this.passwordTextBox.Enabled = true;
				this.passwordTextBox.BackColor = SystemColors.Window;
				return;
			}
			this.passwordTextBox.Enabled = false;
			this.passwordTextBox.BackColor = SystemColors.Control;
			// The password text is cleared only while the checkbox is enabled, so a change made
			// while it is disabled keeps the typed text.
			if (this.passwordCheckBox.Enabled)
			{
				this.passwordTextBox.Text = "";
			}
		}

		private void linkLabel_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
		{
			Process.Start(this.linkLabel.Text);
		}

		/// <summary>
		/// Disposes the designer's component container before the base form.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && this.components != null)
			{
				this.components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Builds and lays out the controls and wires their click and change handlers. The password
		/// box starts disabled to match its unchecked checkbox, and "open folder after extracting"
		/// starts checked.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager componentResourceManager = new System.ComponentModel.ComponentResourceManager(typeof(ExtractForm));
			this.fileGroupBox = new GroupBox();
			this.openButton = new Button();
			this.fileTextBox = new TextBox();
			this.folderGroupBox = new GroupBox();
			this.browseButton = new Button();
			this.folderTextBox = new TextBox();
			this.extractButton = new Button();
			this.closeButton = new Button();
			this.openFileDialog = new OpenFileDialog();
			this.folderBrowserDialog = new FolderBrowserDialog();
			this.progressGroupBox = new GroupBox();
			this.progressBar = new ProgressBar();
			this.optionsGroupBox = new GroupBox();
			this.openFolderCheckBox = new CheckBox();
			this.overwriteCheckBox = new CheckBox();
			this.passwordTextBox = new TextBox();
			this.passwordCheckBox = new CheckBox();
			this.linkLabel = new LinkLabel();
			this.fileGroupBox.SuspendLayout();
			this.folderGroupBox.SuspendLayout();
			this.progressGroupBox.SuspendLayout();
			this.optionsGroupBox.SuspendLayout();
			base.SuspendLayout();
			this.fileGroupBox.Controls.Add(this.openButton);
			this.fileGroupBox.Controls.Add(this.fileTextBox);
			this.fileGroupBox.Location = new System.Drawing.Point(12, 10);
			this.fileGroupBox.Name = "fileGroupBox";
			this.fileGroupBox.Size = new System.Drawing.Size(370, 58);
			this.fileGroupBox.TabIndex = 0;
			this.fileGroupBox.TabStop = false;
			this.fileGroupBox.Text = "RAR File";
			this.openButton.Location = new System.Drawing.Point(282, 21);
			this.openButton.Name = "openButton";
			this.openButton.Size = new System.Drawing.Size(75, 23);
			this.openButton.TabIndex = 2;
			this.openButton.Text = "Open";
			this.openButton.UseVisualStyleBackColor = true;
			this.openButton.Click += new System.EventHandler(this.openButton_Click);
			this.fileTextBox.Location = new System.Drawing.Point(16, 22);
			this.fileTextBox.Name = "fileTextBox";
			this.fileTextBox.Size = new System.Drawing.Size(260, 21);
			this.fileTextBox.TabIndex = 1;
			this.folderGroupBox.Controls.Add(this.browseButton);
			this.folderGroupBox.Controls.Add(this.folderTextBox);
			this.folderGroupBox.Location = new System.Drawing.Point(12, 180);
			this.folderGroupBox.Name = "folderGroupBox";
			this.folderGroupBox.Size = new System.Drawing.Size(370, 58);
			this.folderGroupBox.TabIndex = 2;
			this.folderGroupBox.TabStop = false;
			this.folderGroupBox.Text = "Output Folder";
			this.browseButton.Location = new System.Drawing.Point(282, 21);
			this.browseButton.Name = "browseButton";
			this.browseButton.Size = new System.Drawing.Size(75, 23);
			this.browseButton.TabIndex = 2;
			this.browseButton.Text = "Browse";
			this.browseButton.UseVisualStyleBackColor = true;
			this.browseButton.Click += new System.EventHandler(this.browseButton_Click);
			this.folderTextBox.Location = new System.Drawing.Point(16, 22);
			this.folderTextBox.Name = "folderTextBox";
			this.folderTextBox.Size = new System.Drawing.Size(260, 21);
			this.folderTextBox.TabIndex = 1;
			this.extractButton.Location = new System.Drawing.Point(226, 312);
			this.extractButton.Name = "extractButton";
			this.extractButton.Size = new System.Drawing.Size(75, 23);
			this.extractButton.TabIndex = 4;
			this.extractButton.Text = "Extract";
			this.extractButton.UseVisualStyleBackColor = true;
			this.extractButton.Click += new System.EventHandler(this.extractButton_Click);
			this.closeButton.Location = new System.Drawing.Point(307, 312);
			this.closeButton.Name = "closeButton";
			this.closeButton.Size = new System.Drawing.Size(75, 23);
			this.closeButton.TabIndex = 5;
			this.closeButton.Text = "Close";
			this.closeButton.UseVisualStyleBackColor = true;
			this.closeButton.Click += new System.EventHandler(this.closeButton_Click);
			this.openFileDialog.DefaultExt = "rar";
			this.openFileDialog.Filter = "RAR Files (*.rar)|*.rar;*.rar.001|All Files (*.*)|*.*";
			this.progressGroupBox.Controls.Add(this.progressBar);
			this.progressGroupBox.Location = new System.Drawing.Point(12, 244);
			this.progressGroupBox.Name = "progressGroupBox";
			this.progressGroupBox.Size = new System.Drawing.Size(370, 58);
			this.progressGroupBox.TabIndex = 3;
			this.progressGroupBox.TabStop = false;
			this.progressGroupBox.Text = "Progress";
			this.progressBar.Location = new System.Drawing.Point(16, 22);
			this.progressBar.Name = "progressBar";
			this.progressBar.Size = new System.Drawing.Size(341, 21);
			this.progressBar.TabIndex = 0;
			this.optionsGroupBox.Controls.Add(this.openFolderCheckBox);
			this.optionsGroupBox.Controls.Add(this.overwriteCheckBox);
			this.optionsGroupBox.Controls.Add(this.passwordTextBox);
			this.optionsGroupBox.Controls.Add(this.passwordCheckBox);
			this.optionsGroupBox.Location = new System.Drawing.Point(12, 74);
			this.optionsGroupBox.Name = "optionsGroupBox";
			this.optionsGroupBox.Size = new System.Drawing.Size(370, 100);
			this.optionsGroupBox.TabIndex = 1;
			this.optionsGroupBox.TabStop = false;
			this.optionsGroupBox.Text = "Options";
			this.openFolderCheckBox.AutoSize = true;
			this.openFolderCheckBox.Checked = true;
			this.openFolderCheckBox.CheckState = CheckState.Checked;
			this.openFolderCheckBox.Location = new System.Drawing.Point(16, 67);
			this.openFolderCheckBox.Name = "openFolderCheckBox";
			this.openFolderCheckBox.Size = new System.Drawing.Size(240, 16);
			this.openFolderCheckBox.TabIndex = 8;
			this.openFolderCheckBox.Text = "Open output folder after extracting.";
			this.openFolderCheckBox.UseVisualStyleBackColor = true;
			this.overwriteCheckBox.AutoSize = true;
			this.overwriteCheckBox.Location = new System.Drawing.Point(16, 45);
			this.overwriteCheckBox.Name = "overwriteCheckBox";
			this.overwriteCheckBox.Size = new System.Drawing.Size(336, 16);
			this.overwriteCheckBox.TabIndex = 7;
			this.overwriteCheckBox.Text = "Automatically overwrite a file if it already exists.";
			this.overwriteCheckBox.UseVisualStyleBackColor = true;
			this.passwordTextBox.BackColor = SystemColors.Control;
			this.passwordTextBox.Enabled = false;
			this.passwordTextBox.Location = new System.Drawing.Point(94, 17);
			this.passwordTextBox.Name = "passwordTextBox";
			this.passwordTextBox.PasswordChar = '*';
			this.passwordTextBox.Size = new System.Drawing.Size(182, 21);
			this.passwordTextBox.TabIndex = 6;
			this.passwordCheckBox.AutoSize = true;
			this.passwordCheckBox.Location = new System.Drawing.Point(16, 20);
			this.passwordCheckBox.Name = "passwordCheckBox";
			this.passwordCheckBox.Size = new System.Drawing.Size(72, 16);
			this.passwordCheckBox.TabIndex = 5;
			this.passwordCheckBox.Text = "Password";
			this.passwordCheckBox.UseVisualStyleBackColor = true;
			this.passwordCheckBox.CheckedChanged += new System.EventHandler(this.passwordCheckBox_CheckedChanged);
			this.linkLabel.AutoSize = true;
			this.linkLabel.Location = new System.Drawing.Point(12, 317);
			this.linkLabel.Name = "linkLabel";
			this.linkLabel.Size = new System.Drawing.Size(149, 12);
			this.linkLabel.TabIndex = 6;
			this.linkLabel.TabStop = true;
			this.linkLabel.Text = "www.unpacktool.example";
			this.linkLabel.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkLabel_LinkClicked);
			this.AutoScaleDimensions = new System.Drawing.SizeF(6f, 12f);
			this.AutoScaleMode = AutoScaleMode.Font;
			base.ClientSize = new System.Drawing.Size(394, 341);
			base.Controls.Add(this.optionsGroupBox);
			base.Controls.Add(this.progressGroupBox);
			base.Controls.Add(this.linkLabel);
			base.Controls.Add(this.closeButton);
			base.Controls.Add(this.extractButton);
			base.Controls.Add(this.folderGroupBox);
			base.Controls.Add(this.fileGroupBox);
			base.FormBorderStyle = FormBorderStyle.FixedSingle;
			base.Icon = (System.Drawing.Icon)componentResourceManager.GetObject("$this.Icon");
			base.MaximizeBox = false;
			base.MinimizeBox = false;
			base.Name = "ExtractForm";
			this.Text = "Free RAR Extractor";
			this.fileGroupBox.ResumeLayout(false);
			this.fileGroupBox.PerformLayout();
			this.folderGroupBox.ResumeLayout(false);
			this.folderGroupBox.PerformLayout();
			this.progressGroupBox.ResumeLayout(false);
			this.optionsGroupBox.ResumeLayout(false);
			this.optionsGroupBox.PerformLayout();
			base.ResumeLayout(false);
			base.PerformLayout();
		}
	}
}
