// The document's side of the app (002 Controls/DocumentViewer.cs writes these calls into the page): a tapped media item
// asks the app to play it (the data names its type and document_media_item_id), a tapped phone number to call it.
// HybridWebViewBridge.js passes the actions on.
var DocumentBridge = {
    playMedia: function (element, data) {
        HybridWebViewBridge.invokeAction('playmediaitem', data);
    }
};

function openPhoneNumberCallback(number) {
    HybridWebViewBridge.invokeAction('followphonenumber', number);
}
