/*
 * Serializable structs forming a server reply envelope: an error, a redirect, system metadata and
 * a generic payload.
 */
using System;

namespace Garmerel.Server
{
    [Serializable]
    public struct ResponseData<T>
    {
        public ErrorData error;
        public RedirectData redirect;
        /// <summary>
        /// The payload type is chosen by the caller through T, so one envelope shape can wrap
        /// different payload types.
        /// </summary>
        public T response;
        public SystemData system;
    }

    [Serializable]
    public struct ErrorData
    {
        public String type;
        public String message;
        public String meta;
        public String[] stack;
    }

    [Serializable]
    public struct RedirectData
    {
        public String project;
        public String host;
        public String pid;
    }

    [Serializable]
    public struct SystemData
    {
        public String host;
        public String pid;
        public String time;
        public String generation;
    }
}
