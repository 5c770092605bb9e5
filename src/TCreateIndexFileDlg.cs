/*
 * Gets the folder to index and the path of the index file, using the browse helpers of TSearchDlg.
 * Setup copies both paths from the search object into the text boxes and keeps that object. The OK
 * click handler writes the edited paths back into it before the form closes with DialogResult.OK;
 * Cancel leaves the object as it was.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace GGG4W
{
	/// <summary>
	/// インデックスファイルを作成するダイアログです。
	/// </summary>
	public class TCreateIndexFileDlg : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label lblFolder;
		private System.Windows.Forms.TextBox txtFolder;
		private System.Windows.Forms.Button btnFolder;
		private System.Windows.Forms.Label lblIndexFile;
		private System.Windows.Forms.TextBox txtIndexFile;
		private System.Windows.Forms.Button btnIndexFile;
		private System.Windows.Forms.Button btnOK;
		private System.Windows.Forms.Button btnCancel;

		/// <summary>
		/// Holds the object given to Setup. Setup must run before OK is clicked, because
		/// btnOK_Click writes into this object.
		/// </summary>
		TGraphicSearch	m_gs			= null;

		public TCreateIndexFileDlg()
		{
			InitializeComponent();
		}

		#region Windows フォーム デザイナで生成されたコード
		private void InitializeComponent()
		{
			this.lblFolder = new System.Windows.Forms.Label();
			this.txtFolder = new System.Windows.Forms.TextBox();
			this.btnFolder = new System.Windows.Forms.Button();
			this.lblIndexFile = new System.Windows.Forms.Label();
			this.txtIndexFile = new System.Windows.Forms.TextBox();
			this.btnIndexFile = new System.Windows.Forms.Button();
			this.btnOK = new System.Windows.Forms.Button();
			this.btnCancel = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// lblFolder
			// 
			this.lblFolder.Location = new System.Drawing.Point(8, 8);
			this.lblFolder.Name = "lblFolder";
			this.lblFolder.Size = new System.Drawing.Size(96, 20);
			this.lblFolder.Text = "Folder";
			// 
			// txtFolder
			// 
			this.txtFolder.Location = new System.Drawing.Point(104, 8);
			this.txtFolder.Name = "txtFolder";
			this.txtFolder.Size = new System.Drawing.Size(312, 20);
			this.txtFolder.TabIndex = 0;
			// 
			// btnFolder
			// 
			this.btnFolder.Location = new System.Drawing.Point(424, 8);
			this.btnFolder.Name = "btnFolder";
			this.btnFolder.Size = new System.Drawing.Size(32, 22);
			this.btnFolder.TabIndex = 1;
			this.btnFolder.Text = "...";
			this.btnFolder.Click += new System.EventHandler(this.btnFolder_Click);
			// 
			// lblIndexFile
			// 
			this.lblIndexFile.Location = new System.Drawing.Point(8, 40);
			this.lblIndexFile.Name = "lblIndexFile";
			this.lblIndexFile.Size = new System.Drawing.Size(96, 20);
			this.lblIndexFile.Text = "Index file";
			// 
			// txtIndexFile
			// 
			this.txtIndexFile.Location = new System.Drawing.Point(104, 40);
			this.txtIndexFile.Name = "txtIndexFile";
			this.txtIndexFile.Size = new System.Drawing.Size(312, 20);
			this.txtIndexFile.TabIndex = 2;
			// 
			// btnIndexFile
			// 
			this.btnIndexFile.Location = new System.Drawing.Point(424, 40);
			this.btnIndexFile.Name = "btnIndexFile";
			this.btnIndexFile.Size = new System.Drawing.Size(32, 22);
			this.btnIndexFile.TabIndex = 3;
			this.btnIndexFile.Text = "...";
			this.btnIndexFile.Click += new System.EventHandler(this.btnIndexFile_Click);
			// 
			// btnOK
			// 
			this.btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.btnOK.Location = new System.Drawing.Point(288, 80);
			this.btnOK.Name = "btnOK";
			this.btnOK.Size = new System.Drawing.Size(80, 24);
			this.btnOK.TabIndex = 4;
			this.btnOK.Text = "OK";
			this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
			// 
			// btnCancel
			// 
			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnCancel.Location = new System.Drawing.Point(376, 80);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.Size = new System.Drawing.Size(80, 24);
			this.btnCancel.TabIndex = 5;
			this.btnCancel.Text = "Cancel";
			// 
			// TCreateIndexFileDlg
			// 
			this.AcceptButton = this.btnOK;
			this.CancelButton = this.btnCancel;
			this.ClientSize = new System.Drawing.Size(464, 112);
			this.Controls.AddRange(new System.Windows.Forms.Control[] {
			this.lblFolder, this.txtFolder, this.btnFolder,
			this.lblIndexFile, this.txtIndexFile, this.btnIndexFile,
			this.btnOK, this.btnCancel});
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "TCreateIndexFileDlg";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Create index file";
			this.ResumeLayout(false);
		}
		#endregion

		//----------------------------------------------------
		// 名称 : Setup
		// 機能 : 作成条件を表示する
		// 引数 : gs					検索オブジェクト
		// 戻値 : なし
		//         
		// 機能説明 :
		//   OK で閉じたときだけ gs に書き戻す
		//----------------------------------------------------
		public void Setup(ref TGraphicSearch gs)
		{
			m_gs = gs;

			txtFolder.Text    = gs.m_topDirPath;
			txtIndexFile.Text = gs.m_indexFilePath;
		}

		#region ユーザー操作イベントハンドラー
		//----------------------------------------------------
		private void btnOK_Click(object sender, System.EventArgs e)
		{
			m_gs.m_topDirPath    = txtFolder.Text;
			m_gs.m_indexFilePath = txtIndexFile.Text;
		}

		//----------------------------------------------------
		private void btnFolder_Click(object sender, System.EventArgs e)
		{
			TSearchDlg.BrowseFolder(txtFolder);
		}

		//----------------------------------------------------
		private void btnIndexFile_Click(object sender, System.EventArgs e)
		{
			// A SaveFileDialog is used because the index file is written, not opened. BrowseFile
			// disposes the dialog it is given.
			TSearchDlg.BrowseFile(new SaveFileDialog(), txtIndexFile);
		}
		#endregion
	}
}
