// A document's images full screen: a tapped image of the content opens in the page's .ImageModal (written by 002
// Controls/DocumentViewer.cs), its zoom buttons scale it and its close button closes it. While it is open the app keeps
// its bars still (the action freezetopbarbuttons).
var fullScreenImage = {
    scale: 1,

    init: function () {
        var modal = $('.ImageModal');
        $('.Content img').on('click', function () {
            fullScreenImage.scale = 1;
            modal.find('.ShowImage').attr('src', this.src).css('transform', '');
            modal.show();
            HybridWebViewBridge.invokeAction('freezetopbarbuttons', 'fullScreenModal');
        });
        modal.find('.ZoomIn').on('click', function () { fullScreenImage.zoom(1.5); });
        modal.find('.ZoomOut').on('click', function () { fullScreenImage.zoom(1 / 1.5); });
        modal.find('.CloseModal').on('click', function () {
            modal.hide();
            HybridWebViewBridge.invokeAction('freezetopbarbuttons', '');
        });
    },

    zoom: function (factor) {
        fullScreenImage.scale *= factor;
        $('.ImageModal .ShowImage').css('transform', 'scale(' + fullScreenImage.scale + ')');
    }
};
