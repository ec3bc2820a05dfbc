/*
 * Static entry point for embedded resources. It loads images by type or from hex text, supplies a
 * built-in table of character rows, and finds and loads art resources under a fixed name prefix.
 * It also reads an embedded JSON build record. Every resource read goes through one shared
 * IObsResourceLoader. The art and raw-resource methods take the _Baton lock, which also guards the
 * shared Random and the lazily filled art list.
 */
using ObservatoryLib.Drawing;
using System;
using System.ComponentModel.Design;
using System.Linq;
using System.Text;
using System.Text.Json;

namespace ObservatoryLib {
    public static class ObsResources {

        private static IObsResourceLoader _Loader = new ObsResourceLoader();
        private static object _Baton = new object();
        /// <summary>
        /// Prefix of every art resource name. AvailableArt strips it and LoadArt adds it back, so
        /// both must use this same string.
        /// </summary>
        private const string _ArtDirectory = "Observatory.Standard.ObsResources.Data.Art.";
        /// <summary>
        /// A Random instance must not be used from several threads at once, so LoadRandomArt only
        /// calls Next while holding _Baton.
        /// </summary>
        private static Random _Random = new Random();
        private const string _BuildInfoName = "Observatory.Standard.ObsResources.ObsBuildInfo.txt";

        /// <summary>
        /// Cache behind AvailableArt; it stays null until the first read of that property fills it,
        /// and direct reads before then see null.
        /// </summary>
        public static string[] _AvailableArt;


        /// <summary>
        /// Decodes the hex text with StringToByteArray and builds a Bitmap from the resulting
        /// bytes.
        /// </summary>
        public static Bitmap LoadImageFromHex(string hex) => Bitmap.FromBytes(StringToByteArray(hex));

        /// <summary>
        /// Converts each pair of hex digits to one byte, in either letter case: "0aFF" has length
        /// 4, so it gives the 2-byte array {0x0A, 0xFF}. The length must be even. With 3 characters
        /// the array has one slot, and at i = 2 Substring(2, 2) runs past the end and throws. A
        /// non-hex pair makes Convert.ToByte throw a FormatException.
        /// </summary>
        public static byte[] StringToByteArray(string hex) {
            int l = hex.Length;
            byte[] bytes = new byte[l / 2];
            for(int i = 0; i < l; i+=2) {
                bytes[i/2] = Convert.ToByte(hex.Substring(i,2), 16);
            }
            return bytes;
        }

        /// <summary>
        /// _Loader is an ObsResourceLoader, so this call ends in ObsResourcesData.LoadImage.
        /// </summary>
        public static Bitmap LoadImage(ObsResourceType type) => _Loader.LoadResource(type);

