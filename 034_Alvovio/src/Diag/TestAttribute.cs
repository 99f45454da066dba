/*
 * Declares two marker attributes for classes, methods and properties; neither stores state, and
 * the UnitTests constructor taking a Type ignores its argument.
 */
using System;

namespace Alvovio.Diag
{
    [AttributeUsage(System.AttributeTargets.Class | System.AttributeTargets.Method | System.AttributeTargets.Property)]
    public class UnitTests : System.Attribute
    {
        public enum Type { AllMethods, }

        public UnitTests() { }
        public UnitTests(Type type) { }

    }

    [AttributeUsage(System.AttributeTargets.Class | System.AttributeTargets.Method | System.AttributeTargets.Property)]
    public class TESTED : System.Attribute
    {
        public TESTED() { }
    }
}
