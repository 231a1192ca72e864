/*
 * Info discards its message; Error passes message and args to Unity's formatted error log.
 */
using System;
using UnityEngine;

public static class Log
{
    public static void Info(String message, params object[] args)
    {
    }

    public static void Error(String message, params object[] args)
    {
        Debug.LogErrorFormat(message, args);
    }


}