        /// <summary>
        /// Each row has five comma-separated fields, and the first field runs from 0 to 255 in
        /// order. Decimals use '.', and one value is in exponent form (E-05), so
        /// CharBitmapSource parses the sizes with the invariant culture.
        /// </summary>
        public static string[] LoadCharIndices( ) {
            // The literal ends with '\n', so the Split below returns 257 entries: the 256 rows in
            // index order, then a final empty string that callers must skip or tolerate.
            const string text = 
"0,0,0,-0.2169647,79\n" +
"1,6,0,75.79833,79\n" +
"2,87,0,-0.2169647,79\n" +
"3,93,0,-0.2169647,79\n" +
"4,99,0,-0.2169647,79\n" +
"5,105,0,-0.2169647,79\n" +
"6,111,0,-0.2169647,79\n" +
"7,117,0,-0.2169647,79\n" +
"8,123,0,-0.2169647,79\n" +
"9,129,0,266.8448,79\n" +
"10,401,0,-0.2169647,79\n" +
"11,407,0,-0.2169647,79\n" +
"12,413,0,-0.2169647,79\n" +
"13,419,0,-0.2169647,79\n" +
"14,425,0,-0.2169647,79\n" +
"15,431,0,-0.2169647,79\n" +
"16,437,0,-0.2169647,79\n" +
"17,443,0,-0.2169647,79\n" +
"18,449,0,-0.2169647,79\n" +
"19,455,0,-0.2169647,79\n" +
"20,461,0,-0.2169647,79\n" +
"21,467,0,-0.2169647,79\n" +
"22,473,0,-0.2169647,79\n" +
"23,479,0,-0.2169647,79\n" +
"24,485,0,-0.2169647,79\n" +
"25,491,0,-0.2169647,79\n" +
"26,497,0,-0.2169647,79\n" +
"27,503,0,-0.2169647,79\n" +
"28,509,0,-0.2169647,79\n" +
"29,515,0,-0.2169647,79\n" +
"30,521,0,-0.2169647,79\n" +
"31,527,0,-0.2169647,79\n" +
"32,533,0,22.81746,79\n" +
"33,561,0,19.87033,79\n" +
"34,586,0,24.87909,79\n" +
"35,616,0,38.88146,79\n" +
"36,660,0,38.88146,79\n" +
"37,704,0,61.86597,79\n" +
"38,771,0,46.79645,79\n" +
"39,823,0,13.80894,79\n" +
"40,842,0,23.84511,79\n" +
"41,871,0,23.84511,79\n" +
"42,900,0,26.82461,79\n" +
"43,932,0,40.80076,79\n" +
"44,978,0,19.87033,79\n" +
"45,0,84,23.84511,79\n" +
"46,29,84,19.87033,79\n" +
"47,54,84,19.87033,79\n" +
"48,79,84,38.88146,79\n" +
"49,123,84,38.88146,79\n" +
"50,167,84,38.88146,79\n" +
"51,211,84,38.88146,79\n" +
"52,255,84,38.88146,79\n" +
"53,299,84,38.88146,79\n" +
"54,343,84,38.88146,79\n" +
"55,387,84,38.88146,79\n" +
"56,431,84,38.88146,79\n" +
"57,475,84,38.88146,79\n" +
"58,519,84,19.87033,79\n" +
"59,544,84,19.87033,79\n" +
"60,569,84,40.80076,79\n" +
"61,615,84,40.80076,79\n" +
"62,661,84,40.80076,79\n" +
"63,707,84,38.88146,79\n" +
"64,751,84,69.79371,79\n" +
"65,826,84,46.79645,79\n" +
"66,878,84,46.79645,79\n" +
"67,930,84,49.87608,79\n" +
"68,0,168,49.87608,79\n" +
"69,55,168,46.79645,79\n" +
"70,107,168,42.85663,79\n" +
"71,155,168,53.8166,79\n" +
"72,214,168,49.87608,79\n" +
"73,269,168,19.87033,79\n" +
"74,294,168,34.84016,79\n" +
"75,334,168,46.79645,79\n" +
"76,386,168,38.88146,79\n" +
"77,430,168,57.79185,79\n" +
"78,493,168,49.87608,79\n" +
"79,548,168,53.8166,79\n" +
"80,607,168,46.79645,79\n" +
"81,659,168,53.8166,79\n" +
"82,718,168,49.87608,79\n" +
"83,773,168,46.79645,79\n" +
"84,825,168,42.85663,79\n" +
"85,873,168,49.87608,79\n" +
"86,928,168,46.79645,79\n" +
"87,0,252,65.80829,79\n" +
"88,71,252,46.79645,79\n" +
"89,123,252,46.79645,79\n" +
"90,175,252,42.85663,79\n" +
"91,223,252,19.87033,79\n" +
"92,248,252,19.87033,79\n" +
"93,273,252,19.87033,79\n" +
"94,298,252,32.82335,79\n" +
"95,336,252,38.78568,79\n" +
"96,380,252,23.84511,79\n" +
"97,409,252,38.88146,79\n" +
"98,453,252,38.88146,79\n" +
"99,497,252,34.84016,79\n" +
"100,537,252,38.88146,79\n" +
"101,581,252,38.88146,79\n" +
"102,625,252,19.87033,79\n" +
"103,650,252,38.88146,79\n" +
"104,694,252,38.88146,79\n" +
"105,738,252,15.85575,79\n" +
"106,759,252,15.85575,79\n" +
"107,780,252,34.84016,79\n" +
"108,820,252,15.85575,79\n" +
"109,841,252,57.79185,79\n" +
"110,904,252,38.88146,79\n" +
"111,948,252,38.88146,79\n" +
"112,0,336,38.88146,79\n" +
"113,44,336,38.88146,79\n" +
"114,88,336,23.84511,79\n" +
"115,117,336,34.84016,79\n" +
"116,157,336,19.87033,79\n" +
"117,182,336,38.88146,79\n" +
"118,226,336,34.84016,79\n" +
"119,266,336,49.87608,79\n" +
"120,321,336,34.84016,79\n" +
"121,361,336,34.84016,79\n" +
"122,401,336,34.84016,79\n" +
"123,441,336,23.84334,79\n" +
"124,470,336,18.82957,79\n" +
"125,494,336,23.84334,79\n" +
"126,523,336,40.80076,79\n" +
"127,569,336,-0.2169647,79\n" +
"128,575,336,-0.2169647,79\n" +
"129,581,336,-0.2169647,79\n" +
"130,587,336,37.83829,79\n" +
"131,630,336,37.83829,79\n" +
"132,673,336,-0.2169647,79\n" +
"133,679,336,-0.2169647,79\n" +
"134,685,336,37.83829,79\n" +
"135,728,336,37.83829,79\n" +
"136,771,336,27.88314,79\n" +
"137,804,336,59.85844,79\n" +
"138,869,336,36.80012,79\n" +
"139,911,336,37.83829,79\n" +
"140,0,420,75.86806,79\n" +
"141,81,420,-0.2169647,79\n" +
"142,87,420,-0.2169647,79\n" +
"143,93,420,-0.2169647,79\n" +
"144,99,420,-0.2169647,79\n" +
"145,105,420,15.80656,79\n" +
"146,126,420,15.80656,79\n" +
"147,147,420,31.8833,79\n" +
"148,184,420,31.8833,79\n" +
"149,221,420,-0.2169647,79\n" +
"150,227,420,40.81181,79\n" +
"151,273,420,75.87463,79\n" +
"152,354,420,25.79679,79\n" +
"153,385,420,70.85704,79\n" +
"154,461,420,27.88314,79\n" +
"155,494,420,19.85106,79\n" +
"156,519,420,42.83447,79\n" +
"157,567,420,-0.2169647,79\n" +
"158,573,420,-0.2169647,79\n" +
"159,579,420,52.87755,79\n" +
"160,637,420,2.288818E-05,79\n" +
"161,643,420,19.87033,79\n" +
"162,668,420,38.88146,79\n" +
"163,712,420,38.88146,79\n" +
"164,756,420,38.88146,79\n" +
"165,800,420,38.88146,79\n" +
"166,844,420,18.82957,79\n" +
"167,868,420,38.88146,79\n" +
"168,912,420,23.84511,79\n" +
"169,941,420,50.88525,79\n" +
"170,0,504,25.82041,79\n" +
"171,31,504,38.88146,79\n" +
"172,75,504,40.80076,79\n" +
"173,121,504,-0.2169647,79\n" +
"174,127,504,50.88525,79\n" +
"175,183,504,34.84016,79\n" +
"176,223,504,27.87213,79\n" +
"177,256,504,40.80076,79\n" +
"178,302,504,23.84511,79\n" +
"179,331,504,23.84511,79\n" +
"180,360,504,23.84511,79\n" +
"181,389,504,38.88146,79\n" +
"182,433,504,37.8783,79\n" +
"183,476,504,19.87033,79\n" +
"184,501,504,23.84511,79\n" +
"185,530,504,23.84511,79\n" +
"186,559,504,25.86082,79\n" +
"187,590,504,38.88146,79\n" +
"188,634,504,57.85763,79\n" +
"189,697,504,57.85763,79\n" +
"190,760,504,57.85763,79\n" +
"191,823,504,38.88146,79\n" +
"192,867,504,46.79645,79\n" +
"193,919,504,46.79645,79\n" +
"194,971,504,46.79645,79\n" +
"195,0,588,46.79645,79\n" +
"196,52,588,46.79645,79\n" +
"197,104,588,46.79645,79\n" +
"198,156,588,68.85191,79\n" +
"199,230,588,49.87608,79\n" +
"200,285,588,46.79645,79\n" +
"201,337,588,46.79645,79\n" +
"202,389,588,46.79645,79\n" +
"203,441,588,46.79645,79\n" +
"204,493,588,19.87033,79\n" +
"205,518,588,19.87033,79\n" +
"206,543,588,19.87033,79\n" +
"207,568,588,19.87033,79\n" +
"208,593,588,49.87608,79\n" +
"209,648,588,49.87608,79\n" +
"210,703,588,53.8166,79\n" +
"211,762,588,53.8166,79\n" +
"212,821,588,53.8166,79\n" +
"213,880,588,53.8166,79\n" +
"214,939,588,53.8166,79\n" +
"215,0,672,40.80076,79\n" +
"216,46,672,53.8166,79\n" +
"217,105,672,49.87608,79\n" +
"218,160,672,49.87608,79\n" +
"219,215,672,49.87608,79\n" +
"220,270,672,49.87608,79\n" +
"221,325,672,46.79645,79\n" +
"222,377,672,46.79645,79\n" +
"223,429,672,42.85663,79\n" +
"224,477,672,38.88146,79\n" +
"225,521,672,38.88146,79\n" +
"226,565,672,38.88146,79\n" +
"227,609,672,38.88146,79\n" +
"228,653,672,38.88146,79\n" +
"229,697,672,38.88146,79\n" +
"230,741,672,61.86597,79\n" +
"231,808,672,34.84016,79\n" +
"232,848,672,38.88146,79\n" +
"233,892,672,38.88146,79\n" +
"234,936,672,38.88146,79\n" +
"235,980,672,38.88146,79\n" +
"236,0,756,15.85575,79\n" +
"237,21,756,15.85575,79\n" +
"238,42,756,15.85575,79\n" +
"239,63,756,15.85575,79\n" +
"240,84,756,38.88146,79\n" +
"241,128,756,38.88146,79\n" +
"242,172,756,38.88146,79\n" +
"243,216,756,38.88146,79\n" +
"244,260,756,38.88146,79\n" +
"245,304,756,38.88146,79\n" +
"246,348,756,38.88146,79\n" +
"247,392,756,40.80076,79\n" +
"248,438,756,38.88146,79\n" +
"249,482,756,38.88146,79\n" +
"250,526,756,38.88146,79\n" +
"251,570,756,38.88146,79\n" +
"252,614,756,38.88146,79\n" +
"253,658,756,34.84016,79\n" +
"254,698,756,38.88146,79\n" +
"255,742,756,34.84016,79\n";


            return text.Split( '\n'); 
        }

