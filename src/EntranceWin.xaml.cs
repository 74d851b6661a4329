/*
 * Navigation window in which a left press above the top 30-unit band, or left of the window, drags
 * the whole window.
 */
using System.Windows;
using System.Windows.Input;
using System.Windows.Navigation;
using Point = System.Windows.Point;

namespace DaltaRen
{
    /// <summary>
    /// EntranceWin.xaml 的交互逻辑
    /// </summary>

    public partial class EntranceWin : NavigationWindow
    {
        public EntranceWin()
        {
            InitializeComponent();
            NavigationService.LoadCompleted += new LoadCompletedEventHandler(NavigationService_LoadCompleted);
        }

        private void NavigationService_LoadCompleted(object sender, NavigationEventArgs e)
        {
            if (e.ExtraData != null)
            {
            }
        }

        private void Window_MouseDown(object sender, MouseButtonEventArgs e)
        {
            Point point = Mouse.GetPosition(this);
            // A press inside the window below that band is left to the page's own controls.
            if (point.X >= 0 && point.Y >= 30)
            {
            }
            else if (e.LeftButton == MouseButtonState.Pressed)
            {
                this.DragMove();
                e.Handled = true;
            }
        }

    }
}
