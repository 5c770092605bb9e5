/*
 * Private fields and handlers of the main form are reached by reflection, and the result list is
 * read back as rows made of a rate and a path. WaitForEnd pumps messages until the background run
 * has ended, so each test checks the final state. xUnit creates a fresh instance, and so a fresh
 * image tree, for every test. Parallel runs are disabled because tests change process-wide
 * environment variables and rely on the open-forms list.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using GGG4W;
using Xunit;
using MainForm = GGG4W.GGG4W;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Each job runs through the main form as Main creates it; the settings live in a temporary
// application-data folder, and the dialogs are answered by a timer on the form's own thread.
public class JobTests : IDisposable
{
	readonly string m_dir = Path.Combine(Path.GetTempPath(), "ggg4w-" + Guid.NewGuid().ToString("N"));
	MainForm m_form;

	public JobTests()
	{
		// The sub folder checks that searches and indexes go down into subdirectories.
		Directory.CreateDirectory(Path.Combine(m_dir, "images", "sub"));
		Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(m_dir, "config"));
		// The target is red on its left half and blue on its right. like.png shifts each colour
		// slightly, unlike.png uses other colours, and like2.png repeats the target with an 8 by 8
		// lime corner, 64 of its 1024 pixels.
		Png("target.png", Color.Red, Color.Blue, false);
		Png("images/like.png", Color.FromArgb(230, 10, 10), Color.FromArgb(10, 10, 230), false);
		Png("images/unlike.png", Color.Lime, Color.Yellow, false);
		Png("images/sub/like2.png", Color.Red, Color.Blue, true);
		// This non-image file sits in the folder, and the index test expects it to stay out of the
		// three indexed paths.
		File.WriteAllText(Path.Combine(m_dir, "images", "notimage.txt"), "no image");
	}

	public void Dispose()
	{
		// Closes a form a test left open before the temporary tree is removed.
		if (m_form != null && !m_form.IsDisposed) m_form.Close();
		Directory.Delete(m_dir, true);
	}

	string P(string name) { return Path.Combine(m_dir, name); }

	void Png(string name, Color left, Color right, bool corner)
	{
		using (Bitmap bmp = new Bitmap(32, 32))
		using (Graphics g = Graphics.FromImage(bmp))
		{
			g.FillRectangle(new SolidBrush(left), 0, 0, 16, 32);
			g.FillRectangle(new SolidBrush(right), 16, 0, 16, 32);
			if (corner) g.FillRectangle(Brushes.Lime, 0, 0, 8, 8);
			bmp.Save(P(name), System.Drawing.Imaging.ImageFormat.Png);
		}
	}

	void Start()
	{
		m_form = new MainForm();
		m_form.Show();
		// DoEvents lets the form process its pending show messages before the test reads or drives
		// it.
		Application.DoEvents();
	}

	static object Field(object o, string name)
	{
		// GetField returns null for an unknown name, so a renamed private field fails here with
		// NullReferenceException.
		return o.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(o);
	}

	static void Call(object o, string name, params object[] args)
	{
		o.GetType().GetMethod(name, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(o, args);
	}

	TGraphicSearch Gs { get { return (TGraphicSearch)Field(m_form, "m_gs"); } }
	string Caption { get { return ((Button)Field(m_form, "btnSearch")).Text; } }

	string[] Rows
	{
		get
		{
			return ((ListView)Field(m_form, "lvResult")).Items.Cast<ListViewItem>()
				.Select(li => li.Text + " " + li.SubItems[1].Text).ToArray();
		}
	}

	// Clicks a menu handler; the dialog it opens gets its fields filled, then the named button.
	void Menu(string handler, string button, Action<Form> fill)
	{
		// The handler blocks while its dialog runs its own modal loop, so the test cannot fill the
		// dialog afterwards. A WinForms timer still ticks inside that loop on the same thread.
		System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();
		timer.Interval = 50;
		timer.Tick += delegate
		{
			// Any open form other than the main one is taken as the dialog. Until it appears, the
			// tick returns and the timer keeps polling every 50 ms.
			Form dlg = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f != m_form);
			if (dlg == null) return;
			timer.Stop();
			fill(dlg);
			((Button)dlg.Controls[button]).PerformClick();
		};
		timer.Start();
		Call(m_form, handler, m_form, EventArgs.Empty);
		// By the time the handler returns, the dialog has been answered, so the timer is no longer
		// needed.
		timer.Dispose();
	}

	void WaitForEnd()
	{
		// Waits at most 30 seconds, and the asserts after the loop turn a timeout into a failure
		// instead of a hang. The caption check waits for the button to change from Stop back to
		// Search.
		DateTime deadline = DateTime.Now.AddSeconds(30);
		while ((Gs.IsWorking() || Caption != "Search") && DateTime.Now < deadline)
		{
			Application.DoEvents();
			Thread.Sleep(10);
		}
		Assert.False(Gs.IsWorking());
		Assert.Equal("Search", Caption);
	}

	/// <summary>
	/// Fills every search field, with colour bits fixed at 3, and returns the result rows once the
	/// run ends.
	/// </summary>
	string[] Search(string target, string folder, string index, bool byIndex, int rate = 70)
	{
		Menu("menuSearch_Click", "btnOK", dlg =>
		{
			dlg.Controls["txtTarget"].Text = target;
			dlg.Controls["txtFolder"].Text = folder;
			dlg.Controls["txtIndexFile"].Text = index;
			((NumericUpDown)dlg.Controls["numMatchRate"]).Value = rate;
			((NumericUpDown)dlg.Controls["numBits"]).Value = 3;
			((RadioButton)dlg.Controls[byIndex ? "rbIndexFile" : "rbDirectory"]).Checked = true;
		});
		WaitForEnd();
		return Rows;
	}

	void MakeIndex(string folder, string index)
	{
		Menu("menuCreateIndexFile_Click", "btnOK", dlg =>
		{
			dlg.Controls["txtFolder"].Text = folder;
			dlg.Controls["txtIndexFile"].Text = index;
		});
		WaitForEnd();
	}

	[Fact]
	public void StartRestoresSavedWindowPlace()
	{
		// Ending writes these settings, and the next Start is expected to restore them as the
		// window's place and size.
		TSetting saved = new TSetting();
		saved.location = new Point(40, 30);
		saved.windowWidth = 500;
		saved.windowHeight = 300;
		saved.Ending();

		Start();

		Assert.Equal(new Point(40, 30), m_form.Location);
		Assert.Equal(500, m_form.Width);
		Assert.Equal(300, m_form.Height);
	}

	[Fact]
	public void FolderSearchListsSimilarImagesUnderTheFolder()
	{
		Start();
		TextBox current = (TextBox)Field(m_form, "msgCurrentFilePath");
		int ui = Thread.CurrentThread.ManagedThreadId, changes = 0, offThread = 0;
		// Counts the changes to the current-path box and how many came from another thread. The
		// run must update this box only on the UI thread.
		current.TextChanged += delegate { changes++; if (Thread.CurrentThread.ManagedThreadId != ui) offThread++; };

		string[] rows = Search(P("target.png"), P("images"), "", false);

		Assert.Equal(new[] { "100 " + P("images/like.png"), "93 " + P("images/sub/like2.png") }, rows);
		// The box is cleared once the run has ended.
		Assert.Equal("", current.Text);
		Assert.True(changes > 0);
		Assert.Equal(0, offThread);
		// At 100% only an exact match is listed.
		Assert.Equal(new[] { "100 " + P("images/like.png") }, Search(P("target.png"), P("images"), "", false, 100));
	}

	[Fact]
	public void EmptyTargetOrNoFolderNorIndexOrMissingFolderListsNothing()
	{
		Start();

		// Each of these searches must end with no rows and no run left working.
		Assert.Empty(Search("", P("images"), "", false));
		Assert.Empty(Search(P("target.png"), "", "", false));
		// The folder method with no folder, though an index is set, and a folder that is gone.
		Assert.Empty(Search(P("target.png"), "", P("index.ggi"), false));
		Assert.Empty(Search(P("target.png"), P("gone"), "", false));
	}

	[Fact]
	public void IndexFileHoldsHeaderThenPathAndThumbnailForEachImage()
	{
		Start();

		MakeIndex(P("images"), P("index.ggi"));

		Assert.True(Gs.CheckIndexFile(P("index.ggi")));
		using (BinaryReader br = new BinaryReader(File.OpenRead(P("index.ggi"))))
		{
			BinaryReader r = br;
			TChunk chunk = new TChunk();
			chunk.Read(ref r);
			// The header chunk comes first. With m_pixelNumber 8, each thumbnail holds 64 values,
			// that is 8 times 8.
			Assert.Equal(8, new TChunkHead(ref chunk).m_pixelNumber);
			string[] paths = new string[3];
			for (int i = 0; i < 3; i++)
			{
				chunk = new TChunk();
				chunk.Read(ref r);
				paths[i] = new TChunkPath(ref chunk).m_path;
				chunk = new TChunk();
				chunk.Read(ref r);
				short[] thumb = new TChunkThumb(ref chunk).m_thumbnail;
				Assert.Equal(64, thumb.Length);
				// Thumbnail values are stored big-endian: the first short is byte 0 shifted left 8
				// bits, OR byte 1.
				Assert.Equal(thumb[0], (short)(chunk.m_data[0] << 8 | chunk.m_data[1]));
			}
			// Three path-and-thumbnail pairs must use up the whole file, so notimage.txt adds no
			// entry.
			Assert.Equal(br.BaseStream.Length, br.BaseStream.Position);
			Assert.Equal(new[] { "images/like.png", "images/sub/like2.png", "images/unlike.png" },
				paths.Select(p => p.Substring(m_dir.Length + 1)).OrderBy(p => p));
		}
	}

	[Fact]
	public void EmptyFolderOrIndexStartsNoRunAndAMissingFolderGivesAnEmptyIndex()
	{
		Start();

		MakeIndex("", P("index.ggi"));
		MakeIndex(P("images"), "");

		// Neither empty field may start a run, so no index file appears.
		Assert.False(File.Exists(P("index.ggi")));
		// A missing folder still gives a valid index with no images, and a search in it lists
		// nothing.
		MakeIndex(P("gone"), P("index.ggi"));
		Assert.True(Gs.CheckIndexFile(P("index.ggi")));
		Assert.Empty(Search(P("target.png"), "", P("index.ggi"), true));
	}

	[Fact]
	public void IndexSearchListsWhatTheFolderSearchLists()
	{
		Start();
		MakeIndex(P("images"), P("index.ggi"));

		string[] byFolder = Search(P("target.png"), P("images"), P("index.ggi"), false);
		string[] byIndex = Search(P("target.png"), "", P("index.ggi"), true);

		Assert.Equal(2, byFolder.Length);
		Assert.Equal(byFolder.OrderBy(r => r), byIndex.OrderBy(r => r));
		// Searching with a text file as the index must list nothing.
		Assert.Empty(Search(P("target.png"), "", P("images/notimage.txt"), true));
	}

	[Fact]
	public void SearchButtonStopsARun()
	{
		// The 30 copies plus like.png and like2.png give 32 similar images, so the run is still
		// going when Stop is pressed.
		for (int i = 0; i < 30; i++) File.Copy(P("images/like.png"), P("images/copy" + i + ".png"));
		Start();
		Menu("menuSearch_Click", "btnOK", dlg => { dlg.Controls["txtTarget"].Text = P("target.png"); dlg.Controls["txtFolder"].Text = P("images"); });
		Assert.Equal("Stop", Caption);

		Call(m_form, "btnSearch_Click", m_form, EventArgs.Empty);

		WaitForEnd();
		Assert.True(Rows.Length < 32);  // 32 similar images in all
	}

	[Fact]
	public void DoubleClickAndOpenMenuOpenThatRowsFile()
	{
		string opened = P("opened.txt");
		// A fake xdg-open, placed first on PATH, appends each path it is asked to open to
		// opened.txt. This shows which file the form opened.
		File.WriteAllText(P("xdg-open"), "#!/bin/sh\necho \"$1\" >> '" + opened + "'\n");
		System.Diagnostics.Process.Start("chmod", "+x " + P("xdg-open")).WaitForExit();
		Environment.SetEnvironmentVariable("PATH", m_dir + ":" + Environment.GetEnvironmentVariable("PATH"));
		Start();
		ListView lv = (ListView)Field(m_form, "lvResult");
		// OnHitItem adds a result row directly, without running a search.
		Call(m_form, "OnHitItem", new TFileInfo(P("images/like.png")));
		Call(m_form, "OnHitItem", new TFileInfo(P("images/sub/like2.png")));

		lv.Items[1].Selected = true;
		Call(m_form, "lvResult_DoubleClick", m_form, EventArgs.Empty);
		Assert.Equal(new[] { P("images/sub/like2.png") }, Opened(opened, 1));
		lv.Items[0].Selected = true;
		Call(m_form, "menuOpenGraphicFile_Click", m_form, EventArgs.Empty);
		Assert.Equal(new[] { P("images/sub/like2.png"), P("images/like.png") }, Opened(opened, 2));
	}

	static string[] Opened(string file, int count)
	{
		// Polls for up to 10 seconds, because the opener runs as a separate process.
		DateTime deadline = DateTime.Now.AddSeconds(10);
		while ((!File.Exists(file) || File.ReadAllLines(file).Length < count) && DateTime.Now < deadline) Thread.Sleep(50);
		return File.ReadAllLines(file);
	}

	[Fact]
	public void DropSetsFolderIndexOrTargetAndTheSearchDialogShowsThem()
	{
		Start();
		MakeIndex(P("images"), P("index.ggi"));
		Gs.m_topDirPath = Gs.m_indexFilePath = "";
		string[] files = { P("images"), P("index.ggi"), P("images/notimage.txt") };
		DataObject data = new DataObject(DataFormats.FileDrop, files);

		// The drop carries a folder, an index file and another file. The test expects them to fill
		// the folder, index and target fields in that order.
		Call(m_form, "GGG4W_DragDrop", m_form, new DragEventArgs(data, 0, 0, 0, DragDropEffects.All, DragDropEffects.All));

		string[] shown = null;
		Menu("menuSearch_Click", "btnCancel", dlg => shown = new[] {
			dlg.Controls["txtFolder"].Text, dlg.Controls["txtIndexFile"].Text, dlg.Controls["txtTarget"].Text });
		Assert.Equal(files, shown);
		Assert.Equal(files, new[] { Gs.m_topDirPath, Gs.m_indexFilePath, Gs.m_target.m_filePath });
	}

	[Fact]
	public void SettingsAreWrittenOnCloseWhenChangedAndLoadedOnNextStart()
	{
		// The settings file lies under XDG_CONFIG_HOME, which the constructor set to the config
		// folder inside m_dir.
		string file = P("config/IXRAVIK/GGG4W.setting");
		Start();
		Gs.m_topDirPath = P("images");
		Gs.m_matchRate = 85;
		Gs.m_searchMethod = TGraphicSearch.SEARCH_INDEXFILE;
		m_form.Close();
		Assert.True(File.Exists(file));

		Start();
		Assert.Equal(P("images"), Gs.m_topDirPath);
		Assert.Equal(85, Gs.m_matchRate);
		Assert.Equal(TGraphicSearch.SEARCH_INDEXFILE, Gs.m_searchMethod);

		// With the file deleted and nothing changed, closing must not write it again.
		File.Delete(file);
		m_form.Close();
		Assert.False(File.Exists(file));
	}
}
