using System.IO;
using Microsoft.Win32;

namespace ZenriVel.DotNetShared
{
    /// <summary>
    /// Enumerate known folders of the application suite.
    /// The folders are looked up in the current user's registry settings.
    /// </summary>
    public static class RALLEREXPath
    {
        /// <summary>
        /// Each ID maps to a stored setting name in RegistryValueName.
        /// </summary>
        public enum enumRALLEREXPathID
        {
            APP = 0,
            USER_DATA = 1,
            SEQUENCES = 2,
            MEDIA = 3,
            CLIPBOARDS = 4,
            VISUALIZATIONS = 5,
            KEY_MAPS = 6,
            RALLEREX_INTERNAL = 7,
            CANONICAL_AUDIO = 8,
            NETWORK_PREF = 9,
            NETWORK_EXPORT = 10
        }

        public enum enumPEPathID
        {
            /// <summary>
            /// BASE resolves to the PixelEditor folder itself.
            /// </summary>
            BASE = 0,
            CURVES = 1,
            EFFECT_PLUGINS = 2,
            PROPS = 3,
            FAVORITES = 4
        }

        /// <summary>
        /// These strings must match the value names already stored in the user's Shared settings.
        /// Renaming one loses the saved folder. An unlisted ID yields an empty name.
        /// </summary>
        private static string RegistryValueName(enumRALLEREXPathID pathID)
        {
            switch (pathID)
            {
                case enumRALLEREXPathID.APP:
                    return "AppPath";
                case enumRALLEREXPathID.USER_DATA:
                    return "UserDataPath";
                case enumRALLEREXPathID.SEQUENCES:
                    return "NonAudioPath";
                case enumRALLEREXPathID.MEDIA:
                    return "AudioPath";
                case enumRALLEREXPathID.CLIPBOARDS:
                    return "ClipboardsPath";
                case enumRALLEREXPathID.VISUALIZATIONS:
                    return "VisualizationsPath";
                case enumRALLEREXPathID.KEY_MAPS:
                    return "KeyMapsPath";
                case enumRALLEREXPathID.RALLEREX_INTERNAL:
                    return "RALLEREXInternalPath";
                case enumRALLEREXPathID.CANONICAL_AUDIO:
                    return "CanonicalAudioPath";
                case enumRALLEREXPathID.NETWORK_PREF:
                    return "NetworkPath";
                case enumRALLEREXPathID.NETWORK_EXPORT:
                    return "NetworkExportPath";
            }
            return string.Empty;
        }

        /// <summary>
        /// This is the directory where PE looks for various files.  All of them are
        /// built below GetDirectory( RALLEREXPath.enumRALLEREXPathID.USER_DATA ) + "\\PixelEditor".
        /// </summary>
        /// <param name="pathID">The directory type to look up.</param>
        /// <returns>The respective path.</returns>
        public static string GetDirectory(enumPEPathID pathID)
        {
            // If USER_DATA is not set, Path.Combine gives the bare relative "PixelEditor", so
            // every result here is relative to the current directory.
            string userDataPath = GetDirectory(enumRALLEREXPathID.USER_DATA);
            string basePath = System.IO.Path.Combine(userDataPath, "PixelEditor");

            switch (pathID)
            {
                case enumPEPathID.CURVES:
                    return System.IO.Path.Combine(basePath, "Curves");
                case enumPEPathID.EFFECT_PLUGINS:
                    return System.IO.Path.Combine(basePath, "EffectPlugins");
                case enumPEPathID.PROPS:
                    return System.IO.Path.Combine(basePath, "Props");
                case enumPEPathID.FAVORITES:
                    return System.IO.Path.Combine(basePath, "Favorites");
            }

            // BASE and any unlisted ID end here.
            return basePath;
        }

        /// <summary>
        /// Query the directory path an application within the suite would use for writing data files.
        /// </summary>
        /// <param name="pathID">An ID value enumerating the possible paths.</param>
        /// <returns>A string but empty if the path ID is unrecognized.</returns>
        public static string GetDirectory(enumRALLEREXPathID pathID)
        {
            return RALLEREXRegistry.GetDirectory(RegistryValueName(pathID));
        }

        public static string ResolveFilePath(string filename, enumRALLEREXPathID pathID)
        {
            // Null or empty input yields an empty string, not the folder itself.
            if (string.IsNullOrEmpty(filename))
                return string.Empty;

            // if the filename is absolute, then use it as-is...
            if (Path.IsPathRooted(filename))
                return filename;

            string dir = GetDirectory(pathID);
            // When the folder is not configured, the result is empty rather than a bare relative
            // filename.
            if (string.IsNullOrEmpty(dir))
                return string.Empty;

            // For example, "show.lms" with a SEQUENCES folder of C:\Seq gives C:\Seq\show.lms.
            return Path.Combine(dir, filename);
        }

        public static string SupportedMediaFileFilter()
        {
            // Alternates description and pattern, separated by '|', in the file dialog Filter
            // format. A new entry needs both halves or the dialog rejects the whole string.
            return "All Supported Files|*.aif;*.aifc;*.aiff;*.mid;*.midi;*.rmi;*.mp2;*.mp3;*.mp4;*.mpa;*.m4a;*.au;*.snd;*.wav;*.wma;*.avi;*.mpe;*.mpeg;*.mpg;*.m1v;*.asf;*.wm;*.wmv|Audio Files|*.aif;*.aifc;*.aiff;*.mid;*.midi;*.rmi;*.mp2;*.mp3;*.mpa;*.m4a;*.au;*.snd;*.wav;*.wma|- AIF (*.aif, *.aifc, *.aiff)|*.aif;*.aifc;*.aiff|- MIDI (*.mid, *.midi, *.rmi)|*.mid;*.midi;*.rmi|- MPEG Audio (*.mp2, *.mp3, *.mpa, *.m4a)|*.mp2;*.mp3;*.mpa;*m4a|- Sound (*.au, *.snd)|*.au;*.snd|- WAV (*.wav)|*.wav|- Windows Media Audio (*.wma)|*.wma|Video Files|*.avi;*.mpe;*.mpeg;*.mpg;*.mp4;*.m1v;*.asf;*.wm;*.wmv|- AVI (*.avi)|*.avi|- MPEG Video (*.mpe, *.mpeg, *.mpg, *.mp4, *.m1v)|*.mpe;*.mpeg;*.mpg;*.mp4;*.m1v|- Windows Media Video (*.asf, *.wm, *.wmv)|*.asf;*.wm;*.wmv|All Files|*.*";
        }
    }
}
