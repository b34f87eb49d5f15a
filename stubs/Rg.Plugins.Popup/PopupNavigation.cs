// Stands for Rg.Plugins.Popup's PopupNavigation (and its Navigation extensions): the stack of
// popups shown over the app's current page, the last one on top.
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;

namespace Rg.Plugins.Popup.Services
{
    public class PopupNavigation
    {
        readonly List<PopupPage> stack = new List<PopupPage>();

        public static PopupNavigation Instance { get; } = new PopupNavigation();

        public IReadOnlyList<PopupPage> PopupStack => stack;

        /// <summary>
        /// animate is ignored here and in the pop and remove methods below, so each returned task
        /// is already complete; the real plugin animates the popup when animate is true.
        /// </summary>
        public Task PushAsync(PopupPage page, bool animate = true)
        {
            if (stack.Contains(page))
                throw new InvalidOperationException("The page has been pushed already. Pop or remove the page before to push it again");
            // Parented to the application, like a page it shows, so bindings and resources work.
            page.Parent = Application.Current;
            stack.Add(page);
            page.SendAppearing();
            return Task.CompletedTask;
        }

        public Task PopAsync(bool animate = true)
        {
            if (stack.Count == 0)
                throw new IndexOutOfRangeException("No Page in PopupStack");
            return RemovePageAsync(stack[^1], animate);
        }

        public Task PopAllAsync(bool animate = true)
        {
            if (stack.Count == 0)
                throw new IndexOutOfRangeException("No Page in PopupStack");
            while (stack.Count > 0)
                RemovePageAsync(stack[^1], animate);
            return Task.CompletedTask;
        }

        public Task RemovePageAsync(PopupPage page, bool animate = true)
        {
            if (!stack.Remove(page))
                throw new InvalidOperationException("The page has not been pushed yet or has been removed already");
            page.SendDisappearing();
            page.Parent = null;
            return Task.CompletedTask;
        }
    }
}

namespace Rg.Plugins.Popup.Extensions
{
    public static class NavigationExtensions
    {
        public static Task PushPopupAsync(this INavigation sender, PopupPage page, bool animate = true) =>
            PopupNavigation.Instance.PushAsync(page, animate);
    }
}
