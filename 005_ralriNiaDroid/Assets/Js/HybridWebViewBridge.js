// Passes a page's actions to the app. HybridWebViewRenderer adds the "jsBridge" interface to the web view;
// HybridWebView.InvokeAction runs the JavascriptAction of that name with the data.
var HybridWebViewBridge = {
    invokeAction: function (action, data) {
        jsBridge.invokeAction(action, data);
    }
};
