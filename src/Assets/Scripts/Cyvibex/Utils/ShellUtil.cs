/*
 * Run starts no process: it logs a warning naming the command and its arguments and always returns
 * null.
 */
using System.Diagnostics;
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace Cyvibex.Utils
{
    public class ShellUtil
    {
        public static string Run(string cmd, string args)
        {
            string stdout = null;

            UnityEngine.Debug.LogWarning("Tried to run ‘" + cmd + " " + args + "’, but running shell commands allowed only in Unity editor!");

            return stdout;
        }
    }
}
