// The paragraph headers of a structured document stay at the top while their paragraph scrolls by
// (Css/StructuredDocument.css). A tapped header opens the list of paragraphs (.Paragraphs); a tapped entry jumps to its
// paragraph. While the list is open the app keeps its bars still (the action freezetopbarbuttons).
var stickyHeaders = {
    init: function () {
        var menu = $('.Paragraphs');
        $('.StickyHeader').each(function () {
            var paragraph = $(this).parent();
            $('<div class="ParagraphEntry"></div>').text($(this).text()).appendTo(menu).on('click', function () {
                stickyHeaders.close();
                location.href = '#' + paragraph.attr('id');
            });
        }).on('click', function () {
            $('.Paragraphs, .ParagraphMenuBackground').addClass('Open');
            HybridWebViewBridge.invokeAction('freezetopbarbuttons', 'stickyHeaderParagraphs');
        });
        $('.ParagraphMenuBackground').on('click', stickyHeaders.close);
    },

    close: function () {
        $('.Paragraphs, .ParagraphMenuBackground').removeClass('Open');
        HybridWebViewBridge.invokeAction('freezetopbarbuttons', '');
    }
};
