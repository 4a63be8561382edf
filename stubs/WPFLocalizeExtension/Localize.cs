// Stand-in for the WPFLocalizeExtension library (not served by NuGet), with only what the window
// calls: LocExtension(key) as a XAML markup extension and ResolveLocalizedValue(out string);
// LocalizeDictionary.Instance.Culture; a resx provider in WPFLocalizeExtension.Providers.
// A key is "Assembly:Dictionary:Key", or a bare key looked up in the entry assembly's
// "Resources" dictionary; the value comes from that assembly's compiled resx named
// <...>.<Dictionary>.resources, in LocalizeDictionary.Instance.Culture.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Resources;
using System.Threading;
using System.Windows.Markup;
using WPFLocalizeExtension.Engine;
using WPFLocalizeExtension.Providers;

namespace WPFLocalizeExtension.Engine
{
    public class LocalizeDictionary
    {
        public static LocalizeDictionary Instance { get; } = new LocalizeDictionary();

        public CultureInfo Culture { get; set; } = Thread.CurrentThread.CurrentUICulture;
    }
}

namespace WPFLocalizeExtension.Providers
{
    public static class ResxLocalizationProvider
    {
        private static readonly Dictionary<string, ResourceManager> Managers = new Dictionary<string, ResourceManager>();

        /// <summary>Returns null when the assembly, the dictionary or the key is not found.</summary>
        public static string GetString(string key, CultureInfo culture)
        {
            var parts = key.Split(':');
            var assemblyName = parts.Length == 3 ? parts[0] : Assembly.GetEntryAssembly()?.GetName().Name;
            var dictionary = parts.Length == 3 ? parts[1] : "Resources";
            var manager = GetManager(assemblyName, dictionary);
            return manager?.GetString(parts[parts.Length - 1], culture);
        }

        private static ResourceManager GetManager(string assemblyName, string dictionary)
        {
            lock (Managers)
            {
                var id = assemblyName + ":" + dictionary;
                if (!Managers.TryGetValue(id, out var manager))
                {
                    var assembly = AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => a.GetName().Name == assemblyName);
                    var resourceName = assembly?.GetManifestResourceNames().FirstOrDefault(n => n == dictionary + ".resources" || n.EndsWith("." + dictionary + ".resources"));
                    if (resourceName != null)
                    {
                        manager = new ResourceManager(resourceName.Substring(0, resourceName.Length - ".resources".Length), assembly);
                    }
                    Managers[id] = manager;
                }
                return manager;
            }
        }
    }
}

namespace WPFLocalizeExtension.Extensions
{
    /// <summary>In XAML: Text="{lex:Loc DriverUpdateUI:Resources:Some_Key}".</summary>
    [MarkupExtensionReturnType(typeof(string))]
    public class LocExtension : MarkupExtension
    {
        public LocExtension()
        {
        }

        public LocExtension(string key)
        {
            Key = key;
        }

        [ConstructorArgument("key")]
        public string Key { get; set; }

        /// <summary>False, with an empty value, when the key is not found.</summary>
        public bool ResolveLocalizedValue(out string resolvedValue)
        {
            resolvedValue = ResxLocalizationProvider.GetString(Key, LocalizeDictionary.Instance.Culture);
            if (resolvedValue == null)
            {
                resolvedValue = string.Empty;
                return false;
            }
            return true;
        }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            ResolveLocalizedValue(out var value);
            return value;
        }
    }
}
