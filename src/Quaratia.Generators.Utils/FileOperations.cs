using System;
using System.IO;

namespace Quaratia.Generators.Utils {
    public class FileOperations {
        private static string _AppTempPath;
        private static string _RunningInstanceTempPath;
        
        /// <summary>
        /// Only static members are used; no instances are created.
        /// </summary>
        private FileOperations() {}

        /// <summary>
        /// Initializes the paths used for temporary/intermediate generated files.
        /// </summary>
        public static void InitTempPath() {
            // create the file paths used to hold our generated files
            DirectoryInfo temp = new DirectoryInfo(Path.GetTempPath() + "QuaratiaSpecGen");

            // if this directory does not exist let's create it
            if (!temp.Exists) {
                temp.Create();
            }

            _AppTempPath = temp.FullName;
            // A fresh GUID subfolder per run keeps concurrent instances from sharing files;
            // cleanup removes only this folder, never the shared parent.
            _RunningInstanceTempPath = temp.CreateSubdirectory(Guid.NewGuid().ToString()).FullName;
        }

        /// <summary>
        /// Cleans up all temporary generated files.
        /// </summary>
        public static void CleanupTempPath() {
            // Requires a prior InitTempPath(); with the path null, Directory.Delete throws, so a
            // second cleanup call fails.
            Directory.Delete(_RunningInstanceTempPath, true);

            // Clearing both makes the getters throw until InitTempPath() runs again.
            _AppTempPath = null;
            _RunningInstanceTempPath = null;
        }

        /// <summary>
        /// Gets the path containing temporary/intermediate generated files.
        /// </summary>
        public static string AppTempPath {
            get {
                if (_AppTempPath == null) {
                    throw new TempPathException("Call InitTempPath() first");
                }
                return _AppTempPath;
            }
        }

        public static string RunningInstanceTempPath {
            get {
                if (_RunningInstanceTempPath == null) {
                    throw new TempPathException("Call InitTempPath() first");
                }
                return _RunningInstanceTempPath;
            }
        }
    }

    public class TempPathException : ApplicationException {       
        public TempPathException(string message) : base(message) {}
    }
}
