// Helpers the stock transfer page (POSTransferPage.EntriesTemplate) calls: the keyboard hider its entry
// chaining uses and the arguments of a cell grid's render event.
using System;
using System.Linq;
using Xamarin.Forms;

namespace calroVan
{
    /// <summary>
    /// Page-independent device helpers. HideKeyboard takes the focus from the focused view of the
    /// current page, which closes the soft keyboard.
    /// </summary>
    public class PortableDependency
    {
        private static PortableDependency _instance;

        public static PortableDependency Instance()
        {
            if (_instance == null)
                _instance = new PortableDependency();
            return _instance;
        }

        public void HideKeyboard()
        {
            Page page = Application.Current?.MainPage;
            if (page is NavigationPage nav)
                page = nav.CurrentPage;
            if (page != null)
                UnfocusAll(page);
        }

        private static void UnfocusAll(Element element)
        {
            if (element is VisualElement view && view.IsFocused)
                view.Unfocus();
            foreach (Element child in ((IElementController)element).LogicalChildren.ToList())
                UnfocusAll(child);
        }
    }
}

namespace lanreTor.Views
{
    /// <summary>
    /// Arguments of a cell grid's render event: whether the rendered cells may be edited.
    /// </summary>
    public class RenderedEventArgs : EventArgs
    {
        public bool IsEnabled { get; set; }
    }
}
