/*
 * Method-only attribute carrying an optional method name, which stays null when none is given;
 * overriding methods do not inherit it.
 */
using System;

namespace alrilix.networking
{
    [AttributeUsage(AttributeTargets.Method, Inherited = false)]
    public class RPCMethodAttribute : Attribute
    {
        public string MethodName { get; }
        public RPCMethodAttribute(string methodName = null)
        {
            MethodName = methodName;
        }
    }
}
