/*
 * Reduces an image file to a small grid of 12-bit colour cells and compares two such grids cell by
 * cell, counting the cells whose reduced channels differ by more than one step. MakeThumbnail must
 * fill m_thumbnail and m_thumbnailCount on both sides before IsEqualThumbnail is called. A
 * successful comparison writes the resulting match percentage into the other object's m_matchRate.
 */
namespace GGG4W
{
  public class TFileInfo
  {
    public string m_filePath = null;
    public short[] m_thumbnail = null;
    public int m_thumbnailCount = 0;
    public int m_matchRate = 0;

    public TFileInfo()
    { }

    public TFileInfo(string filePath)
    {
      m_filePath = filePath;
    }

    private static int CalcPardon(int thumbnailSize, int pardon)
    {
      // Integer division truncates: 64 cells with pardon 30 gives 1920 / 100 = 19 cells allowed to
      // differ.
      return thumbnailSize * pardon / 100;
    }

    /// <summary>
    /// Returns false on an empty path or an unreadable image; on success the grid has pixelNumber
    /// squared cells.
    /// </summary>
    public bool MakeThumbnail(int pixelNumber)
    {
      if ((m_filePath == null) || (m_filePath.Length == 0))
      {
        return false;
      }

      System.Drawing.Bitmap bmp = null;

      //** ファイルが壊れていると例外が発生し、実効ファイルがクラッシュするのを防止
      try
      {
        bmp = new System.Drawing.Bitmap(m_filePath);
      }
      catch
      {
      }

      if (bmp == null)
      {
        return false;
      }

      int height = pixelNumber;
      int width = pixelNumber;

      m_thumbnailCount = height * width;
      m_thumbnail = new short[m_thumbnailCount];

      // The image is scaled to width by height without keeping its aspect ratio, so every image
      // yields the same cell count for a given pixelNumber.
      System.Drawing.Bitmap tmp = new System.Drawing.Bitmap(bmp, width, height);
      {
        int x;

        for (int y = 0; y < height; y++)
        {
          for (x = 0; x < width; x++)
          {
            System.Drawing.Color color = tmp.GetPixel(x, y);

            // Each channel keeps only its top 4 bits (0 to 15); for example, R = 200 becomes 12.
            int r = color.R >> 4;
            int g = color.G >> 4;
            int b = color.B >> 4;

            // Packs the three nibbles as 0xRGB, so R = 12, G = 5, B = 3 gives 0xC53 = 3155; the
            // value fits in 12 bits and stays positive in a short.
            m_thumbnail[y*width + x] = (short)((r << 8) + (g << 4) + b);
          }
        }
      }

      bmp.Dispose();
      tmp.Dispose();

      return true;
    }

    /// <summary>
    /// 検索対象とサムネイルを比較し、同じかどうか判定する。
    /// </summary>
    public bool IsEqualThumbnail(int bits, int matchRate, ref TFileInfo info)
    {
      // Grids built with different pixelNumber values are never compared.
      if (m_thumbnailCount != info.m_thumbnailCount)
      {
        return false;
      }

      //** しきい値
      int threshold = CalcPardon(m_thumbnailCount, (100 - matchRate));
      int diff = 0;

      for (int i = 0; i < this.m_thumbnailCount; i++)
      {
        int r1 = m_thumbnail[i] >> 8 & 0xF;
        int g1 = m_thumbnail[i] >> 4 & 0xF;
        int b1 = m_thumbnail[i] >> 0 & 0xF;

        int r2 = info.m_thumbnail[i] >> 8 & 0xF;
        int g2 = info.m_thumbnail[i] >> 4 & 0xF;
        int b2 = info.m_thumbnail[i] >> 0 & 0xF;

        // Drops the low (4 - bits) bits of each nibble, so bits = 3 turns the values 0 to 15 into
        // 0 to 7 before comparing.
        int bit_mask = 4 - bits;
        r1 >>= bit_mask;
        g1 >>= bit_mask;
        b1 >>= bit_mask;
        r2 >>= bit_mask;
        g2 >>= bit_mask;
        b2 >>= bit_mask;

        // A cell counts as different when any channel differs by more than one reduced step; &&
        // binds tighter than ||, so each line is one channel test.
        if ((r1 != r2) && (r1+1 != r2) && (r1-1 != r2) ||
            (g1 != g2) && (g1+1 != g2) && (g1-1 != g2) ||
			(b1 != b2) && (b1+1 != b2) && (b1-1 != b2))
        {
          diff++;

          //** 許容値を越えたらそこで判定を終了
          if (diff > threshold)
          {
            return false;
          }
          continue;
        }
      }

      // Only reached when diff stayed within the threshold; for example, 64 cells with 5 differing
      // gives 59 * 100 / 64 = 92.
      info.m_matchRate = (m_thumbnailCount - diff) * 100 / m_thumbnailCount;

      return true;
    }

    /// <summary>
    /// 画像ファイルかどうかチェックする。
    /// </summary>
    /// <param name="filePath"></param>
    /// <returns></returns>
    public static bool checkGraphicFile(string filePath)
    {
      TFileInfo info = new TFileInfo(filePath);

      // Any file the platform can open as a bitmap passes; 8 gives a 64-cell grid.
      return info.MakeThumbnail(8);
    }
  }
}
