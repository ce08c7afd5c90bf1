// Stand-in for Visual Studio: no class implements the automation interfaces, so each object is a
// DispatchProxy that answers the members in its own table; any other member throws.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace VisualStudio
{
    public class Stub : DispatchProxy
    {
        private Dictionary<string, Func<object[], object>> _members;

        /// <summary>What the stand-in keeps behind the object: a text point, a command bar's name.</summary>
        private object _tag;

        public static T Make<T>(object tag, Dictionary<string, Func<object[], object>> members)
        {
            T proxy = Create<T, Stub>();
            Stub stub = (Stub)(object)proxy;
            stub._members = members;
            stub._tag = tag;
            return proxy;
        }

        public static object TagOf(object proxy)
        {
            return ((Stub)proxy)._tag;
        }

        protected override object Invoke(MethodInfo method, object[] args)
        {
            Func<object[], object> member;
            if (!_members.TryGetValue(method.Name, out member))
            {
                throw new NotImplementedException(method.DeclaringType.Name + "." + method.Name);
            }
            return member(args);
        }
    }
}