        public static string[] AvailableArt { 
            get {
                // The lock makes sure the list is built only once. Every later caller gets the
                // same array instance, so a change to one of its elements is seen by everyone.
                lock(_Baton) {
                    if(_AvailableArt == null) {
                        // Keeps only names that start with the art prefix, then removes it: a
                        // resource named _ArtDirectory + "sky.png" is listed as "sky.png".
                        // StartsWith without a comparison argument uses the current culture.
                        _AvailableArt = _Loader.GetAvailableResourceNames()
                            .Where(i => i.StartsWith(_ArtDirectory))
                            .Select(i => i.Substring(_ArtDirectory.Length))
                            .ToArray();
                    }
                    return _AvailableArt;
                }
            } 
        }

        /// <summary>
        /// Expects a name as listed by AvailableArt; it adds the art prefix back and decodes the
        /// embedded bytes as a Bitmap.
        /// </summary>
        public static Bitmap LoadArt(string name) {
            lock(_Baton) {
                return Bitmap.FromBytes(_Loader.GetResourceByName(_ArtDirectory + name));
            }
        }
        public static byte[] LoadResource(string name) {
            // Unlike LoadArt, this uses the name exactly as given, so it must be the full manifest
            // name; an unknown name returns null from the loader.
            lock(_Baton) return _Loader.GetResourceByName(name);
        } 

