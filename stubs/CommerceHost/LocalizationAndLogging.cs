// Stand-in for the Commerce host, written from this plug-in's calls: the localization
// service that reads the language files shipped beside the assemblies (lang/*.xml), and
// the logger.
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Xml;
using Mediachase.Commerce.Core;

namespace EPiServer.Framework.Localization
{
    /// <summary>
    /// Looks a key such as /Commerce/Checkout/Genoapay/Success up as a path below the
    /// &lt;language id="..."&gt; element of the current site language.
    /// </summary>
    public class LocalizationService
    {
        private readonly XmlDocument[] _documents;

        public LocalizationService()
        {
            var folder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "lang");
            _documents = (Directory.Exists(folder) ? Directory.GetFiles(folder, "*.xml") : new string[0])
                .Select(file =>
                {
                    var document = new XmlDocument();
                    document.Load(file);
                    return document;
                }).ToArray();
        }

        public bool TryGetString(string resourceKey, out string localizedString)
        {
            var path = "/languages/language[@id='" + SiteContext.Current.LanguageName + "']" + resourceKey;
            var node = _documents.Select(d => d.SelectSingleNode(path)).FirstOrDefault(n => n != null);
            localizedString = node?.InnerText;
            return node != null;
        }
    }
}

namespace EPiServer.Logging
{
    public interface ILogger
    {
        void Information(string message);
        bool IsInformationEnabled();
    }

    public static class LogManager
    {
        public static ILogger GetLogger(Type type)
        {
            return new TraceLogger(type.FullName);
        }

        /// <summary>
        /// Writes information messages to the trace listeners.
        /// </summary>
        private class TraceLogger : ILogger
        {
            private readonly string _name;

            public TraceLogger(string name)
            {
                _name = name;
            }

            public void Information(string message)
            {
                Trace.WriteLine(message, _name);
            }

            public bool IsInformationEnabled()
            {
                return true;
            }
        }
    }
}
