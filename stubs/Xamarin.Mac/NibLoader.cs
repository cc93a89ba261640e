// Stand-in of the Cocoa nib loader: reads Resources/<name>.xib, plain Interface Builder XML with only what the code looks up.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using CoreGraphics;
using Foundation;

namespace AppKit
{
    public static class NibLoader
    {
        static readonly Dictionary<string, Type> Elements = new Dictionary<string, Type>
        {
            ["window"] = typeof(NSWindow), ["view"] = typeof(NSView), ["customView"] = typeof(NSView),
            ["textField"] = typeof(NSTextField), ["secureTextField"] = typeof(NSSecureTextField),
            ["button"] = typeof(NSButton), ["popUpButton"] = typeof(NSPopUpButton), ["imageView"] = typeof(NSImageView),
            ["progressIndicator"] = typeof(NSProgressIndicator), ["scrollView"] = typeof(NSScrollView),
            ["tableView"] = typeof(NSTableView), ["tableCellView"] = typeof(NSTableCellView),
            ["menu"] = typeof(NSMenu), ["menuItem"] = typeof(NSMenuItem), ["customObject"] = typeof(NSObject),
        };

        static readonly ConcurrentDictionary<string, Type> Registered = new ConcurrentDictionary<string, Type>();

        /// <summary>Loads the nib with owner as its File's Owner (id -2).</summary>
        public static void Load(string nibName, NSObject owner)
        {
            // This stub parses the source .xib XML from the resource folder at run time, whereas
            // Cocoa loads the compiled .nib that a build produces from it.
            var path = Path.Combine(NSBundle.MainBundle.ResourcePath, nibName + ".xib");
            var objects = XDocument.Load(path).Root.Element("objects");
            Instantiate(objects.Elements(), owner);
        }

        static void Instantiate(IEnumerable<XElement> elements, NSObject owner)
        {
            var ids = new Dictionary<string, NSObject> { ["-2"] = owner, ["-3"] = NSApplication.SharedApplication };
            var created = new List<NSObject>();
            var all = new List<XElement>();
            foreach (var element in elements)
                Create(element, ids, created, all);
            foreach (var element in all)
                Connect(element, ids);
            foreach (var obj in created.Where(o => o != owner))
                obj.AwakeFromNib();
            owner?.AwakeFromNib();
        }

        static Type TypeOf(XElement element)
        {
            var customClass = (string)element.Attribute("customClass");
            if (customClass == null)
                return Elements[element.Name.LocalName];
            // A customClass that no loaded type carries in its RegisterAttribute makes First throw
            // InvalidOperationException in this stub, whereas Cocoa logs an unknown-class message
            // and builds the element's standard class instead.
            return Registered.GetOrAdd(customClass, name => AppDomain.CurrentDomain.GetAssemblies()
                .SelectMany(a => { try { return a.GetTypes(); } catch (ReflectionTypeLoadException e) { return e.Types.Where(t => t != null); } })
                .First(t => t.GetCustomAttribute<RegisterAttribute>(false)?.Name == name));
        }

        static NSObject New(Type type)
        {
            var flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
            var ctor = type.GetConstructor(flags, null, new[] { typeof(IntPtr) }, null);
            return ctor != null ? (NSObject)ctor.Invoke(new object[] { IntPtr.Zero }) : (NSObject)Activator.CreateInstance(type, true);
        }

        static bool Flag(XElement element, string name)
        {
            return (string)element.Attribute(name) == "YES";
        }

