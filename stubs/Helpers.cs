// Stand-in for the maker's helper libraries (Commom.Helper, Common.Log, LangStrResource, Singleton,
// Nova.SampleFrameWork.Utilities, Controls.MessageBox, Nova.Base.SplashToWPF). The work is handed on to
// Newtonsoft.Json, XmlSerializer, System.IO.Compression, File, Thread.Sleep and WPF's MessageBox.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.IO.Compression;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Xml.Serialization;
using Newtonsoft.Json;

namespace Commom.Helper
{
    public static class JsonHelper
    {
        public static T FromJson<T>(string json) => JsonConvert.DeserializeObject<T>(json);
        public static string ToJson(object obj, bool indented = false) => JsonConvert.SerializeObject(obj, indented ? Formatting.Indented : Formatting.None);
    }

    public static class XmlHelper
    {
        /// <summary>Reads the file into obj; obj keeps its value when the file is missing.</summary>
        public static void DeSerializeData<T>(string path, ref T obj)
        {
            path = path.Replace('\\', Path.DirectorySeparatorChar);
            if (!File.Exists(path))
                return;
            using (var stream = File.OpenRead(path))
                obj = (T)new XmlSerializer(typeof(T)).Deserialize(stream);
        }
    }

    public static class ZipUtils
    {
        /// <summary>A zip archive holding one entry per name.</summary>
        public static byte[] CompressionData(Dictionary<string, byte[]> files)
        {
            using (var memory = new MemoryStream())
            {
                using (var zip = new ZipArchive(memory, ZipArchiveMode.Create, true))
                {
                    foreach (var file in files)
                    {
                        using (var entry = zip.CreateEntry(file.Key).Open())
                            entry.Write(file.Value, 0, file.Value.Length);
                    }
                }
                return memory.ToArray();
            }
        }
    }

    public static class FileHelper
    {
        public static void WriteFileFromBytes(string path, byte[] bytes) => File.WriteAllBytes(path, bytes);
    }

    public static class ExtensionUtils
    {
        public static T DeepCopy<T>(T obj) => JsonConvert.DeserializeObject<T>(JsonConvert.SerializeObject(obj));

        /// <summary>The enum value's [Description], else its name.</summary>
        public static string Description(this System.Enum value)
        {
            var field = value.GetType().GetField(value.ToString());
            var attribute = field == null ? null : (DescriptionAttribute)Attribute.GetCustomAttribute(field, typeof(DescriptionAttribute));
            return attribute?.Description ?? value.ToString();
        }
    }
}

namespace Common.Log
{
    public enum PathEnum { PATH1, System, BusinessLog, DebugLog, ImageEngineFileWrite }

    public enum ErrLevel { ALL, ERROR, Error, info, Info, Debug }

    public class MsgInfo
    {
        public string Caption { get; set; }
        public string Content { get; set; }
        public PathEnum FileNamePath { get; set; }
        public ErrLevel ErrLevel { get; set; }
    }

    /// <summary>Appends to Log\{PathEnum}.log beside the program.</summary>
    public static class LogHelper
    {
        private static readonly object Gate = new object();

        public static void WriteLog(MsgInfo msg)
        {
            lock (Gate)
            {
                var dir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Log");
                Directory.CreateDirectory(dir);
                File.AppendAllText(Path.Combine(dir, msg.FileNamePath + ".log"),
                    $"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} [{msg.ErrLevel}] {msg.Caption} {msg.Content}{Environment.NewLine}");
            }
        }

        public static void WriteLog(string source, Exception ex, ErrLevel level = ErrLevel.ERROR, PathEnum path = PathEnum.System)
            => WriteLog(new MsgInfo { Caption = source, Content = ex.ToString(), ErrLevel = level, FileNamePath = path });

        public static void WriteLog(string source, string content, ErrLevel level)
            => WriteLog(new MsgInfo { Caption = source, Content = content, ErrLevel = level });
    }
}

namespace LangStrResource
{
    /// <summary>Texts of the default language: each text is its own translation.</summary>
    public static class ModeBase
    {
        public static string GetLangStrEx(this string text, string lsAddr) => text;
    }
}

namespace Singleton
{
    public static class NormalSingleton<T> where T : new()
    {
        public static T Instance { get; } = new T();
    }
}

namespace Nova.SampleFrameWork.Utilities
{
    public static class ThreadUtils
    {
        public static void Delay(int milliseconds) => Thread.Sleep(milliseconds);
    }
}

namespace Controls.MessageBox
{
    public enum NovaMessageBoxImage { Information, Warning, Error }

    public static class NovaMessageBox
    {
        public static void Show(string text, NovaMessageBoxImage image)
            => System.Windows.MessageBox.Show(text, "", MessageBoxButton.OK, image == NovaMessageBoxImage.Error ? MessageBoxImage.Error : image == NovaMessageBoxImage.Warning ? MessageBoxImage.Warning : MessageBoxImage.Information);

        /// <summary>True when the user answers Yes or OK.</summary>
        public static bool Show(string text, MessageBoxButton buttons)
        {
            var answer = System.Windows.MessageBox.Show(text, "", buttons, MessageBoxImage.Question);
            return answer == MessageBoxResult.Yes || answer == MessageBoxResult.OK;
        }

        public static void ShowError(string text) => Show(text, NovaMessageBoxImage.Error);
    }
}

namespace Nova.Base.SplashToWPF
{
    /// <summary>The wait window: one line of status text.</summary>
    public class WaitWindow : Window
    {
        public WaitWindow()
        {
            Width = 320; Height = 90; Topmost = true; ShowInTaskbar = false;
            WindowStyle = WindowStyle.ToolWindow; WindowStartupLocation = WindowStartupLocation.CenterScreen;
            Content = new TextBlock { Margin = new Thickness(16), TextWrapping = TextWrapping.Wrap };
        }
    }

    /// <summary>Shows a wait window on a thread of its own, so that worker threads may open and close it.</summary>
    public static class Splasher
    {
        private static readonly object Gate = new object();
        private static Window window;
        private static string status;

        public static string Status
        {
            get => status;
            set
            {
                status = value;
                Window current;
                lock (Gate) current = window;
                current?.Dispatcher.BeginInvoke(new Action(() => SetText(current)));
            }
        }

        public static void Show(Type windowType, bool topmost, object owner = null)
        {
            lock (Gate)
            {
                if (window != null)
                    return;
                var ready = new ManualResetEventSlim();
                var thread = new Thread(() =>
                {
                    var created = (Window)Activator.CreateInstance(windowType);
                    created.Topmost = topmost;
                    SetText(created);
                    created.Closed += (s, e) => created.Dispatcher.InvokeShutdown();
                    created.Show();
                    window = created;
                    ready.Set();
                    System.Windows.Threading.Dispatcher.Run();
                });
                thread.SetApartmentState(ApartmentState.STA);
                thread.IsBackground = true;
                thread.Start();
                ready.Wait();
            }
        }

        public static void Close()
        {
            Window current;
            lock (Gate) { current = window; window = null; }
            current?.Dispatcher.BeginInvoke(new Action(current.Close));
        }

        private static void SetText(Window target)
        {
            if (target.Content is TextBlock text)
                text.Text = status;
        }
    }
}
