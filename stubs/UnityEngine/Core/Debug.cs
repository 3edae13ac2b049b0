// Stand-in for UnityEngine.Debug (logging to stdout, drawing does nothing) and UnityEngine.UnityException.
using System;

namespace UnityEngine
{
    public enum LogType { Error, Assert, Warning, Log, Exception }

    public class UnityException : Exception
    {
        public UnityException() { }
        public UnityException(string _sMessage) : base(_sMessage) { }
    }

    public static class Debug
    {
        static void write(LogType _eType, object _oMessage, string _sStack = "")
        {
            string l_sText = _oMessage == null ? "Null" : _oMessage.ToString();
            string l_sPrefix = _eType == LogType.Log ? "" : "[" + _eType + "] ";
            Console.Out.WriteLine(l_sPrefix + l_sText);
            Application.raiseLog(l_sText, _sStack, _eType);
        }

        public static void Log(object _oMessage) => write(LogType.Log, _oMessage);
        public static void LogWarning(object _oMessage) => write(LogType.Warning, _oMessage);
        public static void LogError(object _oMessage) => write(LogType.Error, _oMessage);
        public static void LogException(Exception _oException)
        {
            write(LogType.Exception, _oException?.GetType().Name + ": " + _oException?.Message, _oException?.StackTrace ?? "");
            Console.Error.WriteLine(_oException);
        }

        /// <summary>
        /// The drawing calls and Break do nothing in this stub, whereas in Unity they draw lines in
        /// the Scene view and pause the Editor.
        /// </summary>
        public static void DrawLine(Vector3 _vStart, Vector3 _vEnd) { }
        public static void DrawLine(Vector3 _vStart, Vector3 _vEnd, Color _oColor, float _fDuration = 0f, bool _bDepthTest = true) { }
        public static void DrawRay(Vector3 _vStart, Vector3 _vDirection, Color _oColor, float _fDuration = 0f, bool _bDepthTest = true) { }
        public static void Break() { }
    }
}
