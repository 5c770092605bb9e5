using System.IO ;
using System.Text ;
using System.Xml.Serialization ;

namespace GGG4W
{
	//
	// チャンク構造のクラス
	//
	public class TChunk
	{
		public const string CKID_HEAD  = "GGHD";
		public const string CKID_PATH  = "GGPT";
		public const string CKID_THUMB = "GGTM";

		/// <summary>
		/// Placeholder ID until a subclass or Read sets a real one.
		/// </summary>
		public string m_ckID		= "----";
		public int    m_ckSize		= 0;
		public byte[] m_data		= null;

		//---------------------------------------------------
		// 名称 : コンストラクタ
		// 機能 : コンストラクタ
		// 引数 : なし
		// 戻値 : なし
		//         
		// 機能説明 :
		//   コンストラクタ
		//----------------------------------------------------
		public TChunk()
		{}

		//---------------------------------------------------
		// 名称 : Read
		// 機能 : 読み込む
		// 引数 : br					バイナリーリーダー
		// 戻値 : 読み込んだサイズ
		//         
		// 機能説明 :
		//   読み込む
		//----------------------------------------------------
		public virtual int Read(ref BinaryReader br)
		{
			if (br == null)
			{
				return 0;
			}

			// Chunk layout is a 4-byte ID, then a 4-byte big-endian size, then that many data
			// bytes. A size of 16 makes the chunk 24 bytes in total. A return of 0 means failure.
			byte[] r_id = new byte[4];
			if (br.Read(r_id,0,4) != 4)
			{
				return 0;
			}

			UTF8Encoding  r_sys = new UTF8Encoding();
			m_ckID = r_sys.GetString(r_id);
			m_ckSize = System.Net.IPAddress.NetworkToHostOrder(br.ReadInt32());

			if (m_ckSize < 0)
			{
				return 0;
			}

			// An empty chunk counts as 8 bytes read and leaves m_data untouched.
			if (m_ckSize == 0)
			{
				return 8;
			}

			Stream r_stream = br.BaseStream;
			// The declared size is checked against the bytes left before allocating, so a corrupt
			// size cannot force a huge array. This check only runs on seekable streams.
			if (r_stream.CanSeek && m_ckSize > r_stream.Length - r_stream.Position)
			{
				return 0;
			}

			m_data = new byte[m_ckSize];

			if (br.Read(m_data,0,m_ckSize) != m_ckSize)
			{
				return 0;
			}
			return 8 + m_ckSize;
		}

		//---------------------------------------------------
		// 名称 : Write
		// 機能 : 書き込む
		// 引数 : bw					バイナリーライター
		// 戻値 : 書き込んだサイズ
		//         
		// 機能説明 :
		//   書き込む
		//----------------------------------------------------
		public virtual int Write(ref BinaryWriter bw)
		{
			if (m_data == null)
			{
				return 0;
			}

			if (bw == null)
			{
				return 0;
			}

			UTF8Encoding  r_sys = new UTF8Encoding();
			// The ID must encode to at least 4 UTF-8 bytes, and only the first 4 are written.
			byte[] r_id = r_sys.GetBytes(m_ckID);
			bw.Write(r_id,0,4);
			// The size always follows the current data, so a stale m_ckSize is overwritten.
			m_ckSize = m_data.Length;
			bw.Write(System.Net.IPAddress.HostToNetworkOrder(m_ckSize));

			bw.Write(m_data);

			return 8 + m_ckSize;
		}
	}

	//
	// チャンク構造->ヘッダ
	//
	public class TChunkHead : TChunk
	{
		/// <summary>
		/// バージョン番号 1.0 -> 0x00010000での格納
		/// </summary>
		public int		m_version		= 0;

		/// <summary>
		/// 検索パターンサイズ (8 or 16)
		/// </summary>
		public int		m_pixelNumber	= 0;

		//---------------------------------------------------
		// 名称 : TChunkHead
		// 機能 : コンストラクタ
		// 引数 : なし
		// 戻値 : なし
		//         
		// 機能説明 :
		//   コンストラクタ
		//----------------------------------------------------
		public TChunkHead() : base()
		{
			m_ckID = CKID_HEAD;
			// 0x00010000 stands for version 1.0.
			m_version = 0x00010000;
		}

		//---------------------------------------------------
		// 名称 : TChunkHead
		// 機能 : コンストラクタ
		// 引数 : ck					格納する
		// 戻値 : なし
		//         
		// 機能説明 :
		//   コンストラクタ
		//----------------------------------------------------
		public TChunkHead(ref TChunk ck) : base()
		{
			m_ckID           = ck.m_ckID;
			m_ckSize         = ck.m_ckSize;
			m_data           = ck.m_data;

			// ck must carry at least 4 data bytes, or 8 when the version is 1.0 or later.
			MemoryStream ms  = new MemoryStream(m_data);
			BinaryReader br  = new BinaryReader(ms);

			m_version        = System.Net.IPAddress.NetworkToHostOrder(br.ReadInt32());
			// Older versions carry no pattern size, so m_pixelNumber stays 0.
			if (m_version >= 0x00010000)
			{
				m_pixelNumber = System.Net.IPAddress.NetworkToHostOrder(br.ReadInt32());
			}

			br.Close();
			ms.Close();
		}

