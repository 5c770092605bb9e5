/*
 * Stores the program's user preferences (window placement and size, three paths, bits, match rate,
 * pixel number and search method) as public fields, and persists them as XML through XmlSerializer
 * in a file under the user's application data folder. Beginning loads that file into the current
 * instance, and Ending writes the instance back, creating the folder first if it is missing.
 * Clone, CopyFrom and Equals let a second instance be copied from and compared with this one field
 * by field.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using System.Windows.Forms;
using System.Drawing;

namespace GGG4W
{
    public class TSetting
    {
        /// <summary>
        /// A successful load in Beginning restamps version with this value.
        /// </summary>
        private const Int32 CURRENT_PREF_VERSION = 0x0100;
        public Int32 version = CURRENT_PREF_VERSION;
        public Point location;
        public Int32 windowHeight;
        public Int32 windowWidth;
        public Int32 bits = 3;
        public String targetFilePath; /* target file path */
        public String topDirPath; /* top path */
        public String indexFilePath; /* index file */
        public Int32 matchRate = 70; /* match rate */
        public Int32 pixelNumber = 8; /* pixel number */
        public Int32 searchMethod = TGraphicSearch.SEARCH_DIRECTORY;

    public TSetting()
    {
    }

    /// <summary>
    /// Copies every field, including version, by plain assignment. Strings are immutable, so the
    /// two instances share no state that can change. Passing null throws NullReferenceException.
    /// </summary>
    public void CopyFrom( TSetting s )
    {
        version = s.version;
        location = s.location;
        windowHeight = s.windowHeight;
        windowWidth = s.windowWidth;
        targetFilePath = s.targetFilePath;
        topDirPath = s.topDirPath;
        indexFilePath = s.indexFilePath;
        bits = s.bits;
        matchRate = s.matchRate;
        pixelNumber = s.pixelNumber;
        searchMethod = s.searchMethod;
    }

    public TSetting Clone()
    {
        TSetting target = new TSetting();
        target.CopyFrom( this );
        return target;
    }

    /// <summary>
    /// Compares every field except version. This is an overload, not an override of object.Equals,
    /// so collections that call object.Equals do not use it.
    /// </summary>
    public Boolean Equals( TSetting s )
    {
        return
            s.location == location &&
                s.windowHeight == windowHeight &&
                s.windowWidth == windowWidth &&
                s.targetFilePath == targetFilePath &&
                s.topDirPath == topDirPath &&
                s.indexFilePath == indexFilePath &&
                s.bits == bits &&
                s.matchRate == matchRate &&
                s.pixelNumber == pixelNumber &&
                s.searchMethod == searchMethod;
    }


    static String GetSettingDirPath()
    {
        return Path.Combine(
            System.Environment.GetFolderPath( System.Environment.SpecialFolder.ApplicationData ),
            "IXRAVIK" );
    }



    static String GetSettingFilePath()
    {
        return Path.Combine( GetSettingDirPath(), "GGG4W.setting" );
    }



        /// <summary>
        /// Returns true only when the file opens and yields a nonzero version. Otherwise this
        /// instance is left unchanged.
        /// </summary>
        public Boolean Beginning()
    {
        Boolean rc = false;
        TSetting pre = new TSetting();

        XmlSerializer xs = new XmlSerializer( typeof( TSetting ) );

        FileStream fs = null;
        try
        {
            // FileMode.Open throws when the file is missing, and the catch takes any open failure
            // as no saved settings.
            fs = new FileStream( GetSettingFilePath(), FileMode.Open );
        }
        catch
        {
            fs = null;
        }
        if ( fs != null )
        {
            try
            {
                pre = (TSetting) xs.Deserialize( fs );
            }
            catch
            {
                // A corrupt or unreadable file is taken as no saved settings, like one without a
                // version.
                pre.version = 0;
            }

            fs.Close();

            switch ( pre.version )
            {
                case 0:
                    break;
                default:
                    CopyFrom( pre );
                    // Whatever version was loaded, the instance now carries the current one.
                    version = CURRENT_PREF_VERSION;
                    rc = true;
                    break;
            }
        }
        return rc;
    }



    /// <summary>
    /// FileMode.Create truncates any existing file. If serialization fails, the stream is closed in
    /// the finally block and the exception propagates, so true is not returned.
    /// </summary>
    public Boolean Ending()
    {
        Boolean rc = false;
        String prefDir = GetSettingDirPath();

        if ( Directory.Exists( prefDir ) == false )
        {
            Directory.CreateDirectory( prefDir );
        }

        XmlSerializer xs = new XmlSerializer( typeof( TSetting ) );

        FileStream fs = new FileStream( GetSettingFilePath(), FileMode.Create );
        if ( fs != null )
        {
            try
            {
                xs.Serialize( fs, this );
            }
            finally
            {
                fs.Close();
            }

            rc = true;
        }
        return rc;
    }

    }  /* class TSetting */
}
