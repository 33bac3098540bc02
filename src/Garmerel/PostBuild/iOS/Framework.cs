/*
 * Names iOS system frameworks and libraries, plus three plugin groups that carry fixed values.
 */
namespace Garmerel.PostBuild.iOS
{
    public enum Framework
    {
        CORE_DATA,
        LIBSQLITE3,
        LIBZ,
        LIBCPP,
        LIBXML22,
        TWITTER,
        ADSUPPORT,

        AUDIO_TOOLBOX,
        AV_FOUNDATION,
        CORE_FOUNDATION,
        CFNETWORK,
        CORE_GRAPHICS,
        CORE_IMAGE,
        CORE_MEDIA,
        CORE_LOCATION,
        CORE_MOTION,
        CORE_TELEPHONE,
        JAVA_SCRIPT_CORE,
        EVENT_KIT,
        EVENT_KIT_UI,
        MEDIA_PLAYER,
        MESSAGE_UI,
        QUARTZ_CORE,
        MOBILE_CORE_SERVICES,
        SECURITY,
        STORE_KIT,
        SOCIAL,
        SYSTEM_CONFIGURATION,
        UI_KIT,
        WEB_KIT,
        CORE_BLUETOOTH,
        GL_KIT,



        /// <summary>
        /// The entries above are numbered implicitly, from CORE_DATA = 0 up to GL_KIT = 31, so
        /// these three are set explicitly from 100 to leave a gap after the system frameworks.
        /// </summary>
        PF_PLUGINS = 100,
        APPODEAL_PLUGINS = 101,

        UNITY_ADS = 102
    }
}
