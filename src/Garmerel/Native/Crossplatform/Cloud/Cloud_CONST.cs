/*
 * String names for cloud save slots: a main save and an auth-save prefix.
 */
using System;

namespace Garmerel.Native.Crossplatform.Cloud
{
    public static class Cloud_CONST
    {
        public const String MAIN_SAVE = "holy_td";

        public const String AUTH_SAVE_PREFIX = "auth_save";
    }
}
