// Sustituto (stand-in) de Microsoft.Web.WebView2.Core para fuera de Windows: solo los miembros
// que usa src/, cada uno haciendo lo más simple. No ejecuta scripts.
using System;
using System.Collections.Generic;
using System.IO;

namespace Microsoft.Web.WebView2.Core
{
    public enum CoreWebView2HostResourceAccessKind { Deny, Allow, DenyCors }

    public class CoreWebView2Environment { }

    public class CoreWebView2CreationProperties { }

    public class CoreWebView2Settings
    {
        public bool IsStatusBarEnabled { get; set; } = true;
        public bool AreDefaultContextMenusEnabled { get; set; } = true;
    }

    public class CoreWebView2NavigationCompletedEventArgs : EventArgs
    {
        internal CoreWebView2NavigationCompletedEventArgs(bool isSuccess) => IsSuccess = isSuccess;
        public bool IsSuccess { get; }
    }

    public class CoreWebView2
    {
        private readonly WinForms.WebView2 _control;
        private readonly Dictionary<string, object> _hostObjects = new Dictionary<string, object>();
        private readonly Dictionary<string, string> _folders = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        private string _page = "";

        internal CoreWebView2(WinForms.WebView2 control) => _control = control;

        public string Source { get; private set; } = "about:blank";
        public CoreWebView2Settings Settings { get; } = new CoreWebView2Settings();
        public event EventHandler<CoreWebView2NavigationCompletedEventArgs> NavigationCompleted;

        /// <summary>
        /// Only stores the object; the real control exposes it to page script.
        /// </summary>
        public void AddHostObjectToScript(string name, object rawObject) => _hostObjects[name] = rawObject;

        public void SetVirtualHostNameToFolderMapping(string hostName, string folderPath, CoreWebView2HostResourceAccessKind accessKind)
            => _folders[hostName] = folderPath;

        public void Navigate(string uri)
        {
            Source = uri;
            _page = uri;
            Show("");
            var url = new Uri(uri);
            bool ok = _folders.TryGetValue(url.Host, out var folder)
                && File.Exists(Path.Combine(folder, url.AbsolutePath.TrimStart('/')));
            // Raises NavigationCompleted synchronously before Navigate returns, true only when a
            // mapped host's folder holds the file; the real control raises it later, once loading
            // ends.
            NavigationCompleted?.Invoke(this, new CoreWebView2NavigationCompletedEventArgs(ok));
        }

        public void NavigateToString(string htmlContent)
        {
            _page = htmlContent;
            Show("");
        }

        public void PostWebMessageAsString(string webMessageAsString) => Show(webMessageAsString);

        private void Show(string message) => _control.Text = _page + Environment.NewLine + message;
    }
}
