// Stand-in for Mono.Android's Java bridge (Java.Lang.Object, JNI helpers, Android.Runtime):
// objects get plain integer handles, and static JNI calls are routed to stand-in services.
using System;
using System.Collections.Generic;
using System.Threading;

namespace Java.Lang
{
    public class Object : IDisposable, Android.Runtime.IJavaObject
    {
        static long next;
        IntPtr handle;

        /// <summary>A handle that maps back to this object through JNIEnv.</summary>
        [Newtonsoft.Json.JsonIgnore]
        public IntPtr Handle
        {
            get
            {
                if (handle == IntPtr.Zero)
                {
                    handle = new IntPtr(Interlocked.Increment(ref next));
                    Android.Runtime.JNIEnv.Register(handle, this);
                }
                return handle;
            }
        }

        /// <summary>
        /// Nothing is released and Handle keeps its value after Dispose in this stub, unlike
        /// Xamarin, where a disposed peer's Handle becomes IntPtr.Zero.
        /// </summary>
        public void Dispose() => Dispose(true);
        protected virtual void Dispose(bool disposing) { }
    }
}

namespace Java.Util { public class Locale : Java.Lang.Object { } }
namespace Java.Text { public class SimpleDateFormat : Java.Lang.Object { } }
namespace Java.IO { public class File : Java.Lang.Object { } }
namespace Java.Nio { public class ByteBuffer : Java.Lang.Object { } }

namespace Java.Interop
{
    public unsafe struct JniArgumentValue
    {
        public readonly IntPtr Value;
        public JniArgumentValue(IntPtr value) { Value = value; }
    }

    public class JniPeerMembers
    {
        public readonly string JniPeerTypeName;
        public JniPeerMembers(string jniPeerTypeName) { JniPeerTypeName = jniPeerTypeName; }
        public JniStaticMethods StaticMethods => new JniStaticMethods(this);

        /// <summary>Static Java methods that stand-in services answer, by "class.method.(signature)".</summary>
        public static readonly Dictionary<string, Action<object[]>> Natives = new Dictionary<string, Action<object[]>>();

        public sealed class JniStaticMethods
        {
            readonly JniPeerMembers members;
            internal JniStaticMethods(JniPeerMembers members) { this.members = members; }

            /// <summary>
            /// Only reference parameters, those ending in ';' in the signature, are counted and
            /// resolved here, so primitive arguments never reach the handler, unlike JNI, which
            /// passes every argument.
            /// </summary>
            public unsafe void InvokeVoidMethod(string encodedMember, JniArgumentValue* args)
            {
                string key = members.JniPeerTypeName + "." + encodedMember;
                if (!Natives.TryGetValue(key, out var method))
                    throw new InvalidOperationException("java.lang.NoSuchMethodError: " + key);
                int n = 0;
                foreach (char c in encodedMember.Substring(encodedMember.IndexOf('(') + 1, encodedMember.IndexOf(')') - encodedMember.IndexOf('(') - 1))
                    if (c == ';') n++;
                var values = new object[n];
                for (int i = 0; i < n; i++) values[i] = Android.Runtime.JNIEnv.Resolve(args[i].Value);
                method(values);
            }
        }
    }
}

namespace Android.Runtime
{
    public interface IJavaObject { IntPtr Handle { get; } }

    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue)]
    public class GeneratedEnumAttribute : Attribute { }

    public static class ResourceIdManager { public static void UpdateIdValues() { } }

    public class XAPeerMembers : Java.Interop.JniPeerMembers
    {
        public XAPeerMembers(string jniPeerTypeName, Type managedPeerType) : base(jniPeerTypeName) { }
    }

    public static class JNIEnv
    {
        static readonly Dictionary<IntPtr, object> objects = new Dictionary<IntPtr, object>();
        static long nextLocal = 1L << 40;

        internal static void Register(IntPtr handle, object o) { lock (objects) objects[handle] = o; }
        public static object Resolve(IntPtr handle) { lock (objects) return objects.TryGetValue(handle, out var o) ? o : null; }

        public static IntPtr NewString(string text)
        {
            var h = new IntPtr(Interlocked.Increment(ref nextLocal));
            Register(h, text);
            return h;
        }

        public static void DeleteLocalRef(IntPtr handle) { lock (objects) objects.Remove(handle); }
    }

    public static class Extensions
    {
        public static T JavaCast<T>(this IJavaObject instance) where T : class => (T)(object)instance;
    }
}
