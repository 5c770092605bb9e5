/*
 * Runs a colour-grid image search on a background thread, either by walking a directory tree and
 * thumbnailing each file or by reading stored path and thumbnail chunks from an index file, and it
 * can also build such an index file. Settings are copied in from a TSetting, then BeginSearch or
 * MakeIndexFile checks them and starts a single worker. The directory walks report each file
 * through ProgressCallback, and the searches report each match through HitItemCallback;
 * SearchEndCallback signals completion. m_work serves as the busy flag and is cleared by the
 * worker just before its end callback, while m_continue is polled between files so that Stop can
 * end a walk early.
 */
using System;
using System.Text;
using System.IO;
using System.Threading;


namespace GGG4W
{
  public class TGraphicSearch
  {
    public const int SEARCH_DIRECTORY = 0;
    public const int SEARCH_INDEXFILE = 1;

    /// <summary>
    /// Its thumbnail is rebuilt at the start of each search with the current m_pixelNumber.
    /// </summary>
    public TFileInfo m_target = new TFileInfo("");  //** 検索対象の画像

    public string m_topDirPath = "";
    public string m_indexFilePath = "";

    public delegate void HitItemCallbackHandler(TFileInfo info);
    public delegate void SearchEndCallbackHandler();
    public delegate void ProgressCallbackHandler(TFileInfo info);

    public HitItemCallbackHandler HitItemCallback = null;
    public ProgressCallbackHandler ProgressCallback = null;
    public SearchEndCallbackHandler SearchEndCallback = null;

    /// <summary>
    /// Number of high bits kept per colour channel when comparing, out of the 4 stored.
    /// </summary>
    public int m_bits = 3;
    /// <summary>
    /// Percentage of cells that must match; 70 lets up to 30% of the cells differ.
    /// </summary>
    public int m_matchRate = 70;
    /// <summary>
    /// Grid side length; 8 gives 64 cells per thumbnail. Index-file searches replace it with the
    /// value stored in the file header.
    /// </summary>
    public int m_pixelNumber = 8;
    public int m_searchMethod = SEARCH_DIRECTORY;

    /// <summary>
    /// 検索用スレッドオブジェクト
    /// </summary>
    Thread m_work = null;

    /// <summary>
    /// 検索続行可否フラグ
    /// </summary>
    bool m_continue = false;

    public TGraphicSearch()
    {
    }

    /// <summary>
    /// The setting's values are copied, so later changes to the setting object do not reach a
    /// search that is already running.
    /// </summary>
    public void LoadSetting(ref TSetting setting)
    {
      m_target.m_filePath = setting.targetFilePath;
      m_topDirPath = setting.topDirPath;
      m_indexFilePath = setting.indexFilePath;

      m_bits = setting.bits;
      m_matchRate = setting.matchRate;
      m_pixelNumber = setting.pixelNumber;
      m_searchMethod = setting.searchMethod;
    }

    public void SaveSetting(ref TSetting setting)
    {
      setting.targetFilePath = this.m_target.m_filePath;
      setting.topDirPath = m_topDirPath;
      setting.indexFilePath = m_indexFilePath;

      setting.bits = m_bits;
      setting.matchRate = m_matchRate;
      setting.searchMethod = m_searchMethod;
    }

