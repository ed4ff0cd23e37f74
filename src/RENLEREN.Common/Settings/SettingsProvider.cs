/*
 * Gives lazy access to the three settings objects, cached separately per thread. The first read of
 * a property on a thread loads it, and later reads on that thread return the same instance.
 */
using System;
using System.Configuration;

namespace RENLEREN.Common.Settings {
    public class SettingsProvider {
        /// <summary>
        /// ThreadStatic gives each thread its own copy, so another thread starts with null and
        /// repeats the loading, including the file checks and possible file creation.
        /// </summary>
        [ThreadStatic]
        private static CommonAppSettings _application;
        [ThreadStatic]
        private static CommonUserSettings _user;
        [ThreadStatic]
        private static SecuritySettings _security;

        public static CommonAppSettings Application {
            get {
                if (_application == null) {
                    LoadApplication();
                }
                return _application;
            }
        }

        public static CommonUserSettings User {
            get {
                if (_user == null) {
                    LoadUser();
                }
                return _user;
            }
        }

        public static SecuritySettings Security {
            get {
                if (_security == null) {
                    LoadSecurity();
                }
                return _security;
            }
        }

        /// <summary>
        /// Application and user settings are constructed, which may write default files, then
        /// merged with their file; security settings come straight from SecuritySettings.Load.
        /// </summary>
        private static void LoadApplication() {
            if (_application == null) {
                _application = new CommonAppSettings();
            }
            _application.MergeFile();
        }

        private static void LoadUser() {
            if (_user == null) {
                _user = new CommonUserSettings();
            }
            _user.MergeFile();
        }

        private static void LoadSecurity() {
            _security = SecuritySettings.Load();
        }
    }
}
