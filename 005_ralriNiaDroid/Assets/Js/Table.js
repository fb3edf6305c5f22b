// A document's tables: each scrolls sideways in a box of its own. The gesture tip marks the boxes whose table is wider
// than the screen (Css/General.css shows the tip) and tells the app it was shown (the action disabletablegesturetip),
// so it shows once. While a table is scrolled sideways the app keeps its bars still (freezetopbarbuttons).
var table = {
    init: function () {
        $('.Content table').wrap('<div class="TableScroll"></div>');
        $('.TableScroll').on('touchstart', function () {
            HybridWebViewBridge.invokeAction('freezetopbarbuttons', 'tableHorizontalScrolling');
        }).on('touchend', function () {
            HybridWebViewBridge.invokeAction('freezetopbarbuttons', '');
        });
    },

    orientationChanged: function () {
        // The page is laid out anew after the turn.
        return new Promise(function (resolve) {
            window.setTimeout(resolve, 300);
        });
    },

    showTableGestureTip: function () {
        var wide = $('.TableScroll').filter(function () {
            return this.scrollWidth > this.clientWidth;
        });
        if (wide.length > 0) {
            wide.addClass('GestureTip');
            HybridWebViewBridge.invokeAction('disabletablegesturetip', 'true');
        }
    }
};