    /// <summary>
    /// 検索を開始する。
    /// </summary>
    /// <returns></returns>
    public bool BeginSearch()
    {
      // Each check runs only while ret is still true, so the first failing check decides the
      // result and the later ones, such as opening the index file, are skipped.
      bool ret = true;

      //** 既にスレッドが作成されていたら falseで戻る
      if (m_work != null)
      {
        ret = false;
      }

      //** 対象画像がなければ falseで戻る
      if (ret && m_target == null)
      {
        ret = false;
      }

      //** 検索開始ディレクトリ・インデックスファイル
      //** 検索方法が使う方の指定がない場合は false
      if (ret && String.IsNullOrEmpty(m_searchMethod == SEARCH_DIRECTORY ? m_topDirPath : m_indexFilePath))
      {
        ret = false;
      }

      //** インデックスファイルから検索する際は、妥当性チェックを行う
      if (ret && m_searchMethod == SEARCH_INDEXFILE)
      {
        // CheckIndexFile also replaces m_pixelNumber with the grid size stored in the index
        // header, so the target thumbnail below is built at the index's size.
        ret = CheckIndexFile(m_indexFilePath);
      }

      //** 検索の対象となる画像を サムネイル一時保存する
      if (ret && !m_target.MakeThumbnail(m_pixelNumber))
      {
        ret = false;
      }

      // A rejected start still fires SearchEndCallback, so callers see the end event whether or
      // not the search starts.
      if (!ret)
      {
        if (SearchEndCallback != null)
        {
          SearchEndCallback();
        }

        return false;
      }

      // Set before the thread starts, so the worker's first check does not see a false value left
      // by an earlier Stop.
      m_continue = true;

      if (m_searchMethod == SEARCH_DIRECTORY)
      {
        m_work = new Thread(SearchDirectoryThread);
      }
      else if (m_searchMethod == SEARCH_INDEXFILE)
      {
        m_work = new Thread(SearchIndexFileThread);
      }

      m_work.Start();

      return true;
    }

    /// <summary>
    /// 検索処理が続行中かどうかを参照する。
    /// </summary>
    /// <returns></returns>
    public bool IsWorking()
    {
      // The worker sets m_work to null as it finishes, so this becomes false just before
      // SearchEndCallback runs.
      bool result = false;

      if (m_work != null)
      {
        result = true;
      }

      return result;
    }

    /// <summary>
    /// 検索処理を中断する。
    /// </summary>
    public void Stop()
    {
      // Only this write is locked; the workers read m_continue between files without locking.
      lock(this)
      {
        m_continue = false;
      }
    }

    public void Join()
    {
      Stop();

      // Yields the time slice until the worker clears m_work, and returns at once when no worker
      // exists.
      while (IsWorking())
      {
        System.Threading.Thread.Sleep(0);
      }
    }

    /// <summary>
    /// ディレクトリ検索スレッド
    /// </summary>
    private void SearchDirectoryThread()
    {
      //** 検索対象をサムネイル化する
      m_target.MakeThumbnail(m_pixelNumber);

      //** 検索
      SearchDirectorySub(m_topDirPath);

      // Cleared before the end callback, so a handler that calls IsWorking sees false and can
      // start a new search.
      m_work = null;

      //** 検索終了コールバックが指定されていたら実行
      if (SearchEndCallback != null)
      {
        SearchEndCallback();
      }
    }

    /// <summary>
    /// ディレクトリ再帰検索
    /// </summary>
    /// <param name="dirPath"></param>
    /// <returns></returns>
    private bool SearchDirectorySub(string dirPath)
    {
      //** 指定されたディレクトリにあるファイルに対する処理
      {
        // An unreadable folder is skipped as if it were empty, and its sub-folders are not visited
        // either.
        string[] files = ListFolder(Directory.GetFiles, dirPath);
        if (files == null)
        {
          return true;
        }

        foreach (string file in files)
        {
          // Checked before each file, so Stop takes effect once the file in progress is done; the
          // false result then unwinds through every recursive level.
          if (!m_continue)
          {
            return false;
          }

          TFileInfo fi = new TFileInfo(file);

          //** 検索件数を報告するコールバックが指定されていたら実行
          if (ProgressCallback != null)
          {
            // Reported for every listed file, including files that later fail to load as images.
            ProgressCallback(fi);
          }

          //** ファイルをサムネイル化し、検索対象と一致するかどうか
          if (fi.MakeThumbnail(m_pixelNumber) && 
            m_target.IsEqualThumbnail(m_bits, m_matchRate, ref fi))
          {
            // fi now carries the match percentage written by IsEqualThumbnail.
            if (HitItemCallback != null)
            {
              HitItemCallback(fi);
            }
          }
        }
      }

      //** サブディレクトリに対して再帰呼び出し
      {
        // Sub-folders are searched depth first, after this folder's own files.
        string[] subDirs = ListFolder(Directory.GetDirectories, dirPath);
        if (subDirs == null)
        {
          return true;
        }

        foreach (string subDir in subDirs)
        {
          if (!SearchDirectorySub(subDir))
          {
            return false;
          }
        }
      }

      return true;
    }

