using Sunny.UI;
using WebView2.DevTools.Dom;

namespace Obsalin
{
    /// <summary>The tool windows' base: each holds a browser and the driver that queries it.</summary>
    public class FrmWithCallBack : UIForm
    {
        protected AxBrowser Browser;
        protected WebView2DevToolsContext Driver;
    }
}
