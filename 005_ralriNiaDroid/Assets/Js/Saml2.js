// Starts single sign-on: Saml2.init(data) sends the request that the server's Saml2Data describes (URL, Method,
// PostData as form-encoded fields) from this page. The sign-on pages end by calling the app back through the bridge:
// HybridWebViewBridge.invokeAction('Saml2Complete', token) or ('Saml2TwoStep', samlID).
var Saml2 = {
    init: function (data) {
        var form = document.createElement('form');
        form.method = data.Method || 'POST';
        form.action = data.URL;
        (data.PostData || '').split('&').forEach(function (pair) {
            if (!pair) {
                return;
            }
            var i = pair.indexOf('=');
            var input = document.createElement('input');
            input.type = 'hidden';
            input.name = Saml2.decode(i < 0 ? pair : pair.substring(0, i));
            input.value = i < 0 ? '' : Saml2.decode(pair.substring(i + 1));
            form.appendChild(input);
        });
        document.body.appendChild(form);
        form.submit();
    },

    decode: function (text) {
        return decodeURIComponent(text.replace(/\+/g, ' '));
    }
};
