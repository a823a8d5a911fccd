/*
 * Builds test doubles for interfaces on top of RealProxy. GetTransparentProxy yields an object
 * typed as T whose every call lands in Invoke. Invoke records the method name and arguments, then
 * answers from Answers by that name, or with a default value. Priv reads, writes and calls
 * non-public instance members by reflection so tests can wire and drive controls.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;

namespace TelveVo.EcatUi.Tests
{
    /// <summary>
    /// An object of interface T whose members answer from Answers by member name (getters are
    /// "get_X"); every call is recorded with its arguments. Unanswered calls give default values.
    /// </summary>
    class Fake<T> : RealProxy
    {
        /// <summary>
        /// Keys are bare method names, so overloads sharing a name share one answer and one entry
        /// name in Calls.
        /// </summary>
        public readonly Dictionary<string, Func<object[], object>> Answers = new Dictionary<string, Func<object[], object>>();
        public readonly List<KeyValuePair<string, object[]>> Calls = new List<KeyValuePair<string, object[]>>();

        public Fake() : base(typeof(T)) { }

        public T Object { get { return (T)GetTransparentProxy(); } }

        public override IMessage Invoke(IMessage msg)
        {
            IMethodCallMessage call = (IMethodCallMessage)msg;
            object[] args = call.Args;
            // The args array is stored as-is, so an answer that changes it also changes the
            // recorded call.
            Calls.Add(new KeyValuePair<string, object[]>(call.MethodName, args));
            Type returnType = ((MethodInfo)call.MethodBase).ReturnType;
            object result = null;
            Func<object[], object> answer;
            // Without an answer, value-type returns get their default, such as 0 or false;
            // reference-type and void returns stay null.
            if (Answers.TryGetValue(call.MethodName, out answer))
                result = answer(args);
            else if (returnType.IsValueType && returnType != typeof(void))
                result = Activator.CreateInstance(returnType);
            // Returning args as the out arguments lets an answer's writes to ref or out parameters
            // reach the caller.
            return new ReturnMessage(result, args, args.Length, call.LogicalCallContext, call);
        }

        public object[] LastCall(string name)
        {
            object[] args = null;
            // Every call is scanned and the last match wins; the result is null if the method was
            // never called.
            foreach (KeyValuePair<string, object[]> c in Calls)
                if (c.Key == name) args = c.Value;
            return args;
        }
    }

    static class Priv
    {
        public static object Get(object o, string field)
        {
            // GetField on the runtime type does not find private fields declared in base classes,
            // and a missing name leaves a null FieldInfo that throws NullReferenceException here.
            return o.GetType().GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(o);
        }

        public static void Set(object o, string field, object value)
        {
            o.GetType().GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(o, value);
        }

        public static object Call(object o, string method, params object[] args)
        {
            return o.GetType().GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(o, args);
        }
    }
}
