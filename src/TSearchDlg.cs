/*
 * Edits the search settings: the target image, a folder or an index file as the source, the match
 * rate and the colour bits. Setup loads each value from the search object into the controls and
 * keeps the object. The OK click handler copies every value back before the form closes with
 * DialogResult.OK. The static browse helpers, which TCreateIndexFileDlg also uses, open a picker
 * seeded with a text box's current text and replace that text only when the picker returns OK.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace GGG4W
{
	/// <summary>
	/// 検索条件を設定するダイアログです。
	/// </summary>
	public class TSearchDlg : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label lblTarget;
		private System.Windows.Forms.TextBox txtTarget;
		private System.Windows.Forms.Button btnTarget;
		private System.Windows.Forms.RadioButton rbDirectory;
		private System.Windows.Forms.TextBox txtFolder;
		private System.Windows.Forms.Button btnFolder;
		private System.Windows.Forms.RadioButton rbIndexFile;
		private System.Windows.Forms.TextBox txtIndexFile;
		private System.Windows.Forms.Button btnIndexFile;
		private System.Windows.Forms.Label lblMatchRate;
		private System.Windows.Forms.NumericUpDown numMatchRate;
		private System.Windows.Forms.Label lblBits;
		private System.Windows.Forms.NumericUpDown numBits;
		private System.Windows.Forms.Button btnOK;
		private System.Windows.Forms.Button btnCancel;

		TGraphicSearch	m_gs			= null;

		public TSearchDlg()
		{
			InitializeComponent();
		}

		#region Windows フォーム デザイナで生成されたコード
		private void InitializeComponent()
		{
			this.lblTarget = new System.Windows.Forms.Label();
			this.txtTarget = new System.Windows.Forms.TextBox();
			this.btnTarget = new System.Windows.Forms.Button();
			this.rbDirectory = new System.Windows.Forms.RadioButton();
			this.txtFolder = new System.Windows.Forms.TextBox();
			this.btnFolder = new System.Windows.Forms.Button();
			this.rbIndexFile = new System.Windows.Forms.RadioButton();
			this.txtIndexFile = new System.Windows.Forms.TextBox();
			this.btnIndexFile = new System.Windows.Forms.Button();
			this.lblMatchRate = new System.Windows.Forms.Label();
			this.numMatchRate = new System.Windows.Forms.NumericUpDown();
			this.lblBits = new System.Windows.Forms.Label();
			this.numBits = new System.Windows.Forms.NumericUpDown();
			this.btnOK = new System.Windows.Forms.Button();
			this.btnCancel = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// lblTarget
			// 
			this.lblTarget.Location = new System.Drawing.Point(8, 8);
			this.lblTarget.Name = "lblTarget";
			this.lblTarget.Size = new System.Drawing.Size(96, 20);
			this.lblTarget.Text = "Target image";
			// 
			// txtTarget
			// 
			this.txtTarget.Location = new System.Drawing.Point(104, 8);
			this.txtTarget.Name = "txtTarget";
			this.txtTarget.Size = new System.Drawing.Size(312, 20);
			this.txtTarget.TabIndex = 0;
			// 
			// btnTarget
			// 
			this.btnTarget.Location = new System.Drawing.Point(424, 8);
			this.btnTarget.Name = "btnTarget";
			this.btnTarget.Size = new System.Drawing.Size(32, 22);
			this.btnTarget.TabIndex = 1;
			this.btnTarget.Text = "...";
			this.btnTarget.Click += new System.EventHandler(this.btnTarget_Click);
			// 
			// rbDirectory
			// 
			this.rbDirectory.Location = new System.Drawing.Point(8, 40);
			this.rbDirectory.Name = "rbDirectory";
			this.rbDirectory.Size = new System.Drawing.Size(96, 20);
			this.rbDirectory.TabIndex = 2;
			this.rbDirectory.Text = "Folder";
			// 
			// txtFolder
			// 
			this.txtFolder.Location = new System.Drawing.Point(104, 40);
			this.txtFolder.Name = "txtFolder";
			this.txtFolder.Size = new System.Drawing.Size(312, 20);
			this.txtFolder.TabIndex = 3;
			// 
			// btnFolder
			// 
			this.btnFolder.Location = new System.Drawing.Point(424, 40);
			this.btnFolder.Name = "btnFolder";
			this.btnFolder.Size = new System.Drawing.Size(32, 22);
			this.btnFolder.TabIndex = 4;
			this.btnFolder.Text = "...";
			this.btnFolder.Click += new System.EventHandler(this.btnFolder_Click);
			// 
			// rbIndexFile
			// 
			this.rbIndexFile.Location = new System.Drawing.Point(8, 72);
			this.rbIndexFile.Name = "rbIndexFile";
			this.rbIndexFile.Size = new System.Drawing.Size(96, 20);
			this.rbIndexFile.TabIndex = 5;
			this.rbIndexFile.Text = "Index file";
			// 
			// txtIndexFile
			// 
			this.txtIndexFile.Location = new System.Drawing.Point(104, 72);
			this.txtIndexFile.Name = "txtIndexFile";
			this.txtIndexFile.Size = new System.Drawing.Size(312, 20);
			this.txtIndexFile.TabIndex = 6;
			// 
			// btnIndexFile
			// 
			this.btnIndexFile.Location = new System.Drawing.Point(424, 72);
			this.btnIndexFile.Name = "btnIndexFile";
			this.btnIndexFile.Size = new System.Drawing.Size(32, 22);
			this.btnIndexFile.TabIndex = 7;
			this.btnIndexFile.Text = "...";
			this.btnIndexFile.Click += new System.EventHandler(this.btnIndexFile_Click);
			// 
			// lblMatchRate
			// 
			this.lblMatchRate.Location = new System.Drawing.Point(8, 104);
			this.lblMatchRate.Name = "lblMatchRate";
			this.lblMatchRate.Size = new System.Drawing.Size(96, 20);
			this.lblMatchRate.Text = "Match rate (%)";
			// 
			// numMatchRate
			// 
			this.numMatchRate.Location = new System.Drawing.Point(104, 104);
			this.numMatchRate.Name = "numMatchRate";
			this.numMatchRate.Size = new System.Drawing.Size(64, 20);
			this.numMatchRate.TabIndex = 8;
			// 
			// lblBits
			// 
			this.lblBits.Location = new System.Drawing.Point(8, 136);
			this.lblBits.Name = "lblBits";
			this.lblBits.Size = new System.Drawing.Size(96, 20);
			this.lblBits.Text = "Colour bits";
			// 
			// numBits
			// 
			this.numBits.Location = new System.Drawing.Point(104, 136);
			this.numBits.Maximum = new decimal(4);
			this.numBits.Minimum = new decimal(1);
			this.numBits.Name = "numBits";
			this.numBits.Size = new System.Drawing.Size(64, 20);
			this.numBits.TabIndex = 9;
			this.numBits.Value = new decimal(1);
			// 
			// btnOK
			// 
			this.btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.btnOK.Location = new System.Drawing.Point(288, 176);
			this.btnOK.Name = "btnOK";
			this.btnOK.Size = new System.Drawing.Size(80, 24);
			this.btnOK.TabIndex = 10;
			this.btnOK.Text = "OK";
			this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
			// 
			// btnCancel
			// 
			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnCancel.Location = new System.Drawing.Point(376, 176);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.Size = new System.Drawing.Size(80, 24);
			this.btnCancel.TabIndex = 11;
			this.btnCancel.Text = "Cancel";
			// 
			// TSearchDlg
			// 
			this.AcceptButton = this.btnOK;
			this.CancelButton = this.btnCancel;
			this.ClientSize = new System.Drawing.Size(464, 208);
			this.Controls.AddRange(new System.Windows.Forms.Control[] {
			this.lblTarget, this.txtTarget, this.btnTarget,
			this.rbDirectory, this.txtFolder, this.btnFolder,
			this.rbIndexFile, this.txtIndexFile, this.btnIndexFile,
			this.lblMatchRate, this.numMatchRate, this.lblBits, this.numBits,
			this.btnOK, this.btnCancel});
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "TSearchDlg";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Search";
			this.ResumeLayout(false);
		}
		#endregion

		//----------------------------------------------------
		// 名称 : Setup
		// 機能 : 検索条件を表示する
		// 引数 : gs					検索オブジェクト
		// 戻値 : なし
		//         
		// 機能説明 :
		//   OK で閉じたときだけ gs に書き戻す
		//----------------------------------------------------
		public void Setup(ref TGraphicSearch gs)
		{
			m_gs = gs;

			txtTarget.Text       = gs.m_target.m_filePath;
			txtFolder.Text       = gs.m_topDirPath;
			txtIndexFile.Text    = gs.m_indexFilePath;
			// NumericUpDown throws ArgumentOutOfRangeException when Value lies outside Minimum to
			// Maximum. The match rate must therefore be within the default 0 to 100, and the bits
			// within the 1 to 4 set above.
			numMatchRate.Value   = gs.m_matchRate;
			numBits.Value        = gs.m_bits;
			// Any method value other than SEARCH_INDEXFILE shows the folder choice, and clicking
			// OK then stores SEARCH_DIRECTORY.
			rbIndexFile.Checked  = (gs.m_searchMethod == TGraphicSearch.SEARCH_INDEXFILE);
			rbDirectory.Checked  = !rbIndexFile.Checked;
		}

		#region ユーザー操作イベントハンドラー
		//----------------------------------------------------
		private void btnOK_Click(object sender, System.EventArgs e)
		{
			m_gs.m_target.m_filePath = txtTarget.Text;
			m_gs.m_topDirPath        = txtFolder.Text;
			m_gs.m_indexFilePath     = txtIndexFile.Text;
			m_gs.m_matchRate         = (int)numMatchRate.Value;
			m_gs.m_bits              = (int)numBits.Value;
			m_gs.m_searchMethod      = rbIndexFile.Checked
										? TGraphicSearch.SEARCH_INDEXFILE
										: TGraphicSearch.SEARCH_DIRECTORY;
		}

		//----------------------------------------------------
		private void btnTarget_Click(object sender, System.EventArgs e)
		{
			// An OpenFileDialog is used because the target image must already exist to be
			// searched.
			BrowseFile(new OpenFileDialog(), txtTarget);
		}

		//----------------------------------------------------
		private void btnFolder_Click(object sender, System.EventArgs e)
		{
			BrowseFolder(txtFolder);
		}

		//----------------------------------------------------
		private void btnIndexFile_Click(object sender, System.EventArgs e)
		{
			BrowseFile(new OpenFileDialog(), txtIndexFile);
		}
		#endregion

		//----------------------------------------------------
		// 名称 : BrowseFile / BrowseFolder
		// 機能 : 参照ダイアログで選んだパスをテキストボックスに入れる
		//----------------------------------------------------
		internal static void BrowseFile(FileDialog r_dlg, TextBox txt)
		{
			// Seeding FileName with the box's text opens the picker at the current path.
			// BrowseFile takes ownership of the dialog passed in and disposes it.
			r_dlg.FileName = txt.Text;
			if (r_dlg.ShowDialog() == DialogResult.OK)
			{
				txt.Text = r_dlg.FileName;
			}
			r_dlg.Dispose();
		}

		internal static void BrowseFolder(TextBox txt)
		{
			FolderBrowserDialog r_dlg = new FolderBrowserDialog();
			// An empty text box simply opens the folder picker with no preselected folder.
			r_dlg.SelectedPath = txt.Text;
			if (r_dlg.ShowDialog() == DialogResult.OK)
			{
				txt.Text = r_dlg.SelectedPath;
			}
			r_dlg.Dispose();
		}
	}
}