    /// <summary>
    /// Lists a folder's files or sub-folders, or returns null when the folder is unreadable or
    /// gone, so that both walks skip it and go on with the rest.
    /// </summary>
    private static string[] ListFolder(Func<string, string[]> list, string dirPath)
    {
      try
      {
        return list(dirPath);
      }
      catch (IOException)
      {
        return null;
      }
      catch (UnauthorizedAccessException)
      {
        return null;
      }
    }

    /// <summary>
    /// インデックスファイルから検索するスレッド
    /// </summary>
    private void SearchIndexFileThread()
    {
      FileStream ifs = new FileStream(m_indexFilePath, FileMode.Open);
      BinaryReader br = new BinaryReader(ifs);

      TChunk chunk = new TChunk();
      chunk.Read(ref br);
      TChunkHead chunkHead = new TChunkHead(ref chunk);

      // The stored thumbnails were made at the header's grid size, so that size overrides the
      // setting before the target is thumbnailed.
      m_pixelNumber = chunkHead.m_pixelNumber;
      m_target.MakeThumbnail(m_pixelNumber);

      // Holds the most recent path chunk; each thumbnail chunk that follows is paired with it.
      string path = "";

      while (true)
      {
        // Stops when fewer than 8 bytes remain unread.
        if (ifs.Length - ifs.Position < 8)
        {
          break;
        }

        if (!m_continue)
        {
          break;
        }

        chunk = new TChunk();
        chunk.Read(ref br);

        // Chunks that are neither path nor thumbnail chunks are read and ignored.
        if (chunk.m_ckID == TChunk.CKID_PATH)
        {
          TChunkPath chunkPath = new TChunkPath(ref chunk);
          path = chunkPath.m_path;
        }
        else if (chunk.m_ckID == TChunk.CKID_THUMB)
        {
          TChunkThumb chunkThumb = new TChunkThumb(ref chunk);

          if (path != null && path.Length > 0)
          {
            TFileInfo info = new TFileInfo();
            info.m_filePath = path;
            info.m_thumbnail = chunkThumb.m_thumbnail;
            // The count is taken from m_pixelNumber, not from the stored array, so it matches the
            // target grid built above.
            info.m_thumbnailCount = m_pixelNumber * m_pixelNumber;

            if (m_target.IsEqualThumbnail(m_bits, m_matchRate, ref info))
            {
              if (HitItemCallback != null)
              {
                HitItemCallback(info);
              }
            }
          }
        }
      }

      br.Close();
      ifs.Close();

      m_work = null;

      //** 検索終了コールバックが指定されていたら実行
      if (SearchEndCallback != null)
      {
        SearchEndCallback();
      }
    }

    /// <summary>
    /// インデックスファイルの妥当性をチェックする
    /// </summary>
    /// <param name="path"></param>
    /// <returns></returns>
    public bool CheckIndexFile(string path)
    {
      bool ret = false;

      FileStream ifs = null;
      BinaryReader br = null;

      //** GGHDが存在しなければ、妥当でない
      try
      {
        // Any failure, from a missing file to a malformed header, leaves ret false instead of
        // throwing.
        ifs = new FileStream(path, FileMode.Open);
        br = new BinaryReader(ifs);

        byte[] bin = new byte[4];
        // The first four bytes are decoded as text and compared with the head chunk ID.
        br.Read(bin, 0, 4);

        System.Text.UTF8Encoding enc = new System.Text.UTF8Encoding(); 
        string s = enc.GetString(bin);

        if (s == TChunk.CKID_HEAD)
        {
          // Rewinds so that TChunk.Read parses the whole head chunk, its ID included.
          ifs.Position = 0;

          TChunk chunk = new TChunk();
          chunk.Read(ref br);
          TChunkHead chunkHead = new TChunkHead(ref chunk);

          // Checking the file also overwrites the configured grid size.
          m_pixelNumber = chunkHead.m_pixelNumber;

          ret = true;
        }
      }
      catch
      { }

      if (br != null)
      {
        br.Close();
      }

      if (ifs != null)
      {
        ifs.Close();
      }

      return ret;
    }