        public static Bitmap LoadRandomArt() {
            // Monitor locks are reentrant, so holding _Baton here while AvailableArt and LoadArt
            // take it again does not deadlock. If there are no art resources, Next(0) returns 0
            // and indexing the empty array throws IndexOutOfRangeException.
            lock(_Baton) return LoadArt(AvailableArt[_Random.Next(AvailableArt.Length)]);
        } 

        /// <summary>
        /// Build record stored as JSON in the embedded build-info resource; GetBuildInfo reads it
        /// back through ParseJson.
        /// </summary>
        public class BuildDiagnosticInfo {
            public BuildVersion             Version;
            public DateTime                 BuildTimeUtc;
            public Guid                     BuildId;
            public string                   Notes;

            /// <summary>
            /// When deserializing, System.Text.Json builds the object through this single public
            /// constructor. It matches each parameter to the field of the same name regardless of
            /// case, so renaming a parameter breaks reading.
            /// </summary>
            public BuildDiagnosticInfo(BuildVersion version, DateTime buildTimeUtc, Guid buildId, string notes) {
                Version = version;
                BuildTimeUtc = buildTimeUtc;
                BuildId = buildId;
                Notes = notes;
            }

            public string JsonString() => JsonSerializer.Serialize(this, Options());
            public static BuildDiagnosticInfo ParseJson(string text) => JsonSerializer.Deserialize<BuildDiagnosticInfo>(text, Options());

