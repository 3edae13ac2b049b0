// Stand-in for UnityEngine.Assertions (Assert, AssertionException) and UnityEngine.Profiling (Profiler): checks throw, profiling does nothing.
using System;
using System.Collections.Generic;

namespace UnityEngine.Assertions
{
    public class AssertionException : Exception
    {
        public AssertionException(string _sMessage, string _sUserMessage) : base(_sMessage + (string.IsNullOrEmpty(_sUserMessage) ? "" : "\n" + _sUserMessage)) { }
    }

    public static class Assert
    {
        public static bool raiseExceptions = true;

        static void fail(string _sMessage, string _sUserMessage)
        {
            if (raiseExceptions)
            {
                throw new AssertionException(_sMessage, _sUserMessage);
            }
            Debug.LogAssertion(_sMessage + " " + _sUserMessage);
        }

        public static void AreApproximatelyEqual(float _fExpected, float _fActual, float _fTolerance = 1e-5f, string _sMessage = null) { if (Math.Abs(_fExpected - _fActual) > _fTolerance) fail("Values are not close enough. Expected: " + _fExpected + " But was: " + _fActual, _sMessage); }

        static bool isNull(object _oValue) => _oValue is Object l_oObject ? l_oObject == null : _oValue == null;
        static bool equal<T>(T _oA, T _oB) => _oA is Object || _oB is Object ? (_oA as Object) == (_oB as Object) : EqualityComparer<T>.Default.Equals(_oA, _oB);
    }
}

namespace UnityEngine.Profiling
{
    public static class Profiler
    {
    }
}
