// Stand-in of Xamarin.Mac's Foundation: objects, strings, errors, dates and the binding attributes.
using System;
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

        public IntPtr Handle { get; private set; }

        public virtual string Description
        {
            get { return GetType().Name; }
        }

        public override string ToString()
        {
            return Description;
        }

        public void Dispose()
        {
            Dispose(true);
        }

        protected virtual void Dispose(bool disposing)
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
