/*
 * Thin wrappers over Unity's log; Error appends its code, so Error("x", 3) logs "x (code 3)".
 */
using UnityEngine;

namespace Core.Debugging
{
    public static class Debugger
    {
        public static void Log(string message)
        {
            Debug.Log(message);
        }

        public static void Error(string message, int code)
        {
            Debug.LogError(message + " (code " + code + ")");
        }
    }
}
