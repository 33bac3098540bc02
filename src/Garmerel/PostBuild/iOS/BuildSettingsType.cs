/*
 * iOS build-setting kinds: linker flags, C flags, header search paths and single-valued flags.
 */
namespace Garmerel.PostBuild.iOS
{
    public enum BuildSettingsType
    {
        LD_FLAGS,
        C_FLAGS,
        HEADER_SEARCH_PATHS,

        SINGLE_VALUED_FLAG
    }
}