		//---------------------------------------------------
		// 名称 : Write
		// 機能 : 書き込む
		// 引数 : bw					バイナリーライター
		// 戻値 : 書き込んだサイズ
		//         
		// 機能説明 :
		//   書き込む
		//----------------------------------------------------
		public override int Write(ref BinaryWriter bw)
		{
			// The buffer is fixed at 256 bytes with only the first 8 used. The rest stays zero, so
			// a header chunk is always 264 bytes on disk.
			m_data = new byte[256];

			MemoryStream ms = new MemoryStream(m_data);
			BinaryWriter dataWriter = new BinaryWriter(ms);

			dataWriter.Write(System.Net.IPAddress.HostToNetworkOrder(m_version));
			dataWriter.Write(System.Net.IPAddress.HostToNetworkOrder(m_pixelNumber));

			dataWriter.Close();
			ms.Close();

			return base.Write(ref bw);
		}
	}

	//
	// チャンク構造->パス
	//
	public class TChunkPath : TChunk
	{
		/// <summary>
		/// パス
		/// </summary>
		public string		m_path;

		//---------------------------------------------------
		// 名称 : TChunkPath
		// 機能 : コンストラクタ
		// 引数 : なし
		// 戻値 : なし
		//         
		// 機能説明 :
		//   コンストラクタ
		//----------------------------------------------------
		public TChunkPath() : base()
		{
			m_ckID = CKID_PATH;
		}
		//---------------------------------------------------
		// 名称 : TChunkPath
		// 機能 : コンストラクタ
		// 引数 : ck					格納する
		// 戻値 : なし
		//         
		// 機能説明 :
		//   コンストラクタ
		//----------------------------------------------------
		public TChunkPath(ref TChunk ck) : base()
		{
			m_ckID   = ck.m_ckID;
			m_ckSize = ck.m_ckSize;
			m_data   = ck.m_data;

			UTF8Encoding  r_sys = new UTF8Encoding();

			// The whole data block is decoded as the path, so the chunk must hold nothing else.
			m_path = r_sys.GetString(m_data);
		}

		//---------------------------------------------------
		// 名称 : Write
		// 機能 : 書き込む
		// 引数 : bw					バイナリーライター
		// 戻値 : 書き込んだサイズ
		//         
		// 機能説明 :
		//   書き込む
		//----------------------------------------------------
		public override int Write(ref BinaryWriter bw)
		{
			UTF8Encoding  r_sys = new UTF8Encoding();
			// m_path must be set. The chunk size is its UTF-8 byte count, not its character count.
			m_data = r_sys.GetBytes(m_path);

			return base.Write(ref bw);
		}

	}

	//
	// チャンク構造->サムネイル
	//
	public class TChunkThumb : TChunk
	{
		/// <summary>
		/// サムネイル (TFileInfo.m_thumbnail)
		/// </summary>
		public short[]		m_thumbnail;

		//---------------------------------------------------
		// 名称 : TChunkThumb
		// 機能 : コンストラクタ
		// 引数 : なし
		// 戻値 : なし
		//         
		// 機能説明 :
		//   コンストラクタ
		//----------------------------------------------------
		public TChunkThumb() : base()
		{
			m_ckID = CKID_THUMB;
		}

		//---------------------------------------------------
		// 名称 : TChunkThumb
		// 機能 : コンストラクタ
		// 引数 : ck					格納する
		// 戻値 : なし
		//         
		// 機能説明 :
		//   コンストラクタ
		//----------------------------------------------------
		public TChunkThumb(ref TChunk ck) : base()
		{
			m_ckID   = ck.m_ckID;
			m_ckSize = ck.m_ckSize;
			m_data   = ck.m_data;

			// Each cell is 2 bytes, so the chunk size gives the cell count.
			m_thumbnail = new short[m_ckSize / 2];

			MemoryStream ms  = new MemoryStream(m_data);
			BinaryReader br  = new BinaryReader(ms);

			for (int i = 0; i < m_thumbnail.Length; i++)
			{
				m_thumbnail[i] = System.Net.IPAddress.NetworkToHostOrder(br.ReadInt16());
			}

			br.Close();
			ms.Close();
		}

		//---------------------------------------------------
		// 名称 : Write
		// 機能 : 書き込む
		// 引数 : bw					バイナリーライター
		// 戻値 : 書き込んだサイズ
		//         
		// 機能説明 :
		//   書き込む
		//----------------------------------------------------
		public override int Write(ref BinaryWriter bw)
		{
			m_data = new byte[m_thumbnail.Length * 2];

			MemoryStream ms = new MemoryStream(m_data);
			BinaryWriter dataWriter = new BinaryWriter(ms);

			foreach (short cell in m_thumbnail)
			{
				dataWriter.Write(System.Net.IPAddress.HostToNetworkOrder(cell));
			}

			dataWriter.Close();
			ms.Close();

			return base.Write(ref bw);
		}
	}

}
