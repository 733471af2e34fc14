// CardItem: the element type of TasksPage.Items, the page's collection of menu cards. The
// menu's tiles are the buttons in TasksPage.xaml; nothing reads a card's own values.
namespace lanreTor.Views
{
    public class CardItem
    {
    }
}
