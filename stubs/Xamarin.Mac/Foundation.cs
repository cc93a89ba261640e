// Stand-in of Xamarin.Mac's Foundation: objects, strings, errors, dates, timers, notifications and the binding attributes.
using System;
using System.Linq;
using System.Reflection;
using ObjCRuntime;

namespace Foundation
{
    public class NSObject : INativeObject, IDisposable
    {
        public NSObject()
        {
            Handle = Runtime.Register(this, IntPtr.Zero);
        }

        public NSObject(IntPtr handle)
        {
            Handle = Runtime.Register(this, handle);
        }

        /// <summary>
        /// The coder argument is ignored in this stub and the object is set up as if built with no
        /// arguments, whereas Xamarin.Mac initializes the object from the coder's archived state.
        /// </summary>
        public NSObject(NSCoder coder) : this()
        {
        }

        public IntPtr Handle { get; private set; }

        public virtual void AwakeFromNib()
        {
        }

        /// <summary>Runs inline on the main loop's thread or when no main loop runs; otherwise queued to it and waited for.</summary>
        public void InvokeOnMainThread(Action action)
        {
            MainLoop.Invoke(action);
        }

        /// <summary>Calls the method exported or [Action]-marked with that selector, after the delay on the main loop.</summary>
        public void PerformSelector(Selector selector, NSObject argument, double delay)
        {
            // The delay argument is ignored in this stub, so the call is only queued to the main
            // loop and runs at its next turn, whereas Foundation's afterDelay form waits that many
            // seconds first.
            MainLoop.Post(() => Send(this, selector.Name, argument));
        }

        public virtual NSObject Copy()
        {
            return (NSObject)MemberwiseClone();
        }

        /// <summary>Sends selector to target: the method exported or [Action]-marked with it; false when it has none.</summary>
        public static bool Send(object target, string selector, object argument)
        {
            for (var type = target?.GetType(); type != null; type = type.BaseType)
            {
                var method = type.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(m => m.GetCustomAttributes<ExportAttribute>().Any(a => a.Selector == selector));
                if (method != null)
                {
                    method.Invoke(target, method.GetParameters().Length == 0 ? new object[0] : new[] { argument });
                    return true;
                }
            }
            return false;
        }

        public virtual string Description
        {
            get { return GetType().Name; }
        }

        public override string ToString()
        {
            return Description;
        }

        /// <summary>
        /// This stub's Dispose does nothing, whereas Xamarin.Mac's Dispose releases the managed
        /// object's reference to its native peer.
        /// </summary>
        public void Dispose()
        {
        }
    }

    public class NSString : NSObject
    {
        readonly string _value;

        public NSString(string value)
        {
            _value = value;
        }

        public override string Description
        {
            get { return _value; }
        }

        public static explicit operator string(NSString value)
        {
            return value?._value;
        }
    }

    public class NSError : NSObject
    {
        public NSError(NSString domain, nint code)
        {
            Domain = (string)domain;
            Code = code;
        }

        public string Domain { get; private set; }

        public nint Code { get; private set; }

        public override string Description
        {
            get { return string.Format("The operation couldn't be completed. ({0} error {1}.)", Domain, Code); }
        }
    }

    public class NSDate : NSObject
    {
        static readonly DateTime ReferenceDate = new DateTime(2001, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        public double SecondsSinceReferenceDate { get; private set; }

        public static explicit operator NSDate(DateTime value)
        {
            return new NSDate { SecondsSinceReferenceDate = (value.ToUniversalTime() - ReferenceDate).TotalSeconds };
        }
    }

    [AttributeUsage(AttributeTargets.All, AllowMultiple = true)]
    public class ExportAttribute : Attribute
    {
        public ExportAttribute()
        {
        }

        public ExportAttribute(string selector)
        {
            Selector = selector;
        }

        public string Selector { get; set; }
    }

    [AttributeUsage(AttributeTargets.Method)]
    public class ActionAttribute : ExportAttribute
    {
        public ActionAttribute(string selector) : base(selector)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class OutletAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class RegisterAttribute : Attribute
    {
        public RegisterAttribute(string name)
        {
            Name = name;
        }

        public string Name { get; set; }
    }

    [AttributeUsage(AttributeTargets.All)]
    public class PreserveAttribute : Attribute
    {
        public bool Conditional { get; set; }
    }

    [AttributeUsage(AttributeTargets.Interface | AttributeTargets.Class)]
    public class ProtocolAttribute : Attribute
    {
        public string Name { get; set; }

        public Type WrapperType { get; set; }
    }

    [AttributeUsage(AttributeTargets.Interface, AllowMultiple = true)]
    public class ProtocolMemberAttribute : Attribute
    {
        public bool IsRequired { get; set; }
        public bool IsProperty { get; set; }
        public bool IsStatic { get; set; }
        public string Name { get; set; }
        public string Selector { get; set; }
        public Type[] ParameterType { get; set; }
        public bool[] ParameterByRef { get; set; }
    }
}
