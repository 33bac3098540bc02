/*
 * Static lookup from an integer id to an iOS framework or library path. The static constructor
 * fills it once, before first use. Ids 0 to 31 are system entries built from the two SDK-relative
 * prefixes. Ids 100 to 102 are third-party frameworks under Paths.ThirdParty, which makes them
 * absolute.
 */
using System.Collections.Generic;
using UnityEngine;
using Garmerel.PostBuild.CONST;

namespace Garmerel.PostBuild.iOS
{
    public static class Framework_Finder
    {
        private const string SYSTEM_FRAMEWORK_PREFIX = "System/Library/Frameworks/";
        private const string USR_LIB_PREFIX = "usr/lib/";

        /// <summary>
        /// readonly only stops reassignment of the field; entries can still be added or removed
        /// through it.
        /// </summary>
        public static readonly Dictionary<int, string> idPath;

        static Framework_Finder()
        {
            // Add throws on a duplicate key, so each id may appear once.
            idPath = new Dictionary<int, string>();

            // Ids 32 to 99 are unused, and reading one with the indexer throws
            // KeyNotFoundException.
            idPath.Add(0, SYSTEM_FRAMEWORK_PREFIX + "CoreData.framework");
            idPath.Add(1, USR_LIB_PREFIX + "libsqlite3.dylib");
            idPath.Add(2, USR_LIB_PREFIX + "libz.dylib");
            idPath.Add(3, USR_LIB_PREFIX + "libc++.tbd");
            idPath.Add(4, USR_LIB_PREFIX + "libxml2.2.tbd");
            idPath.Add(5, SYSTEM_FRAMEWORK_PREFIX + "Twitter.framework");
            idPath.Add(6, SYSTEM_FRAMEWORK_PREFIX + "AdSupport.framework");
            idPath.Add(7, SYSTEM_FRAMEWORK_PREFIX + "AudioToolbox.framework");
            idPath.Add(8, SYSTEM_FRAMEWORK_PREFIX + "AVFoundation.framework");
            idPath.Add(9, SYSTEM_FRAMEWORK_PREFIX + "CoreFoundation.framework");
            idPath.Add(10, SYSTEM_FRAMEWORK_PREFIX + "CFNetwork.framework");
            idPath.Add(11, SYSTEM_FRAMEWORK_PREFIX + "CoreGraphics.framework");
            idPath.Add(12, SYSTEM_FRAMEWORK_PREFIX + "CoreImage.framework");
            idPath.Add(13, SYSTEM_FRAMEWORK_PREFIX + "CoreMedia.framework");
            idPath.Add(14, SYSTEM_FRAMEWORK_PREFIX + "CoreLocation.framework");
            idPath.Add(15, SYSTEM_FRAMEWORK_PREFIX + "CoreMotion.framework");
            idPath.Add(16, SYSTEM_FRAMEWORK_PREFIX + "CoreTelephony.framework");
            idPath.Add(17, SYSTEM_FRAMEWORK_PREFIX + "JavaScriptCore.framework");
            idPath.Add(18, SYSTEM_FRAMEWORK_PREFIX + "EventKit.framework");
            idPath.Add(19, SYSTEM_FRAMEWORK_PREFIX + "EventKitUI.framework");
            idPath.Add(20, SYSTEM_FRAMEWORK_PREFIX + "MediaPlayer.framework");
            idPath.Add(21, SYSTEM_FRAMEWORK_PREFIX + "MessageUI.framework");
            idPath.Add(22, SYSTEM_FRAMEWORK_PREFIX + "QuartzCore.framework");
            idPath.Add(23, SYSTEM_FRAMEWORK_PREFIX + "MobileCoreServices.framework");
            idPath.Add(24, SYSTEM_FRAMEWORK_PREFIX + "Security.framework");
            idPath.Add(25, SYSTEM_FRAMEWORK_PREFIX + "StoreKit.framework");
            idPath.Add(26, SYSTEM_FRAMEWORK_PREFIX + "Social.framework");
            idPath.Add(27, SYSTEM_FRAMEWORK_PREFIX + "SystemConfiguration.framework");
            idPath.Add(28, SYSTEM_FRAMEWORK_PREFIX + "UIKit.framework");
            idPath.Add(29, SYSTEM_FRAMEWORK_PREFIX + "WebKit.framework");
            idPath.Add(30, SYSTEM_FRAMEWORK_PREFIX + "CoreBluetooth.framework");
            idPath.Add(31, SYSTEM_FRAMEWORK_PREFIX + "GLKit.framework");
            // Reading Paths.ThirdParty here initialises Paths first, which needs
            // Application.dataPath to be available.
            idPath.Add(100, Paths.ThirdParty + "/Frameworks/" + "PF_Plugins.framework");
            idPath.Add(101, Paths.ThirdParty + "/Frameworks/" + "Appodeal.framework");
            idPath.Add(102, Paths.ThirdParty + "/Frameworks/" + "UnityAds.framework");
        }
    }
}
