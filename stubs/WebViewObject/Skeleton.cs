// Stands in for unity-webview's WebViewObject: first declaration; the WebViewObject stand-in file fills it.
public partial class WebViewObject : UnityEngine.MonoBehaviour { }
