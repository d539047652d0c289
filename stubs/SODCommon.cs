// Small working replacement of the SOD.Common library: the plug-in base class with its config
// bindings, and the save, clock and string helpers. The real library is not served here; this
// holds only the members the plug-in calls, plus one call per helper through which the host (the
// example or the tests) says that the game saved, loaded, started anew or moved its clock.
using System;
using System.IO;
using System.Reflection;
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using HarmonyLib;
using SOD.Common.BepInEx.Configuration;
using SOD.Common.Helpers;

namespace SOD.Common.BepInEx
{
    /// <summary>Base of a plug-in: created with its parameterless constructor, then Load() is
    /// called, as BepInEx does.</summary>
    public abstract class PluginController<T, TBindings>
        where T : PluginController<T, TBindings>
        where TBindings : class
    {
        public static T Instance { get; private set; }
        public static ManualLogSource Log { get; private set; }

        public Harmony Harmony { get; }
        public TBindings Config { get; }

        protected PluginController()
        {
            BepInPlugin info = typeof(T).GetCustomAttribute<BepInPlugin>();
            Instance = (T)this;
            Log = new ManualLogSource(info.Name);
            Harmony = new Harmony(info.GUID);
            var file = new ConfigFile(Path.Combine("BepInEx", "config", info.GUID + ".cfg"));
            Config = (TBindings)(object)BindingProxy.Create(typeof(TBindings), file);
        }

        public virtual void Load() { }
    }

    /// <summary>Each property of the bindings interface reads and writes the .cfg entry its
    /// [Binding] names; missing entries are written with their defaults when the proxy is made.</summary>
    public class BindingProxy : DispatchProxy
    {
        private ConfigFile file;

        internal static object Create(Type bindings, ConfigFile file)
        {
            object proxy = DispatchProxy.Create(bindings, typeof(BindingProxy));
            ((BindingProxy)proxy).file = file;
            foreach (PropertyInfo property in bindings.GetProperties())
            {
                BindingAttribute binding = property.GetCustomAttribute<BindingAttribute>();
                if (binding != null)
                    file.Bind(Section(binding), Key(binding), Text(binding.DefaultValue), binding.Description);
            }
            return proxy;
        }

        protected override object Invoke(MethodInfo targetMethod, object[] args)
        {
            PropertyInfo property = Array.Find(targetMethod.DeclaringType.GetProperties(),
                p => p.GetMethod == targetMethod || p.SetMethod == targetMethod);
            BindingAttribute binding = property.GetCustomAttribute<BindingAttribute>();
            if (targetMethod == property.SetMethod)
            {
                file.Set(Section(binding), Key(binding), Text(args[0]));
                return null;
            }
            string value = file.Bind(Section(binding), Key(binding), Text(binding.DefaultValue), binding.Description);
            return Convert.ChangeType(value, property.PropertyType, System.Globalization.CultureInfo.InvariantCulture);
        }

        private static string Section(BindingAttribute binding) => binding.Name.Substring(0, binding.Name.IndexOf('.'));
        private static string Key(BindingAttribute binding) => binding.Name.Substring(binding.Name.IndexOf('.') + 1);
        private static string Text(object value) =>
            value is bool flag ? (flag ? "true" : "false") : Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture);
    }
}

namespace SOD.Common.BepInEx.Configuration
{
    /// <summary>Names the .cfg entry, as "Section.Key", that a bindings property stands for.</summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class BindingAttribute : Attribute
    {
        public object DefaultValue { get; }
        public string Description { get; }
        public string Name { get; }

        public BindingAttribute(object defaultValue, string description, string name)
        {
            DefaultValue = defaultValue;
            Description = description;
            Name = name;
        }
    }
}

namespace SOD.Common.Extensions
{
    // The plug-in imports this namespace; nothing in it is called.
    internal static class NamespaceAnchor { }
}

namespace SOD.Common.Helpers
{
    public class SaveGameArgs : EventArgs
    {
        /// <summary>The game's save file.</summary>
        public string FilePath { get; }

        public SaveGameArgs(string filePath) => FilePath = filePath;
    }

    public class SaveGame
    {
        public event EventHandler<SaveGameArgs> OnAfterSave;
        public event EventHandler<SaveGameArgs> OnBeforeLoad;
        public event EventHandler OnBeforeNewGame;

        /// <summary>A path of its own for each save file: a folder beside the save, named after
        /// it, created when missing.</summary>
        public string GetSaveGameDataPath(SaveGameArgs args, string fileName)
        {
            string save = Path.GetFullPath(args.FilePath);
            string folder = Path.Combine(Path.GetDirectoryName(save), Path.GetFileNameWithoutExtension(save) + "_moddata");
            Directory.CreateDirectory(folder);
            return Path.Combine(folder, fileName);
        }

        /// <summary>The host has written the save file.</summary>
        public void ReportSaved(string filePath) => OnAfterSave?.Invoke(this, new SaveGameArgs(filePath));

        /// <summary>The host is about to load the save file.</summary>
        public void ReportLoading(string filePath) => OnBeforeLoad?.Invoke(this, new SaveGameArgs(filePath));

        /// <summary>The host is about to start a new game.</summary>
        public void ReportNewGame() => OnBeforeNewGame?.Invoke(this, EventArgs.Empty);
    }

    public class Time
    {
        private int? lastHour;

        public event EventHandler OnHourChanged;

        /// <summary>Reads the game clock (SessionData.gameTime, hours) and raises OnHourChanged once
        /// for each hour entered since the last reading; the first reading only notes the hour.</summary>
        public void ReportClock()
        {
            int hour = (int)Math.Floor(SessionData.Instance.gameTime);
            if (lastHour == null || hour < lastHour)
            {
                lastHour = hour;
                return;
            }
            while (lastHour < hour)
            {
                lastHour++;
                OnHourChanged?.Invoke(this, EventArgs.Empty);
            }
        }
    }

    /// <summary>Puts text into the game's string table.</summary>
    public class DdsStrings
    {
        public string this[string dictionary, string key]
        {
            get => Strings.Get(dictionary, key);
            set => Strings.Register(dictionary, key, value);
        }
    }
}

namespace SOD.Common
{
    public static class Lib
    {
        public static SaveGame SaveGame { get; } = new SaveGame();
        public static Helpers.Time Time { get; } = new Helpers.Time();
        public static DdsStrings DdsStrings { get; } = new DdsStrings();
    }
}