            /// <summary>
            /// IncludeFields is required because every member here and in BuildVersion is a public
            /// field rather than a property; without it the serializer would write and read no
            /// values.
            /// </summary>
            private static JsonSerializerOptions Options() => new JsonSerializerOptions() {
                    IncludeFields = true,
                    WriteIndented = true,
                };
                
        }

        /// <summary>
        /// Dotted version number. Local = -1 marks a three-part version, which ToString prints
        /// without a fourth part.
        /// </summary>
        public struct BuildVersion {
            public int Major;            
            public int Minor;           
            public int Patch; 
            public int Local; 

            public BuildVersion(int major, int minor, int patch, int local) {
                Major = major;
                Minor = minor;
                Patch = patch;
                Local = local;
            }

            public BuildVersion IncrementLocal() {
                return new BuildVersion(Major, Minor, Patch, Local + 1);
            }

            public BuildVersion IncrementPatch() {
                return new BuildVersion(Major, Minor, Patch+1, 0);
            }

            public static BuildVersion Parse(string line) {
                var tokens = line.Split('.').Select(i => int.Parse(i)).ToArray();
                var local = tokens.Length == 4? tokens[3] : -1;
                return new BuildVersion(
                    tokens[0], 
                    tokens[1], 
                    tokens[2],  
                    local
                );
            }

            /// <summary>
            /// Reverses Parse for valid input: it always writes Major, Minor and Patch, and adds
            /// ".Local" only when Local is zero or more.
            /// </summary>
            public override string ToString() {
                var rv = "" + Major + "." + Minor + "." + Patch;
                if(Local >= 0) rv += "." + Local; 
                return rv;
            }
        }
        /// <summary>
        /// Returns null when the build-info resource is missing or cannot be parsed. json is null
        /// only when the resource is missing; otherwise it holds the decoded UTF-8 text, even if
        /// parsing then fails.
        /// </summary>
        public static BuildDiagnosticInfo GetBuildInfo(out string json) {
            json = null;
            var data = _Loader.GetResourceByName(_BuildInfoName);         
            // can work without. 
            if(data == null) return null;
            json = Encoding.UTF8.GetString(data);
            try {
                return BuildDiagnosticInfo.ParseJson(json);
            } 
            catch(Exception) {
                return null;
            }
        } 
    }

}