    /// <summary>
    /// インデックスファイルをつくるスレッドを開始する
    /// </summary>
    /// <returns></returns>
    public bool MakeIndexFile()
    {
      bool ret = true;

      if (m_work != null)
      {
        ret = false;
      }

      if (ret)
      {
        // Both a source folder and an output path are required, because the index is always built
        // from a directory walk.
        if (m_topDirPath == null || m_topDirPath.Length == 0 ||
          m_indexFilePath == null || m_indexFilePath.Length == 0)
        {
          ret = false;
        }
      }

      if (!ret)
      {
        if (SearchEndCallback != null)
        {
          SearchEndCallback();
        }

        return false;
      }

      m_continue = true;
      m_work = new Thread(MakeIndexFileThread);
      m_work.Start();

      return true;
    }

    /// <summary>
    /// インデックスファイルを生成する
    /// </summary>
    private void MakeIndexFileThread()
    {
      // FileMode.Create replaces any existing file at this path.
      FileStream ofs = new FileStream(m_indexFilePath, FileMode.Create);
      BinaryWriter bw = new BinaryWriter(ofs);

      TChunkHead chunkHead = new TChunkHead();

      // The head chunk records the grid size so that later searches read the thumbnails at the
      // same size.
      chunkHead.m_pixelNumber = this.m_pixelNumber;
      chunkHead.Write(ref bw);

      MakeIndexFileSub(m_topDirPath, ref bw);

      bw.Close();
      ofs.Close();

      m_work = null;

      //** 検索終了コールバックが指定されていたら実行
      if (SearchEndCallback != null)
      {
        SearchEndCallback();
      }
    }

    /// <summary>
    /// インデックスファイルを作成する処理
    /// </summary>
    /// <param name="dirPath"></param>
    /// <param name="bw"></param>
    /// <returns></returns>
    private bool MakeIndexFileSub(string dirPath, ref BinaryWriter bw)
    {
      //** 指定されたディレクトリにあるファイルに対する処理
      {
        string[] files = ListFolder(Directory.GetFiles, dirPath);
        if (files == null)
        {
          return true;
        }

        foreach (string file in files)
        {
          if (!m_continue)
          {
            return false;
          }

          //** インデックスファイル自身は対象外とする
          if (String.Compare(file, m_indexFilePath, true) == 0)
          {
            // Passing true makes the comparison ignore case, so the output file is skipped when it
            // lies inside the scanned tree.
            continue;
          }

          TFileInfo fi = new TFileInfo(file);

          //** 検索件数を報告するコールバックが指定されていたら実行
          if (ProgressCallback != null)
          {
            ProgressCallback(fi);
          }

          // Only files that load as images are written, each as a path chunk followed directly by
          // its thumbnail chunk, which is the pairing SearchIndexFileThread relies on.
          if (fi.MakeThumbnail(m_pixelNumber))
          {
            TChunkPath chunkPath = new TChunkPath();
            chunkPath.m_path = fi.m_filePath;
            chunkPath.Write(ref bw);

            TChunkThumb chunkThumb = new TChunkThumb();
            chunkThumb.m_thumbnail = fi.m_thumbnail;
            chunkThumb.Write(ref bw);
          }
        }
      }

      //** サブディレクトリに対して再帰呼び出し
      {
        string[] subDirs = ListFolder(Directory.GetDirectories, dirPath);
        if (subDirs == null)
        {
          return true;
        }

        foreach (string subDir in subDirs)
        {
          // A false result from any level means Stop was requested, and the walk unwinds without
          // writing any more chunks.
          if (!MakeIndexFileSub(subDir, ref bw))
          {
            return false;
          }
        }
      }

      return true;
    }
  }
}
