/*
 * Reads resources embedded in this library's assembly, either as whole byte arrays or as a list of
 * names, and passes typed image requests on to ObsResourcesData.LoadImage. The assembly handle is
 * looked up once and then reused.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ObservatoryLib.Drawing;

namespace ObservatoryLib {
    public class ObsResourceLoader : IObsResourceLoader {

        private static object _Baton = new object();
        private static System.Reflection.Assembly __Assembly;
        private static System.Reflection.Assembly _Assembly { 
            get {
                // GetExecutingAssembly returns the assembly that holds this code, so the names
                // come from this library.
                if(__Assembly == null) {
                    __Assembly = System.Reflection.Assembly.GetExecutingAssembly();
                }
                return __Assembly;
            } 
        }

        public byte[] GetResourceByName(string name) {
            var s = _Assembly.GetManifestResourceStream(name);
            // A missing name returns null instead of throwing.
            if(s == null) return null;
            var ms = new System.IO.MemoryStream();
            s.CopyTo(ms);
            return ms.ToArray();
        }

        public Bitmap LoadResource(ObsResourceType type) {
            return ObsResourcesData.LoadImage(type);
        }
        public string[] GetAvailableResourceNames() => 
            _Assembly.GetManifestResourceNames();
    }
}
