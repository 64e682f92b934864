using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using System.Xml.Linq;
using CarExchangeStorageLib;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ML2Mini.Tests
{
    /// <summary>Reaches the form's and handlers' private members, as the program's own code does.</summary>
    static class Private
    {
        const BindingFlags All = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;

        public static object Call(object target, string name, params object[] args)
        {
            try
            {
                return target.GetType().GetMethod(name, All).Invoke(target, args);
            }
            catch (TargetInvocationException e)
            {
                throw e.InnerException;
            }
        }

        public static T Get<T>(object target, string name)
        {
            return (T)target.GetType().GetField(name, All).GetValue(target);
        }

        public static void Set(object target, string name, object value)
        {
            target.GetType().GetField(name, All).SetValue(target, value);
        }
    }

    static class Support
    {
        public static string S(int id)
        {
            return StringResources.StringTable.GetString(id);
        }

        /// <summary>Runs the form's message loop until the condition holds, for at most 10 s.</summary>
        public static void Pump(Func<bool> condition)
        {
            DateTime end = DateTime.Now.AddSeconds(10);
            while (!condition() && DateTime.Now < end)
            {
                Application.DoEvents();
                System.Threading.Thread.Sleep(5);
            }
            Assert.True(condition());
        }

        /// <summary>The script of each scripted exchange in the storage, in order.</summary>
        public static List<string> Scripts(IExchangeStorage storage)
        {
            XElement root = XDocument.Parse(((IXMLDOMNode)storage.ExportToXML()).xml).Root;
            return root.Elements().Select(item => (string)item.Element("Script")).ToList();
        }

        /// <summary>A file of the given length in the temp folder.</summary>
        public static string FileOfLength(long length)
        {
            string path = Path.GetTempFileName();
            File.WriteAllBytes(path, new byte[length]);
            return path;
        }

        /// <summary>Answers the next file dialog (Mono's) as a user would: types the path and presses its button.
        /// The dialog opens on the file's folder, not the one Mono remembers from an earlier run, which may be gone.</summary>
        public static void AnswerFileDialog(FileDialog dialog, string path)
        {
            dialog.InitialDirectory = Path.GetDirectoryName(path);
            Timer timer = new Timer { Interval = 50 };
            timer.Tick += delegate
            {
                timer.Dispose();
                ((ComboBox)typeof(FileDialog).GetField("fileNameComboBox", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(dialog)).Text = path;
                ((Button)typeof(FileDialog).GetField("openSaveButton", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(dialog)).PerformClick();
            };
            timer.Start();
        }

        /// <summary>A handler for the type, connected to a fresh API as TryConnectDevice does.</summary>
        public static T Connected<T>(T handler) where T : ECUHelper
        {
            Assert.True(handler.configureAPI(new CarAPIUtilities.CarAPIUtilities()));
            string error;
            Assert.True(handler.OnECUConnected(out error));
            return handler;
        }
    }
}
