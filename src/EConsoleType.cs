/*
 * Lists five console message kinds: log, assert, warning, error and exception.
 */
using UnityEngine;
using System;

public enum EConsoleType
{
    Log,
    Assert,
    Warning,
    Error,
    Exception
}
