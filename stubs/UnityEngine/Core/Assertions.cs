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

        public static void IsTrue(bool _bCondition, string _sMessage = null) { if (!_bCondition) fail("Value was False", _sMessage); }
        public static void IsFalse(bool _bCondition, string _sMessage = null) { if (_bCondition) fail("Value was True", _sMessage); }
        public static void IsNull<T>(T _oValue, string _sMessage = null) where T : class { if (!isNull(_oValue)) fail("Value was not Null", _sMessage); }
        public static void IsNotNull<T>(T _oValue, string _sMessage = null) where T : class { if (isNull(_oValue)) fail("Value was Null", _sMessage); }
        public static void AreEqual<T>(T _oExpected, T _oActual, string _sMessage = null) { if (!equal(_oExpected, _oActual)) fail("Values are not equal. Expected: " + _oExpected + " But was: " + _oActual, _sMessage); }
        public static void AreNotEqual<T>(T _oExpected, T _oActual, string _sMessage = null) { if (equal(_oExpected, _oActual)) fail("Values are equal: " + _oActual, _sMessage); }
        public static void AreApproximatelyEqual(float _fExpected, float _fActual, float _fTolerance = 1e-5f, string _sMessage = null) { if (Math.Abs(_fExpected - _fActual) > _fTolerance) fail("Values are not close enough. Expected: " + _fExpected + " But was: " + _fActual, _sMessage); }
        public static void AreApproximatelyEqual(float _fExpected, float _fActual, string _sMessage) => AreApproximatelyEqual(_fExpected, _fActual, 1e-5f, _sMessage);

        static bool isNull(object _oValue) => _oValue is Object l_oObject ? l_oObject == null : _oValue == null;
        static bool equal<T>(T _oA, T _oB) => _oA is Object || _oB is Object ? (_oA as Object) == (_oB as Object) : EqualityComparer<T>.Default.Equals(_oA, _oB);
    }
}

namespace UnityEngine.Profiling
{
    public static class Profiler
    {
        public static bool enabled { get; set; }
        public static void BeginSample(string _sName) { }
        public static void BeginSample(string _sName, Object _oTarget) { }
        public static void EndSample() { }
    }
}