        static NSObject Create(XElement element, Dictionary<string, NSObject> ids, List<NSObject> created, List<XElement> all)
        {
            var id = (string)element.Attribute("id");
            // An element whose tag is missing from the Elements table is never instantiated in
            // this stub, though it is still kept for Connect. Cocoa instantiates every object
            // archived in the nib.
            if (id == "-2" || id == "-1" || id == "-3" || !Elements.ContainsKey(element.Name.LocalName))
            {
                all.Add(element);
                return null;
            }
            var obj = New(TypeOf(element));
            if (id != null)
                ids[id] = obj;
            created.Add(obj);
            all.Add(element);
            var title = (string)element.Attribute("title");
            var image = (string)element.Attribute("image");
            var frame = element.Elements("rect").FirstOrDefault(r => (string)r.Attribute("key") == "frame" || (string)r.Attribute("key") == "contentRect");
            switch (obj)
            {
                case NSWindow window:
                    window.Title = title ?? string.Empty;
                    if (frame != null)
                        window.Frame = Rect(frame);
                    var content = element.Elements().FirstOrDefault(e => (string)e.Attribute("key") == "contentView");
                    if (content != null)
                        window.ContentView = (NSView)Create(content, ids, created, all);
                    break;
                case NSMenu menu:
                    menu.Title = title;
                    foreach (var item in element.Elements("items").Elements())
                        menu.AddItem((NSMenuItem)Create(item, ids, created, all));
                    break;
                case NSMenuItem menuItem:
                    menuItem.Title = title;
                    var submenu = element.Element("menu");
                    if (submenu != null)
                        menuItem.Submenu = (NSMenu)Create(submenu, ids, created, all);
                    break;
                case NSView view:
                    if (frame != null)
                        view.Frame = Rect(frame);
                    view.Hidden = Flag(element, "hidden");
                    if (view is NSControl control)
                    {
                        control.Enabled = (string)element.Attribute("enabled") != "NO";
                        control.StringValue = (string)element.Attribute("stringValue") ?? (view is NSButton ? string.Empty : title ?? string.Empty);
                    }
                    if (view is NSTextField field)
                    {
                        field.Editable = Flag(element, "editable");
                        field.Cell.PlaceholderString = (string)element.Attribute("placeholder");
                    }
                    if (view is NSButton button)
                    {
                        button.Title = title ?? string.Empty;
                        button.IsCheckBox = (string)element.Attribute("type") == "check";
                        button.State = (string)element.Attribute("state") == "on" ? NSCellStateValue.On : NSCellStateValue.Off;
                        button.Image = image == null ? null : NSImage.ImageNamed(image);
                    }
                    if (view is NSImageView imageView && image != null)
                        imageView.Image = NSImage.ImageNamed(image);
                    if (view is NSTableView table)
                    {
                        var prototypes = element.Descendants().Where(e => e.Attribute("identifier") != null).ToList();
                        table.CellMaker = (identifier, owner) => MakeCell(prototypes.FirstOrDefault(p => (string)p.Attribute("identifier") == identifier), owner);
                    }
                    foreach (var sub in element.Elements("subviews").Elements())
                    {
                        if (Create(sub, ids, created, all) is NSView subview)
                            view.AddSubview(subview);
                    }
                    break;
            }
            return obj;
        }

        static NSView MakeCell(XElement prototype, NSObject owner)
        {
            if (prototype == null)
                return null;
            var ids = new Dictionary<string, NSObject> { ["-2"] = owner, ["-3"] = NSApplication.SharedApplication };
            var created = new List<NSObject>();
            var all = new List<XElement>();
            var cell = (NSView)Create(prototype, ids, created, all);
            foreach (var element in all)
                Connect(element, ids);
            foreach (var obj in created)
                obj.AwakeFromNib();
            return cell;
        }

        static CGRect Rect(XElement rect)
        {
            Func<string, double> value = name => double.Parse((string)rect.Attribute(name) ?? "0", CultureInfo.InvariantCulture);
            return new CGRect(value("x"), value("y"), value("width"), value("height"));
        }

        static void Connect(XElement element, Dictionary<string, NSObject> ids)
        {
            var id = (string)element.Attribute("id");
            if (id == null || !ids.TryGetValue(id, out var source))
                return;
            foreach (var outlet in element.Elements("connections").Elements("outlet"))
            {
                if (ids.TryGetValue((string)outlet.Attribute("destination"), out var destination))
                    SetOutlet(source, (string)outlet.Attribute("property"), destination);
            }
            foreach (var action in element.Elements("connections").Elements("action"))
            {
                ids.TryGetValue((string)action.Attribute("target") ?? "-1", out var target);
                if (source is NSControl control)
                {
                    control.ActionSelector = (string)action.Attribute("selector");
                    control.Target = target;
                }
                else if (source is NSMenuItem item)
                {
                    item.ActionSelector = (string)action.Attribute("selector");
                    item.Target = target;
                }
            }
        }

        /// <summary>Sets the [Outlet] property of that name, or the public property of that name (window, view, delegate, mainMenu).</summary>
        static void SetOutlet(NSObject source, string name, NSObject value)
        {
            PropertyInfo property = null;
            for (var type = source.GetType(); type != null && property == null; type = type.BaseType)
            {
                property = type.GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(p => p.CanWrite && string.Equals(p.Name, name, p.GetCustomAttribute<OutletAttribute>() != null ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase));
            }
            if (property == null)
                throw new InvalidOperationException(string.Format("{0} has no outlet {1}", source.GetType().Name, name));
            property.SetValue(source, value);
            if (value is NSView view && view.OutletName == null)
                view.OutletName = name;
        }
    }
}
